using System;

namespace Mediachase.Velbero.Core
{
    /// <summary>
    /// Holder for a name, a path and a key, all strings.
    /// </summary>
    public class ResolvedPath
    {
        /// <summary>
        /// Null unless set, while Name and Path start as empty strings.
        /// </summary>
        private string _keyFormat = null;
        private string _name = String.Empty;
        private string _path = String.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResolvedPath"/> class.
        /// </summary>
        public ResolvedPath()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResolvedPath"/> class.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="Path">The path.</param>
        /// <param name="Key">The key.</param>
        public ResolvedPath(String Name, String Path, String Key)
        {
            this.Name = Name;
            this.Path = Path;
            this.Key = Key;
        }


        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key
        {
            get { return _keyFormat; }
            set { _keyFormat = value; }
        }
    }
}
