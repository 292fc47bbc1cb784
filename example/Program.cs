/*
 * Builds one game server on a free loopback port, whose device player is p-1 named Robin, and one
 * scene pointed at it, then drives four features in a fixed order: ads, the hub background, the
 * hub title and account linking. Every helper reaches the scene and the server through the two
 * static fields that Main sets first. Helpers advance time only by running the scene's frames.
 * Account linking runs last and changes the server's records, and Main stops the server after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

/// <summary>
/// Does Unity's part for the game's scripts: builds the scene, runs frames, and uses each feature as
/// the rest of the game and the player would, printing what it gives back.
/// </summary>
public static class Program
{
	static Scene s_scene;
	static GameServer s_server;

	public static void Main()
	{
		// The player id given here is the device's own player, so an account the server has never
		// seen, like G-1 below, links to p-1 without a conflict.
		s_server = new GameServer( Scene.FreePort(), "p-1", "Robin" );
		s_scene = new Scene( s_server.Url, "" );
		s_scene.RunFrame();

		ShowAds();
		ShowHubBackground();
		ShowHubTitle();
		LinkAccounts();

		s_server.Stop();
	}

	static void ShowAds()
	{
		Console.WriteLine( "== Ad rotation: queue second, first; second capped at 2 a session; zone 'menu' ignored ==" );
		OnlineAdsConfig config = new OnlineAdsConfig();
		// The scene was built with an empty suffix, so its network ids are exactly first and
		// second, the names listed here.
		config.Queue.AddRange( new[] { "second", "first" } );
		// Only second gets a config here, with a session cap of 2 and the default cycle cap of 1;
		// first has none.
		config.ManagerConfigDict["second"] = new OnlineAdManagerConfig { sessionCap = 2 };
		config.IgnoredZones.Add( "menu" );
		AdManager.SetConfig( config );

		// Five rounds, each caching, asking twice and showing once, go past second's cap of 2, so
		// the later rounds print what happens once the cap is reached.
		for( Int32 i = 0; i < 5; ++i )
		{
			AdManager.CacheAd( "level_end" );
			Console.WriteLine( "CanShowAd(level_end): " + AdManager.CanShowAd( "level_end" ) );
			Console.WriteLine( "CanShowAd(level_end): " + AdManager.CanShowAd( "level_end" ) );
			AdManager.ShowAd( "level_end", ( shown ) => Console.WriteLine( "ShowAd(level_end) callback: " + shown ) );
		}
		AdManager.ShowAd( "menu", ( shown ) => Console.WriteLine( "ShowAd(menu) callback: " + shown ) );

		Console.WriteLine( "== Offers and rewards ==" );
		// Gems x50 matches the reward that Scene gave GiftManager; the crown offer below keeps the
		// amount of 50 but has no matching reward, so FindReward gives null for it.
		s_scene.firstNetwork.offerRewardName = "gems";
		s_scene.firstNetwork.offerRewardAmount = 50;
		Console.WriteLine( "CanShowOffer(shop): " + AdManager.CanShowOffer( "shop" ) );
		AdManager.ShowOffer( "shop", () => Console.WriteLine( "ShowOffer callback: offer of gems x50 closed" ) );
		s_scene.firstNetwork.offerRewardName = "crown";
		AdManager.ShowOffer( "shop", () => Console.WriteLine( "ShowOffer callback: offer of crown x50 (unknown to GiftManager) closed" ) );
		Console.WriteLine( "HasPendingRewards: " + AdManager.HasPendingRewards() );
		// Asking HasPendingRewards before and after GetRewards prints whether reading the rewards
		// empties the pending list.
		Console.WriteLine( "GetRewards: [" + String.Join( ", ", AdManager.GetRewards().Select( ( r ) => r.name + " x" + r.amount ) ) + "]" );
		Console.WriteLine( "HasPendingRewards: " + AdManager.HasPendingRewards() );
	}

	static void ShowHubBackground()
	{
		Console.WriteLine( "== Hub background ==" );
		GUIPiece_HubScreenBackground background = s_scene.background;
		background.BackgroundShowing += ( name ) => Console.WriteLine( "BackgroundShowing: " + name );
		background.BackgroundHiding += ( name ) => Console.WriteLine( "BackgroundHiding: " + name );

		// Prints at +0, then after 2 frames, then after 10 more: each label gives that batch, not
		// the total, so +10 here is 12 frames, or 0.4 s at 30 frames a second, past the default
		// 0.25 s transition.
		Step( "ShowBackground(forest, fade)", () => background.ShowBackground( "forest", false ), 2, 10 );
		Step( "ShowBackground(castle, fade)", () => background.ShowBackground( "castle", false ), 2, 10 );
		Step( "ShowBackground(castle2, snap): unknown name", () => background.ShowBackground( "castle2", true ) );
		// 3 then 15 frames make 18, or 0.6 s, longer than the 0.5 s passed.
		Step( "HideCurrentScreenOverlay(0.5)", () => background.HideCurrentScreenOverlay( 0.5F ), 3, 15 );
		Step( "ShowCurrentScreenOverlay(0.5)", () => background.ShowCurrentScreenOverlay( 0.5F ), 3, 15 );
		Step( "EnableWorldRenderingAndHide, then Show", () => { background.EnableWorldRenderingAndHide(); background.Show(); }, 5 );
		Step( "EnableWorldRenderingAndHide", background.EnableWorldRenderingAndHide, 2, 1 );
		Step( "ShowBackground(castle, snap)", () => background.ShowBackground( "castle", true ) );
	}

	/// <summary>
	/// Does the step, then prints the background's state at once and after each count of frames.
	/// </summary>
	static void Step( String text, Action step, params Int32[] frames )
	{
		Console.WriteLine( "-- " + text );
		step();
		PrintBackground( 0 );
		foreach( Int32 count in frames )
		{
			s_scene.RunFrames( count );
			PrintBackground( count );
		}
	}

	static void PrintBackground( Int32 frames )
	{
		GUIPiece_HubScreenBackground background = s_scene.background;
		Console.WriteLine( "   {0}{1} frames: piece showing={2} transitioning={3} world drawing={4} cross-fade={5} {6}", frames > 0 ? "+" : "", frames, background.IsShowing, background.IsTransitioning,
			s_scene.mainCamera.IsDrawingEnabled, background.crossFadeBackground.enabled,
			String.Join( " ", background.backgrounds.Select( ( b ) => String.Format( "{0}: shown={1} particles={2} overlay alpha={3:0.00}", b.name, b.transition.IsShown, b.particles[0].enableEmission ? "on" : "off", b.screenOverlay.alpha ) ) ) );
	}

	static void ShowHubTitle()
	{
		Console.WriteLine( "== Hub title ==" );
		GUIPiece_HubScreenTitle title = s_scene.title;
		title.Show();
		title.SetTitleText( "title_shop" );
		Console.WriteLine( "SetTitleText(title_shop): " + title.titleLabel.text );
		title.SetTitleText( "title_unknown" );
		Console.WriteLine( "SetTitleText(title_unknown): " + title.titleLabel.text );
		title.SetCloseButtonVisible( false );
		Console.WriteLine( "SetCloseButtonVisible(false): close button visible=" + title.closeButtonObject.activeSelf );
		title.Hide();
		Console.WriteLine( "Hide: piece showing=" + title.IsShowing + ", close button visible=" + title.closeButtonObject.activeSelf );
	}

	static void LinkAccounts()
	{
		Console.WriteLine( "== Account linking against the stand-in game server at " + s_server.Url + " ==" );
		// G-1 is not on the server yet, so the server links it to the device player p-1 and
		// answers without the conflict error.
		OnlineTask_LinkAccount task = Link( 1 );
		// The answer arrives over HTTP and reaches the task only in a frame's Update, so frames
		// must run until the task finishes; RunUntil throws after 10 s.
		s_scene.RunUntil( () => task.Status == OnlineTaskStatus.Finished );
		PrintTask( task );

		GUIScreen_AccountLinkConflict screen = s_scene.conflictScreen;
		// Each case gets its own account number, 2 to 5, so each account is pre-linked on the
		// server to a fresh player, p-2 to p-5.
		Conflict( 2, "pick the other player, cancel, then close the screen", screen.otherPlayer.button, screen.cancelSwitchProfileButton, null );
		Conflict( 3, "keep this profile", screen.player.button, screen.confirmLinkAccountButton );
		Conflict( 4, "don't link", screen.dontLinkButton );
		Conflict( 5, "switch to the other profile", screen.otherPlayer.button, screen.confirmSwitchProfileButton );
	}

	/// <summary>
	/// Adds a task that links the account G-number; the server holds it linked to player p-number,
	/// unless that is the first player.
	/// </summary>
	static OnlineTask_LinkAccount Link( Int32 number )
	{
		OnlineAccount account = new OnlineAccount { accountType = "gamecenter", iconName = "icon_gamecenter", AccountId = "G-" + number, AccountName = "Player" + number + "@gc" };
		// Pre-linking G-number to p-number makes the server answer with
		// account_linked_to_other_player and both players.
		if( number > 1 ) s_server.LinkAccount( account.accountType, account.AccountId, "p-" + number, "Other" + number );
		OnlineTask_LinkAccount task = new OnlineTask_LinkAccount( account );
		Console.WriteLine( "-- link account " + account.AccountId );
		s_scene.onlineManager.AddTask( task );
		return task;
	}

	/// <summary>
	/// Links an account that the server holds for another player, then clicks the buttons in turn; a
	/// null closes the screen.
	/// </summary>
	static void Conflict( Int32 number, String choice, params GUIButton[] clicks )
	{
		GUIScreen_AccountLinkConflict screen = s_scene.conflictScreen;
		OnlineTask_LinkAccount task = Link( number );
		// Scene.RunFrame pushes the screen once ShouldShow turns true; this waits until the
		// screen's own transition is fully shown, not just started.
		s_scene.RunUntil( () => screen.transition.IsShown );
		Console.WriteLine( "   conflict: task {0}, ShouldShow={1}, screen opened; account {2} ({3}); player: {4} / {5}; other player: {6} / {7}", task.Status, screen.ShouldShow, screen.accountPlayerNameLabel.text, screen.accountIconSprite.spriteName,
			screen.player.playerNameLabel.text, screen.player.playerIdLabel.text, screen.otherPlayer.playerNameLabel.text, screen.otherPlayer.playerIdLabel.text );
		PrintPanels( "   the player chooses: " + choice );
		foreach( GUIButton button in clicks )
		{
			// Uses Unity's bool conversion of a component: a null entry closes the top screen
			// instead of clicking.
			if( button ) button.OnClick(); else GUIScreenManager.PopScreen();
			// 10 frames are 0.33 s, more than a transition's default 0.25 s, so panels that use
			// the default duration have settled before they are printed.
			s_scene.RunFrames( 10 );
			PrintPanels( "   " + ( button ? "click " + button.name : "close the screen" ) );
		}
		s_scene.RunUntil( () => task.Status == OnlineTaskStatus.Finished );
		s_scene.RunFrames( 10 );
		PrintTask( task );
	}

	static void PrintPanels( String text )
	{
		GUIScreen_AccountLinkConflict screen = s_scene.conflictScreen;
		Console.WriteLine( "{0}: panels main={1} confirm link={2} confirm switch={3} loading={4}", text, screen.mainTransition.IsShowing, screen.confirmLinkAccountTransition.IsShowing, screen.confirmSwitchProfileTransition.IsShowing, screen.loadingTransition.IsShowing );
	}

	static void PrintTask( OnlineTask_LinkAccount task )
	{
		// The last body the server received is the task's final request, since nothing else posts
		// while the task runs; Last throws if the server has received none.
		Dictionary<String, JsonElement> request = s_server.Requests.Last();
		Console.WriteLine( "   finished: result={0}, ResultPlayer={1}, account id={2}; last request to the server: account {3}, resolve flag={4}",
			task.LastResult, task.ResultPlayer != null ? task.ResultPlayer.Id + " " + task.ResultPlayer.Name : "none", task.Account.AccountId ?? "none (unlinked)", request["acc_id"],
			request.ContainsKey( "resolve_use_mine" ) ? "resolve_use_mine" : request.ContainsKey( "resolve_use_other" ) ? "resolve_use_other" : "none" );
		Console.WriteLine( "   conflict screen open={0}, times opened={1}", s_scene.conflictScreen.gameObject.activeSelf, s_scene.conflictScreenOpenings );
	}
}
