using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
    /// <summary>
    /// Implements a strongly typed collection of <see cref="Mediachase.Velbero.Data.Meta.Management.MetaFieldType"/> objects.
    /// </summary>
    [Serializable]
    public class MetaFieldTypeCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetaFieldTypeCollection"/> class.
        /// </summary>
        public MetaFieldTypeCollection()
        {
        }

        /// <summary>
        /// Adds an object to the end of the <see cref="MetaFieldTypeCollection"/>.
        /// </summary>
        /// <param name="type">The <see cref="MetaFieldType"/> to be added to the end of the <see cref="MetaFieldTypeCollection"/></param>
        /// <returns>The <see cref="MetaFieldType"/> added to the collection.</returns>
        public MetaFieldType Add(MetaFieldType type)
        {
            // Neither null nor duplicate types are rejected here.
            List.Add(type);
            return type;
        }

        /// <summary>
        /// Removes the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        public void Remove(MetaFieldType type)
        {
            List.Remove(type);
        }

        /// <summary>
        /// Removes the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        public void Remove(string name)
        {
            // Removes only the first type whose name matches, ignoring case; an unknown name
            // changes nothing.
            int index = IndexOf(name);
            if (index != -1)
                List.RemoveAt(index);
        }

        /// <summary>
        /// Gets the <see cref="Mediachase.Velbero.Data.Meta.Management.MetaFieldType"/> at the specified index.
        /// </summary>
        /// <value></value>
        public MetaFieldType this[int index]
        {
            get
            {
                return (MetaFieldType)List[index];
            }
        }
        /// <summary>
        /// Gets the <see cref="Mediachase.Velbero.Data.Meta.Management.MetaFieldType"/> with the specified name.
        /// </summary>
        /// <value></value>
        public MetaFieldType this[string name]
        {
            get
            {
                // Returns null for an unknown name rather than throwing.
                int index = IndexOf(name);
                if (index != -1)
                    return this[index];
                else
                    return null;
            }
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="MetaFieldTypeCollection"/>.
        /// </summary>
        /// <param name="type">The <see cref="MetaFieldType"/> to be located in the <see cref="MetaFieldTypeCollection"/>.</param>
        /// <returns>The index of <see cref="MetaFieldType"/> if found in the list; otherwise, -1.</returns>
        public int IndexOf(MetaFieldType type)
        {
            return List.IndexOf(type);
        }

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public int IndexOf(string name)
        {
            // Names are compared ignoring case, and the first match wins when duplicates exist.
            for (int i = 0; i < List.Count; i++)
            {
                if (string.Compare(this[i].Name, name, true) == 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Determines whether the specified name contains.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// 	<c>true</c> if the specified name contains; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(string name)
        {
            // Follows the same case-insensitive lookup as IndexOf.
            if (IndexOf(name) == -1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Determines whether [contains] [the specified type].
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// 	<c>true</c> if [contains] [the specified type]; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(MetaFieldType type)
        {
            return List.Contains(type);
        }
    }
}
