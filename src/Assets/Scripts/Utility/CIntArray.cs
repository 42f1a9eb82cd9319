/*
 * Fixed-capacity int array that tracks how many of its slots are filled.
 */
using System;
using System.Collections.Generic;

public class CIntArray : object
{
	public CIntArray( int nCapacity, params int[] aParams )
	{
		m_nSize = 0;
		m_aArray = new int[nCapacity];
		if ( aParams != null && aParams.Length > 0 )
		{
			aParams.CopyTo( m_aArray, 0 );
			m_nSize = aParams.Length;
		}
	}
	
	public void Add( int n )
	{
		m_aArray[ m_nSize ] = n;
		++m_nSize;
	}
	
	/// <summary>
	/// Returns the whole backing array, including slots past the filled size.
	/// </summary>
	public int[] GetArray() { return m_aArray; }
	private int m_nSize;
	private int[] m_aArray;
}
