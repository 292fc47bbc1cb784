/*
 * Routes ad and offer requests from the game to a set of ad-network components. Each concrete
 * subclass registers itself in Awake, into a shared instance list and into a priority queue. The
 * static API asks queue members in order whether they can serve a zone and hands the request to
 * the first one that can. View counts checked against per-manager cycle and session caps rotate
 * members or drop them from the queue. Static state records the single ad or offer on screen, so a
 * subclass's completion report can log it and call the caller back once. Rewards come from the
 * subclasses and from a static pending list.
 */
#define DEBUG_MENU
#define LOCAL_DEBUG

using UnityEngine;
using System;
using Object = System.Object;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

public abstract class AdManager : MonoBehaviour
{
	/// <summary>
	/// Reports whether an ad was actually shown. ShowAd also invokes it with false when the zone is
	/// ignored or when no manager can serve it.
	/// </summary>
	public delegate void ShowAdFinishedDelegate( Boolean shown );
	public delegate void ShowOfferFinishedDelegate();


	/// <summary>
	/// Set when an ad or offer is handed to a manager and cleared by the matching finish handler.
	/// Ads and offers share this one flag.
	/// </summary>
	static Boolean s_isShowingAd;
	/// <summary>
	/// Holds the zone of the last CanShowAd call, so video_request is sent once per new zone.
	/// ShowAd clears it, so the first check after a show reports again even for the same zone.
	/// </summary>
	static String s_lastRequestedZoneId;
	static String s_lastShownZoneId;
	static AdManager s_lastShownInstance;
	/// <summary>
	/// Only one callback of each kind is kept, so a second show started before the first finishes
	/// replaces the earlier callback.
	/// </summary>
	static ShowAdFinishedDelegate s_videoCallback;
	static ShowOfferFinishedDelegate s_offerCallback;

	/// <summary>
	/// Views allowed before the manager moves to the back of the queue. With the default of 1, the
	/// queue rotates after every view when cycling is on.
	/// </summary>
	Int32 m_cycleCap = 1;
	Int32 m_cycleViews;
	/// <summary>
	/// Views allowed per session before the manager leaves the queue. A negative value, as by
	/// default, means no limit. SetConfig resets neither view counter.
	/// </summary>
	Int32 m_sessionCap = -1;
	Int32 m_sessionViews;


	public abstract String Id { get; }


	protected AdManager()
	{
	}


	#region Static

	/// <summary>
	/// Every manager whose Awake has run, in registration order. Lookups by Id take the first
	/// match.
	/// </summary>
	static List<AdManager> s_instances = new List<AdManager>();
	/// <summary>
	/// Managers that may serve, in priority order. ShowAd reorders and shrinks this list as caps
	/// are reached.
	/// </summary>
	static List<AdManager> s_queue = new List<AdManager>();

	static Boolean s_cycle = true;
	static List<String> s_ignoredZones = new List<String>();

	static List<Reward> s_pendingRewards = new List<Reward>();
	static List<Reward> s_claimedRewards = new List<Reward>();

	public static List<AdManager> Instances
	{
		get { return s_instances; }
	}

	public static Boolean IsShowingAd
	{
		get { return s_isShowingAd; }
	}

	/// <summary>
	/// Managers are matched by Id against instances already registered, so this must run after
	/// their Awake. An empty Queue keeps the current order. Unknown ids in Queue or in the
	/// per-manager dictionary are skipped, and the ignored-zone list is replaced as a whole.
	/// </summary>
	public static void SetConfig( OnlineAdsConfig config )
	{
		if( config.Queue.Count > 0 )
		{
			s_queue.Clear();

			foreach( String id in config.Queue )
			{
				AdManager manager = s_instances.Find( ( i ) => i.Id == id );
				if( manager )
				{
					s_queue.Add( manager );
				}
			}
		}

		foreach( KeyValuePair<String, OnlineAdManagerConfig> pair in config.ManagerConfigDict )
		{
			AdManager manager = s_instances.Find( ( i ) => i.Id == pair.Key );
			if( manager )
			{
				manager.m_cycleCap = pair.Value.cycleCap;
				manager.m_sessionCap = pair.Value.sessionCap;
			}
		}

		s_cycle = config.Cycle;
		s_ignoredZones.Clear();
		s_ignoredZones.AddRange( config.IgnoredZones );
	}

	/// <summary>
	/// Asks the subclasses first, then checks the static list that offer rewards fill.
	/// </summary>
	public static Boolean HasPendingRewards()
	{
		for( Int32 i = 0; i < s_instances.Count; ++i )
		{
			AdManager manager = s_instances[i];
			if( manager.HasRewards() ) return true;
		}

		if( s_pendingRewards.Count > 0 ) return true;

		return false;
	}

