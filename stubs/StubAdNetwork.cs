// Stand-in for one ad network and its SDK, which are not rebuilt here: it caches an ad per zone when
// asked, plays a cached one at once, and shows an offer that grants its configured reward.
using System;
using System.Collections.Generic;

public class StubAdNetwork : AdManager
{
	public String id;
	public String offerRewardName;
	public Int32 offerRewardAmount;

	HashSet<String> m_cachedZones = new HashSet<String>();


	public override String Id
	{
		get { return id; }
	}


	#region AdManager implementation

	protected override void CacheAdForZone( String zoneId )
	{
		m_cachedZones.Add( zoneId );
	}

	protected override Boolean CanShowAdForZone( String zoneId )
	{
		return m_cachedZones.Contains( zoneId );
	}

	protected override void DoShowAdForZone( String zoneId )
	{
		m_cachedZones.Remove( zoneId );
		HandleShowAdFinished( true );
	}

	protected override Boolean CanShowOfferForZone( String zoneId )
	{
		return !String.IsNullOrEmpty( offerRewardName );
	}

	protected override void DoShowOfferForZone( String zoneId )
	{
		HandleOfferRewardReceived( offerRewardName, offerRewardAmount );
		HandleShowOfferFinished();
	}

	#endregion
}
