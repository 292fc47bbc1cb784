using System;
using System.Collections;
using System.Collections.Generic;

public static class HashtableUtils
{
	public static String GetString( Hashtable table, String key, String defaultValue )
	{
		Object value = table[key];
		return value != null ? value.ToString() : defaultValue;
	}

	/// <summary>
	/// Throws when the entry is missing or is not a table, so that a malformed response is caught.
	/// </summary>
	public static Hashtable GetHashtable( Hashtable table, String key )
	{
		Hashtable value = (Hashtable)table[key];
		if( value == null ) throw new KeyNotFoundException( key );
		return value;
	}
}
