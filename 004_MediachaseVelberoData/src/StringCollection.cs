using System;

namespace Mediachase.Velbero.Data 
{
    /// <summary>
    /// Serializable named string collection. It adds no behavior to Collection&lt;string&gt;.
    /// </summary>
    [Serializable]
    public class StringCollection : System.Collections.ObjectModel.Collection<string> 
    { 

    }
}
