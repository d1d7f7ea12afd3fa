/*
 * Stores a serialized list of database assets plus a default entry, and looks entries up by exact
 * ID, falling back to the default when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Roost;

public abstract class ObjectDatabase<T> : ScriptableObject where T : DatabaseScriptableObject
{
    [SerializeField]
    private T m_default;

    [SerializeField]
    private List<T> m_data = new List<T>();

    public T GetDefault() { return m_default; }

    public IEnumerable<T> GetData() { return m_data; }

    public void SetData( IEnumerable<T> data ) { m_data = new List<T>( data ); }

    public T FindOrGetDefault( string ID )
    {
        T foundItem = Find( ID );
        if ( foundItem == null )
        {
            foundItem = GetDefault();
        }

        return foundItem;
    }

    /// <summary>
    /// Returns the first entry whose ID matches, so with duplicate IDs the earliest wins; returns
    /// null when nothing matches.
    /// </summary>
    public T Find( string ID ) { return m_data.FirstOrDefault( item => item.ID == ID ); }
}
