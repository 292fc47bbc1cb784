using System;
using System.Collections;

/// <summary>
/// A player as the game server describes it.
/// </summary>
public class OnlinePlayer
{
	public OnlinePlayer( Hashtable table )
	{
		Id = HashtableUtils.GetString( table, "id", String.Empty );
		Name = HashtableUtils.GetString( table, "name", String.Empty );
	}


	public String Id { get; private set; }
	public String Name { get; private set; }
}
