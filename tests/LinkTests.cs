/*
 * Tests the account-link task against a local GameServer that holds the device player "p-1" and a
 * "gc" account G-2 linked to player "p-2". Link queues a task on the scene's online manager.
 * Finish runs frames until the task ends and then ten more so that screen transitions can settle.
 * Conflict drives a link into the conflict screen, where the tests press buttons and check the
 * requests the server received.
 */
using System;
using System.Net;
using System.Text;
using UnityEngine;
using Xunit;

public class LinkTests : IDisposable
{
	GameServer m_server = new GameServer( Scene.FreePort(), "p-1", "Robin" );
	Scene m_scene;
	GUIScreen_AccountLinkConflict m_screen;

	public LinkTests()
	{
		m_scene = new Scene( m_server.Url, "" );
		m_screen = m_scene.conflictScreen;
		m_server.LinkAccount( "gc", "G-2", "p-2", "Sam" );
	}

	public void Dispose()
	{
		m_scene.Unload();
		m_server.Stop();
	}

	OnlineTask_LinkAccount Link( String accountId )
	{
		OnlineTask_LinkAccount task = new OnlineTask_LinkAccount( new OnlineAccount { accountType = "gc", AccountId = accountId, AccountName = "robin@gc" } );
		m_scene.onlineManager.AddTask( task );
		return task;
	}

	void Finish( OnlineTask task )
	{
		// The ten extra frames let the conflict screen finish closing before the tests assert on
		// it.
		m_scene.RunUntil( () => task.Status == OnlineTaskStatus.Finished );
		m_scene.RunFrames( 10 );
	}

	/// <summary>
	/// Links the account that the server holds for Sam; the hub opens the conflict screen.
	/// </summary>
	OnlineTask_LinkAccount Conflict()
	{
		OnlineTask_LinkAccount task = Link( "G-2" );
		m_scene.RunUntil( () => m_screen.transition.IsShown );
		m_scene.RunFrames( 10 );
		Assert.True( m_screen.ShouldShow && task.HasConflict );
		Assert.Equal( OnlineTaskStatus.Waiting, task.Status );
		// So far only the first link request has reached the server; a resolved conflict sends a
		// second one.
		Assert.Single( m_server.Requests );
		return task;
	}

	[Fact]
	public void LinkingAnUnlinkedAccountFinishesWithTheDevicePlayer()
	{
		OnlineTask_LinkAccount task = Link( "G-1" );
		Finish( task );
		Assert.Equal( OnlineClient.Result.Success, task.LastResult );
		Assert.Equal( "p-1 Robin", task.ResultPlayer.Id + " " + task.ResultPlayer.Name );
		Assert.Equal( 0, m_scene.conflictScreenOpenings );
	}

	[Theory]
	[InlineData( true, "resolve_use_mine", "p-1" )]
	[InlineData( false, "resolve_use_other", "p-2" )]
	public void AResolvedConflictIsSentAgainAndFinishesWithTheServersPlayer( Boolean keep, String flag, String playerId )
	{
		OnlineTask_LinkAccount task = Conflict();
		Assert.Equal( "Robin", m_screen.player.playerNameLabel.text );
		Assert.Equal( "Sam", m_screen.otherPlayer.playerNameLabel.text );

		( keep ? m_screen.player.button : m_screen.otherPlayer.button ).OnClick();
		( keep ? m_screen.confirmLinkAccountButton : m_screen.confirmSwitchProfileButton ).OnClick();
		// Picking a player and then confirming sends a second request, which carries the matching
		// flag and is expected to switch to the loading transition.
		Assert.True( m_screen.loadingTransition.IsShowing );
		Finish( task );
		Assert.True( m_server.Requests[1].ContainsKey( flag ) );
		Assert.Equal( playerId, task.ResultPlayer.Id );
		Assert.False( m_screen.gameObject.activeSelf );
		Assert.Equal( 1, m_scene.conflictScreenOpenings );
	}

	[Fact]
	public void DontLinkFinishesWithoutARequestAndUnlinksTheAccount()
	{
		OnlineTask_LinkAccount task = Conflict();
		m_screen.dontLinkButton.OnClick();
		Finish( task );
		Assert.Single( m_server.Requests );
		// Choosing not to link ends the task without a second request and clears the account id.
		Assert.Null( task.Account.AccountId );
		Assert.Null( task.ResultPlayer );
		Assert.False( m_screen.gameObject.activeSelf );
	}