	/// <summary>
	/// Moves the static pending rewards into the shared claimed list, then lets each manager append
	/// its own. The returned list is reused and cleared on the next call, so a caller that keeps it
	/// must copy it.
	/// </summary>
	public static List<Reward> GetRewards()
	{
		s_claimedRewards.Clear();
		s_claimedRewards.AddRange( s_pendingRewards );
		s_pendingRewards.Clear();

		for( Int32 i = 0; i < s_instances.Count; ++i )
		{
			AdManager manager = s_instances[i];
			manager.DoGetRewards( ref s_claimedRewards );
		}

		return s_claimedRewards;
	}

	public static void CacheAd( String zoneId )
	{
		if( s_ignoredZones.Contains( zoneId ) ) return;

		// Every queued manager is asked to cache, not only the first one that would show.
		foreach( AdManager manager in s_queue )
		{
			manager.CacheAdForZone( zoneId );
		}
	}

	public static Boolean CanShowAd( String zoneId )
	{
		if( s_ignoredZones.Contains( zoneId ) ) return false;

		// Picks the first queued manager able to serve. Null means no ad, and the analytics event
		// then names none.
		AdManager manager = s_queue.Find( ( i ) => i.CanShowAdForZone( zoneId ) );

		if( zoneId != s_lastRequestedZoneId )
		{
			AnalyticsManager.SendEvent( "video_request", "zone", zoneId, "network", manager ? manager.GetType().Name : "none" );
			s_lastRequestedZoneId = zoneId;
			// An ad or offer on screen keeps its network for the completion handlers.
			if( !s_isShowingAd ) s_lastShownInstance = manager;
		}

		return manager != null;
	}

	public static void ShowAd( String zoneId, ShowAdFinishedDelegate callback )
	{
		if( s_ignoredZones.Contains( zoneId ) )
		{
			StaticLocalLog( "Calling back, zone is ignored: " + zoneId );
			if( callback != null ) callback.Invoke( false );
			return;
		}

		// Example with cycling on, default caps and queue [A, B]: A shows and its cycle views
		// reach 1, so the queue becomes [B, A] and A's count resets to 0. If A had sessionCap 2,
		// its second view would remove it instead, because the session check runs first.
		for( Int32 i = 0; i < s_queue.Count; ++i )
		{
			AdManager manager = s_queue[i];

			if( manager.CanShowAdForZone( zoneId ) )
			{
				AnalyticsManager.SendEvent( "video_start", "zone_id", zoneId, "source", manager.name );

				s_videoCallback = callback;
				s_isShowingAd = true;
				s_lastRequestedZoneId = null;
				s_lastShownZoneId = zoneId;
				s_lastShownInstance = manager;

				// Counters rise before the caps are tested, so a cap of N allows exactly N views.
				manager.m_sessionViews++;
				manager.m_cycleViews++;

				StaticLocalLog( "Showing ad: {0}, session views: {1}, cycle views: {2}", manager.Id, manager.m_sessionViews, manager.m_cycleViews );

				if( manager.m_sessionCap >= 0 && manager.m_sessionViews >= manager.m_sessionCap )
				{
					StaticLocalLog( "Removing manager from queue as it has reached the session view cap: {0}, {1}", manager.Id, manager.m_sessionCap );
					// Returning right after the removal keeps the shifted list from disturbing the
					// loop.
					s_queue.RemoveAt( i );
				}
				else if( s_cycle && manager.m_cycleViews >= manager.m_cycleCap )
				{
					StaticLocalLog( "Cycling manager in queue as it has reached the cycle view cap: {0}, {1}", manager.Id, manager.m_cycleCap );
					s_queue.RemoveAt( i );
					s_queue.Add( manager );
					manager.m_cycleViews = 0;
				}

				// Static state is set before this call, so a subclass that reports completion from
				// within DoShowAdForZone still finds its callback.
				manager.DoShowAdForZone( zoneId );

				return;
			}
		}

		if( callback != null )
		{
			StaticLocalLog( "Calling back, couldn't find an ad to show" );
			callback.Invoke( false );
		}
	}

	/// <summary>
	/// Clears the showing flag, logs the completion against the last shown zone and manager, and
	/// invokes the stored callback once.
	/// </summary>
	protected static void HandleShowAdFinished( Boolean shown )
	{
		s_isShowingAd = false;

		if( s_videoCallback != null )
		{
			StaticLocalLog( "Calling back, ad shown successfully: {0}, session views: {1}, cycle views: {2}", shown, s_lastShownInstance.m_sessionViews, s_lastShownInstance.m_cycleViews );
			AnalyticsManager.SendEvent( "video_complete", "zone_id", s_lastShownZoneId, "source", s_lastShownInstance.name, "shown", shown );
			ShowAdFinishedDelegate callback = s_videoCallback; // assign and call, since the delegate might attempt to re-assign the callback
			s_videoCallback = null;
			callback.Invoke( shown );
		}
		else
		{
			StaticLocalLog( "Ad finished, but callback is null. Success: " + shown );
		}
	}

