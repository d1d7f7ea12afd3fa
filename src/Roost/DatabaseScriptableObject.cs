using UnityEngine;

namespace Roost
{
    /// <summary>
    /// Scriptable object that is stored in a database and identified by its ID
    /// </summary>
    public class DatabaseScriptableObject : ScriptableObject
    {
        /// <summary>
        /// Stays empty until assigned, so objects without an ID cannot be told apart by it.
        /// </summary>
        public string ID = string.Empty;
    }
}