	[Fact]
	public void ButtonsIgnoreClicksWhileTheirPanelIsHiddenAndClosingWithoutAChoiceAborts()
	{
		OnlineTask_LinkAccount task = Conflict();
		m_screen.confirmLinkAccountButton.OnClick();
		m_screen.confirmSwitchProfileButton.OnClick();
		m_screen.player.button.OnClick();
		m_screen.dontLinkButton.OnClick();
		Assert.Equal( OnlineTask_LinkAccount.ConflictResolution.None, task.CurrentConflictResolution );
		// Before a player is chosen, the confirm and don't-link buttons are hidden and do nothing;
		// cancel returns to the main panel.
		m_screen.cancelLinkAccountButton.OnClick();
		Assert.True( m_screen.mainTransition.IsShowing );

		// Closing the screen without a choice makes the task abort.
		GUIScreenManager.PopScreen();
		Finish( task );
		Assert.Equal( OnlineTask_LinkAccount.ConflictResolution.Abort, task.CurrentConflictResolution );
		Assert.Single( m_server.Requests );
		Assert.Null( task.Account.AccountId );
	}

	[Fact]
	public void AClosedScreenNoLongerFollowsItsTask()
	{
		GUIScreen hub = new GameObject( "Hub" ).AddComponent<GUIScreen>();
		hub.transition = hub.gameObject.AddComponent<GUITransition>();
		GUIScreenManager.PushScreen( hub );
		// A zero duration lets the conflict screen's transition finish immediately while the hub
		// is beneath it.
		m_screen.transition.duration = 0.0F;
		OnlineTask_LinkAccount task = Conflict();
		m_screen.player.button.OnClick();
		m_screen.confirmLinkAccountButton.OnClick();
		GUIScreenManager.PopScreen();
		Finish( task );
		// The hub is expected to be showing again after the conflict screen is popped, without the
		// finished task reopening anything above it.
		Assert.True( hub.transition.IsShowing );
		// This pops the hub as well, so the screen manager's stack does not carry it into the next
		// test.
		GUIScreenManager.PopScreen();
	}

	[Theory]
	[InlineData( "{\"player\":5}" )]
	[InlineData( "not json" )]
	public void AMalformedAnswerEndsInUnexpectedResponse( String body )
	{
		Int32 port = Scene.FreePort();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add( "http://127.0.0.1:" + port + "/" );
		listener.Start();
		// The listener answers only the first request and writes the body with no headers set.
		listener.GetContextAsync().ContinueWith( ( t ) => { t.Result.Response.OutputStream.Write( Encoding.UTF8.GetBytes( body ) ); t.Result.Response.Close(); } );
		m_scene.onlineClient.serverUrl = "http://127.0.0.1:" + port;

		OnlineTask_LinkAccount task = Link( "G-1" );
		Finish( task );
		listener.Close();
		Assert.Equal( OnlineClient.Result.UnexpectedResponse, task.LastResult );
	}

	[Fact]
	public void AFailedRequestGoesToHandleRequestError()
	{
		// With the server stopped, the request cannot connect.
		m_server.Stop();
		OnlineTask_LinkAccount task = null;
		String log = AdTests.Log( () => { task = Link( "G-1" ); Finish( task ); } );
		Assert.Contains( "Online request failed: OnlineTask_LinkAccount", log );
		Assert.Equal( OnlineClient.Result.RequestFailed, task.LastResult );
	}

	[Fact]
	public void RestartLeavesAnIdleTaskAloneAndAbortKeepsTheFinishedResult()
	{
		OnlineTask_LinkAccount task = new OnlineTask_LinkAccount( new OnlineAccount() );
		Int32 restarted = 0, finished = 0;
		task.Restarted += ( t ) => restarted++;
		task.Finished += ( t ) => finished++;
		// Restart on an idle task neither raises Restarted nor changes the status.
		task.Restart();
		Assert.Equal( OnlineTaskStatus.Idle, task.Status );
		task.Abort();
		// The second Abort keeps the result of the first and raises Finished no second time.
		task.Abort( OnlineClient.Result.UnexpectedResponse );
		Assert.Equal( OnlineClient.Result.Aborted, task.LastResult );
		Assert.Equal( 0, restarted );
		Assert.Equal( 1, finished );
	}
}
