// Stand-in for ExitGames.Client.Photon.Hashtable and PUN's Extensions.Merge (library not present).
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// A Dictionary of objects whose indexer returns null for a missing key, as Photon's does.
    /// </summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }
    }
}

public static class Extensions
{
    /// <summary>
    /// Copies every entry of addHash into target, overwriting existing keys. A null addHash does nothing.
    /// </summary>
    public static void Merge(this IDictionary target, IDictionary addHash)
    {
        if (addHash == null || target.Equals(addHash))
        {
            return;
        }

        foreach (object key in addHash.Keys)
        {
            target[key] = addHash[key];
        }
    }
}
