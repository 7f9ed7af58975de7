using System;

namespace Mediachase.Velbero.Data 
{
    /// <summary>
    /// Serializable named string collection. It adds only AddRange to Collection&lt;string&gt;.
    /// </summary>
    [Serializable]
    public class StringCollection : Collection<string> 
    { 
        /// <summary>
        /// Adds the strings of the array in order.
        /// </summary>
        /// <param name="value">The strings.</param>
        public void AddRange(string[] value)
        {
            foreach (string item in value)
                Add(item);
        }
    }
}
