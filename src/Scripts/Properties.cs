/*
 * Properties wraps a Hashtable and keeps a dirty flag that callers read and reset through dirty.
 * The flag turns true when Add, Remove, an indexer write of a different value, or a Clear of a
 * non-empty table changes the contents. Most members pass their own name, and the key where there
 * is one, to CheckUsage, whose body is empty.
 */
using System.Collections;
using System.Reflection;

namespace WelmeRa
{
	public class Properties
	{
	    public bool dirty
	    {
	        get { return m_bDirty; }
	        set { m_bDirty = value; }
	    }

	    public void CheckUsage( string sFunction, object oKey = null )
	    {
	    }

	    public Hashtable GetHashtable()
	    {
	        CheckUsage( MethodBase.GetCurrentMethod().Name );
	        return m_oHashtable;
	    }

	    public void SetHashtable( Hashtable oHashtable )
	    {
	        // Swapping in a new table leaves the dirty flag unchanged.
	        m_oHashtable = oHashtable;
	    }

	    public object this[ object key ]
	    {
	        get
	        {
	            CheckUsage( MethodBase.GetCurrentMethod().Name, key );
	            return m_oHashtable[ key ];
	        }
	        set
	        {
	            CheckUsage( MethodBase.GetCurrentMethod().Name, key );
	            // This != on two objects compares references, so storing a newly boxed 5 over an
	            // existing boxed 5 still counts as a change.
	            if ( m_oHashtable[ key ] != value )
	            {
	                m_bDirty = true;
	                m_oHashtable[ key ] = value;
	            }
	        }
	    }

	    public ICollection Keys
	    {
	        get
	        {
	            CheckUsage( MethodBase.GetCurrentMethod().Name );
	            return m_oHashtable.Keys;
	        }
	    }

	    public void Add( object key, object value )
	    {
	        CheckUsage( MethodBase.GetCurrentMethod().Name, key );
	        // Hashtable.Add throws on a duplicate key before the flag is set.
	        m_oHashtable.Add( key, value );
	        m_bDirty = true;
	    }

	    public void Clear()
	    {
	        CheckUsage( MethodBase.GetCurrentMethod().Name );
	        // Clearing an empty table keeps the flag as it was.
	        m_bDirty = m_bDirty || ( m_oHashtable.Count > 0 );
	        m_oHashtable.Clear();
	    }

	    public bool ContainsKey( object key )
	    {
	        CheckUsage( MethodBase.GetCurrentMethod().Name, key );
	        return m_oHashtable.ContainsKey( key );
	    }

	    public void Remove( object key )
	    {
	        CheckUsage( MethodBase.GetCurrentMethod().Name, key );
	        m_oHashtable.Remove( key );
	        // The flag is set even when the key was absent.
	        m_bDirty = true;
	    }

	    public IDictionaryEnumerator GetEnumerator()
	    {
	        CheckUsage( MethodBase.GetCurrentMethod().Name );
	        return m_oHashtable.GetEnumerator();
	    }
	    
		private bool m_bDirty;
	    private Hashtable m_oHashtable = new Hashtable();

	};
}
