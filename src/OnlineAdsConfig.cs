using System;
using System.Collections.Generic;

/// <summary>
/// How the ad networks take turns, as AdManager.SetConfig applies it.
/// </summary>
public class OnlineAdsConfig
{
	/// <summary>
	/// Network ids in queue order. Empty keeps the current order.
	/// </summary>
	public List<String> Queue { get; private set; } = new List<String>();
	public Dictionary<String, OnlineAdManagerConfig> ManagerConfigDict { get; private set; } = new Dictionary<String, OnlineAdManagerConfig>();
	public Boolean Cycle { get; set; } = true;
	public List<String> IgnoredZones { get; private set; } = new List<String>();
}

public class OnlineAdManagerConfig
{
	public Int32 cycleCap = 1;
	/// <summary>
	/// A negative value means no session cap.
	/// </summary>
	public Int32 sessionCap = -1;
}