	/// <summary>
	/// Relies on Unity's object-to-bool conversion: true when some queued manager can serve the
	/// offer. Unlike CanShowAd, it does not consult the ignored-zone list and sends no analytics.
	/// </summary>
	public static Boolean CanShowOffer( String zoneId )
	{
		return s_queue.Find( ( i ) => i.CanShowOfferForZone( zoneId ) );
	}

	/// <summary>
	/// Offers pick the first capable manager, as ads do, but they count no views, check no caps and
	/// leave the queue order unchanged.
	/// </summary>
	public static void ShowOffer( String zoneId, ShowOfferFinishedDelegate callback )
	{
		for( Int32 i = 0; i < s_queue.Count; ++i )
		{
			AdManager manager = s_queue[i];

			if( manager.CanShowOfferForZone( zoneId ) )
			{
				AnalyticsManager.SendEvent( "offer_show", "zone_id", zoneId, "source", manager.name );

				s_offerCallback = callback;
				s_isShowingAd = true;
				s_lastShownZoneId = zoneId;
				s_lastShownInstance = manager;

				StaticLocalLog( "Showing offer: {0}", manager.Id );
				manager.DoShowOfferForZone( zoneId );

				return;
			}
		}

		if( callback != null )
		{
			StaticLocalLog( "Calling back, couldn't find an offer to show" );
			callback.Invoke();
		}
	}

	protected static void HandleShowOfferFinished()
	{
		s_isShowingAd = false;

		if( s_offerCallback != null )
		{
			StaticLocalLog( "Calling back after offer", s_lastShownInstance.Id );
			AnalyticsManager.SendEvent( "offer_finish", "zone_id", s_lastShownZoneId, "source", s_lastShownInstance.name );
			ShowOfferFinishedDelegate callback = s_offerCallback; // assign and call, since the delegate might attempt to re-assign the callback
			s_offerCallback = null;
			callback.Invoke();
		}
		else
		{
			StaticLocalLog( "Offer finished, but callback is null" );
		}
	}

	/// <summary>
	/// Subclasses call this when an offer grants a reward. Names that GiftManager cannot resolve
	/// are dropped, and found rewards wait in the pending list until GetRewards.
	/// </summary>
	protected void HandleOfferRewardReceived( String rewardName, Int32 rewardAmount )
	{
		LocalLog( "Trying to generate reward - {0}:{1}", rewardName, rewardAmount );

		Reward reward = GiftManager.Instance.FindReward( rewardName, rewardAmount );
		if( !reward )
		{
			return;
		}

		s_pendingRewards.Add( reward );
	}

	#endregion


	#region Virtual

	/// <summary>
	/// With these defaults, a manager that overrides nothing is never selected: it caches nothing
	/// and reports that it cannot show ads or offers and holds no rewards.
	/// </summary>
	protected virtual void CacheAdForZone( String zoneId )
	{
	}

	protected virtual Boolean CanShowAdForZone( String zoneId )
	{
		return false;
	}

	protected virtual void DoShowAdForZone( String zoneId )
	{
	}

	protected virtual Boolean CanShowOfferForZone( String zoneId )
	{
		return false;
	}

	protected virtual void DoShowOfferForZone( String zoneId )
	{
	}

	protected virtual Boolean HasRewards()
	{
		return false;
	}

	protected virtual void DoGetRewards( ref List<Reward> rewards )
	{
	}

	#endregion


	#region Unity messages

	/// <summary>
	/// Registers at the end of both lists, so queue order follows Awake order until SetConfig
	/// supplies one. Subclasses overriding this must call the base.
	/// </summary>
	protected virtual void Awake()
	{
		s_instances.Add( this );
		s_queue.Add( this );
	}

	#endregion


	#region Local methods
	
	/// <summary>
	/// Calls to these methods compile only when one of these symbols is defined. Both are defined
	/// at the top of this file.
	/// </summary>
	[Conditional( "DEBUG_MENU" ), Conditional( "LOCAL_DEBUG" )]
	protected void LocalLog( String format, params Object[] args )
	{
	}

	[Conditional( "DEBUG_MENU" ), Conditional( "LOCAL_DEBUG" )]
	protected static void StaticLocalLog( String format, params Object[] args )
	{
	}

	#endregion
}
