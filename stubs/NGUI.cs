// Stand-in for NGUI, the UI library: its widgets' members that the game's scripts use, and its
// Localization reading the key,text table that ships with the game (src/Resources/Localization.csv).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Single alpha { get; set; } = 1.0F;
}

public class UILabel : UIWidget
{
	public String text;
}

public class UISprite : UIWidget
{
	public String spriteName;
}

public static class Localization
{
	static Dictionary<String, String> s_table;

	/// <summary>
	/// The text of a key, or the key itself when the table lacks it.
	/// </summary>
	public static String Get( String key )
	{
		if( s_table == null )
		{
			s_table = new Dictionary<String, String>();
			foreach( String line in File.ReadAllLines( Path.Combine( AppContext.BaseDirectory, "Localization.csv" ) ) )
			{
				Int32 comma = line.IndexOf( ',' );
				if( comma > 0 ) s_table[line.Substring( 0, comma )] = line.Substring( comma + 1 );
			}
		}

		String text;
		return s_table.TryGetValue( key, out text ) ? text : key;
	}
}
