/*
 * Tests the ad rotation of AdManager using the two stub networks that each Scene builds, plus a
 * network defined here whose ad plays until the test ends it. Each test appends its own scene
 * number to every queue id, configures AdManager, and reads the network that showed an ad from the
 * "source=" field written to the console. Console output and AdManager's configuration are shared
 * by the whole process, which is why parallel runs are switched off.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

public class AdTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so the field initializer below raises this once
	/// per test and gives that test's names a fresh suffix such as "_3".
	/// </summary>
	static Int32 s_scenes;

	Scene m_scene = new Scene( null, "_" + ++s_scenes );

	public void Dispose()
	{
		m_scene.Unload();
	}

	/// <summary>
	/// What the action writes to the log.
	/// </summary>
	public static String Log( Action action )
	{
		// Console.SetOut swaps the writer for the whole process; the finally puts the old one back
		// even when the action throws.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut( log );
		try { action(); } finally { Console.SetOut( console ); }
		return log.ToString();
	}

	/// <summary>
	/// Only the second network gets caps, and the zone "menu" is ignored in every configuration.
	/// </summary>
	void Configure( Boolean cycle, Int32 secondCycleCap, Int32 secondSessionCap, params String[] queue )
	{
		OnlineAdsConfig config = new OnlineAdsConfig { Cycle = cycle };
		config.Queue.AddRange( queue.Select( ( id ) => id + "_" + s_scenes ) );
		config.ManagerConfigDict[m_scene.secondNetwork.Id] = new OnlineAdManagerConfig { cycleCap = secondCycleCap, sessionCap = secondSessionCap };
		config.IgnoredZones.Add( "menu" );
		AdManager.SetConfig( config );
	}

	/// <summary>
	/// Caches and shows an ad; the name of the network that showed it, or the callback's false.
	/// </summary>
	String ShowAd( String zoneId = "level" )
	{
		AdManager.CacheAd( zoneId );
		Boolean? shown = null;
		String log = Log( () => AdManager.ShowAd( zoneId, ( s ) => shown = s ) );
		// For a log holding "source=second_3 zone..." the splits give "second_3" and then
		// "second"; when the callback reports false this returns "False", and when it was never
		// called it returns the empty string.
		return shown == true ? log.Split( "source=" )[1].Split( ' ', '\n' )[0].Split( '_' )[0] : shown.ToString();
	}

	[Fact]
	public void AdsRotateInQueueOrderAndIgnoredZonesCallBackFalse()
	{
		Configure( true, 1, -1, "second", "first" );
		AdManager.CacheAd( "level" );
		Assert.True( AdManager.CanShowAd( "level" ) );
		// With cycling on and a cycle cap of 1, the second network goes behind the first after
		// each ad, so the two alternate.
		Assert.Equal( new[] { "second", "first", "second" }, new[] { ShowAd(), ShowAd(), ShowAd() } );
		Assert.Equal( "False", ShowAd( "menu" ) );
		Assert.False( AdManager.CanShowAd( "menu" ) );
	}

	[Fact]
	public void OfferRewardsThatGiftManagerKnowsArePendingUntilCollected()
	{
		Configure( true, 1, -1, "first" );
		m_scene.firstNetwork.offerRewardName = "gems";
		m_scene.firstNetwork.offerRewardAmount = 50;
		Assert.True( AdManager.CanShowOffer( "shop" ) );
		Int32 closed = 0;
		AdManager.ShowOffer( "shop", () => closed++ );
		m_scene.firstNetwork.offerRewardName = "crown";
		AdManager.ShowOffer( "shop", () => closed++ );

		Assert.Equal( 2, closed );
		Assert.True( AdManager.HasPendingRewards() );
		Assert.Equal( "gems", Assert.Single( AdManager.GetRewards() ).name );
		Assert.False( AdManager.HasPendingRewards() );
		Assert.Empty( AdManager.GetRewards() );
	}

	[Fact]
	public void SessionCapRemovesTheNetworkFromTheQueue()
	{
		Configure( true, 5, 2, "second", "first" );
		// The second network stops after its session cap of 2, and the first has no entry in
		// ManagerConfigDict, so it keeps the next two ads.
		Assert.Equal( new[] { "second", "second", "first", "first" }, new[] { ShowAd(), ShowAd(), ShowAd(), ShowAd() } );
	}

	[Fact]
	public void CycleCapMovesTheNetworkToTheBackUnlessCyclingIsOff()
	{
		Configure( true, 2, -1, "second", "first" );
		Assert.Equal( new[] { "second", "second", "first", "second", "second", "first" }, new[] { ShowAd(), ShowAd(), ShowAd(), ShowAd(), ShowAd(), ShowAd() } );
		Configure( false, 1, -1, "second", "first" );
		// With cycling off, the second network stays at the front even though its cycle cap of 1
		// is used up.
		Assert.Equal( new[] { "second", "second" }, new[] { ShowAd(), ShowAd() } );
	}

	[Fact]
	public void UnknownConfigIdsAreDroppedAndAnEmptyQueueKeepsTheOrder()
	{
		Configure( false, 1, -1, "nobody", "second", "first" );
		Assert.Equal( "second", ShowAd() );
		// An empty queue leaves the order from the previous configuration in place.
		Configure( false, 1, -1 );
		Assert.Equal( "second", ShowAd() );
	}

	/// <summary>
	/// A network whose ad plays until the test ends it, as a real network's does.
	/// </summary>
	class PlayingNetwork : AdManager
	{
		/// <summary>
		/// AddComponent gives the component its object's name, so Id is "playing_N", which matches
		/// the queue entry "playing" with this test's suffix.
		/// </summary>
		public override String Id { get { return name; } }
		protected override Boolean CanShowAdForZone( String zoneId ) { return zoneId == "level"; }
		public void End() { HandleShowAdFinished( true ); }
	}

	[Fact]
	public void ARequestForAnotherZoneWhileAnAdPlaysKeepsThePlayingNetwork()
	{
		PlayingNetwork network = new GameObject( "playing_" + s_scenes ).AddComponent<PlayingNetwork>();
		Configure( true, 1, -1, "playing" );
		Boolean? shown = null;
		AdManager.ShowAd( "level", ( s ) => shown = s );
		// The ad started above has not ended, so no other zone may be shown on the playing
		// network.
		Assert.False( AdManager.CanShowAd( "bonus" ) );
		Assert.Contains( "video_complete zone_id=level source=playing", Log( network.End ) );
		Assert.True( shown );
	}

	[Fact]
	public void VideoRequestIsSentOncePerZoneUntilAnAdIsShown()
	{
		Configure( true, 1, -1, "first" );
		AdManager.CacheAd( "level" );
		String log = Log( () => { AdManager.CanShowAd( "level" ); AdManager.CanShowAd( "level" ); AdManager.CanShowAd( "other" ); } );
		// Three pieces mean two requests: one for "level" despite two checks, and one for "other".
		Assert.Equal( 3, log.Split( "video_request" ).Length );
		ShowAd();
		Assert.Contains( "video_request zone=level", Log( () => AdManager.CanShowAd( "level" ) ) );
	}
}
