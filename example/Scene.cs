/*
 * Builds every object a scene would load, each through Add so that Unload can later deactivate
 * them all, and wires the components' fields to one another. Frames run only through RunFrame.
 * After each engine frame it opens the conflict screen when ShouldShow turns from false to true;
 * RunFrames and RunUntil repeat it. FreePort finds a loopback port for the server that the scene's
 * client talks to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>
/// What the game's scene holds, built in code as Unity would load it, with the components' fields
/// wired; and the host's frames.
/// </summary>
public class Scene
{
	/// <summary>
	/// About 0.033 s, so a 0.25 s transition takes 8 frames: 7 frames reach only 0.233.
	/// </summary>
	public const Single FrameTime = 1.0F / 30.0F;

	public GiftManager giftManager;
	public StubAdNetwork firstNetwork;
	public StubAdNetwork secondNetwork;
	public MainCamera mainCamera;
	public GUIPiece_HubScreenBackground background;
	public GUIPiece_HubScreenTitle title;
	public OnlineClient onlineClient;
	public OnlineManager onlineManager;
	public GUIScreen_AccountLinkConflict conflictScreen;
	public Int32 conflictScreenOpenings;

	/// <summary>
	/// ShouldShow as of the last frame; comparing with it pushes the screen only on the frame it
	/// turns true, not on every frame while it stays true.
	/// </summary>
	Boolean m_conflictShouldShow;
	List<GameObject> m_objects = new List<GameObject>();


	/// <summary>
	/// Ad networks register for the whole process, so each scene's network ids end in its own suffix.
	/// </summary>
	public Scene( String serverUrl, String adNetworkSuffix )
	{
		giftManager = Add<GiftManager>( "GiftManager" );
		// The gems x50 reward is the one an offer must match in FindReward.
		giftManager.rewards.Add( new Reward { name = "gems", amount = 50 } );
		firstNetwork = Add<StubAdNetwork>( "first" + adNetworkSuffix );
		// Ids are the object names, so with an empty suffix they are first and second.
		firstNetwork.id = firstNetwork.name;
		secondNetwork = Add<StubAdNetwork>( "second" + adNetworkSuffix );
		secondNetwork.id = secondNetwork.name;

		mainCamera = Add<MainCamera>( "MainCamera" );
		mainCamera.worldCamera = mainCamera.gameObject.AddComponent<Camera>();
		background = Add<GUIPiece_HubScreenBackground>( "HubScreenBackground" );
		// Starts inactive, so the piece is not showing until it is shown.
		background.gameObject.SetActive( false );
		background.crossFadeBackground = Add<Renderer>( "CrossFadeBackground" );
		background.crossFadeBackground.enabled = false;
		foreach( String name in new[] { "forest", "castle" } )
		{
			background.backgrounds.Add( new GUIPiece_HubScreenBackground.Background { name = name, transition = Add<GUITransition>( name ), screenOverlay = Add<UIWidget>( name + "Overlay" ), particles = new[] { Add<ParticleSystem>( name + "Leaves" ), Add<ParticleSystem>( name + "Dust" ) } } );
		}
		title = Add<GUIPiece_HubScreenTitle>( "HubScreenTitle" );
		title.titleLabel = Add<UILabel>( "TitleLabel" );
		title.closeButtonObject = Add<GUIButton>( "CloseButton" ).gameObject;

		onlineClient = Add<OnlineClient>( "OnlineClient" );
		onlineClient.serverUrl = serverUrl;
		onlineManager = Add<OnlineManager>( "OnlineManager" );
		// The screen's own transition sits on the screen's object, so when it finishes hiding it
		// deactivates the whole screen.
		GUIScreen_AccountLinkConflict screen = conflictScreen = Add<GUIScreen_AccountLinkConflict>( "AccountLinkConflict" );
		screen.transition = screen.gameObject.AddComponent<GUITransition>();
		screen.mainTransition = Add<GUITransition>( "Main" );
		screen.mainTransition2 = Add<GUITransition>( "Main2" );
		screen.accountIconSprite = Add<UISprite>( "AccountIcon" );
		screen.accountPlayerNameLabel = Add<UILabel>( "AccountPlayerName" );
		screen.dontLinkButton = Add<GUIButton>( "DontLink" );
		screen.player = AddConflictPlayer( "Player" );
		screen.otherPlayer = AddConflictPlayer( "OtherPlayer" );
		screen.confirmLinkAccountTransition = Add<GUITransition>( "ConfirmLinkAccount" );
		screen.confirmLinkAccountButton = Add<GUIButton>( "ConfirmLinkAccountButton" );
		screen.cancelLinkAccountButton = Add<GUIButton>( "CancelLinkAccountButton" );
		screen.confirmSwitchProfileTransition = Add<GUITransition>( "ConfirmSwitchProfile" );
		screen.confirmSwitchProfileButton = Add<GUIButton>( "ConfirmSwitchProfileButton" );
		screen.cancelSwitchProfileButton = Add<GUIButton>( "CancelSwitchProfileButton" );
		screen.loadingTransition = Add<GUITransition>( "Loading" );
	}

	T Add<T>( String name ) where T : Component, new()
	{
		GameObject gameObject = new GameObject( name );
		m_objects.Add( gameObject );
		return gameObject.AddComponent<T>();
	}

	/// <summary>
	/// Deactivates the scene's objects, as loading another scene does.
	/// </summary>
	public void Unload()
	{
		m_objects.ForEach( ( o ) => o.SetActive( false ) );
	}

	GUILinkConflictPlayer AddConflictPlayer( String name )
	{
		GUILinkConflictPlayer player = Add<GUILinkConflictPlayer>( name );
		player.button = Add<GUIButton>( name + "Button" );
		player.playerNameLabel = Add<UILabel>( name + "Name" );
		player.playerIdLabel = Add<UILabel>( name + "Id" );
		return player;
	}


	#region Frames

	/// <summary>
	/// Runs one frame, then, as the hub does, opens the conflict screen when it turns wanted.
	/// </summary>
	public void RunFrame()
	{
		Engine.RunFrame( FrameTime );

		Boolean shouldShow = conflictScreen.ShouldShow;
		if( shouldShow && !m_conflictShouldShow )
		{
			conflictScreenOpenings++;
			GUIScreenManager.PushScreen( conflictScreen );
		}
		m_conflictShouldShow = shouldShow;
	}

	public void RunFrames( Int32 count )
	{
		for( Int32 i = 0; i < count; ++i ) RunFrame();
	}

	/// <summary>
	/// Runs frames until the condition holds, such as an answer from the server having arrived.
	/// </summary>
	public void RunUntil( Func<Boolean> condition )
	{
		Stopwatch watch = Stopwatch.StartNew();
		while( !condition() )
		{
			// Ten seconds of real time, not of game time, bound the wait.
			if( watch.Elapsed.TotalSeconds > 10 ) throw new TimeoutException();
			// A short sleep lets answers come in between frames; each frame still advances the
			// game by FrameTime, however little real time passed.
			Thread.Sleep( 1 );
			RunFrame();
		}
	}

	public static Int32 FreePort()
	{
		// Port 0 lets the system pick a free port; it is released at once so that GameServer can
		// bind it afterwards.
		TcpListener listener = new TcpListener( IPAddress.Loopback, 0 );
		listener.Start();
		Int32 port = ( (IPEndPoint)listener.LocalEndpoint ).Port;
		listener.Stop();
		return port;
	}

	#endregion
}
