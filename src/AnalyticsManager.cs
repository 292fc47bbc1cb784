using System;
using System.Text;

/// <summary>
/// The game's analytics events. The analytics service is not part of this build, so each event
/// goes to the log with its key/value pairs.
/// </summary>
public static class AnalyticsManager
{
	public static void SendEvent( String eventName, params Object[] pairs )
	{
		StringBuilder text = new StringBuilder( "Analytics: " + eventName );
		for( Int32 i = 0; i + 1 < pairs.Length; i += 2 )
		{
			text.AppendFormat( " {0}={1}", pairs[i], pairs[i + 1] );
		}
		UnityEngine.Debug.Log( text );
	}
}
