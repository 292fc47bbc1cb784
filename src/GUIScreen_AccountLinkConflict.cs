/*
 * Lets the player decide what to do when linking an external account hits a conflict between the
 * current profile and another one. On opening, it binds to the link task held by OnlineManager,
 * fills in the account and both players, and wires all buttons and task events. Closing unwires
 * them again. Picking a player goes through a confirmation panel, then the choice is recorded on
 * the task and a loading panel appears. The task's restart and finish events bring the main panels
 * back or close the screen.
 */
using UnityEngine;
using System;

public class GUIScreen_AccountLinkConflict : GUIScreen
{
	[Header( "Main window" )]
	public GUITransition mainTransition;
	public GUITransition mainTransition2;
	public UISprite accountIconSprite;
	public UILabel accountPlayerNameLabel;
	public GUIButton dontLinkButton;
	public GUILinkConflictPlayer player;
	public GUILinkConflictPlayer otherPlayer;

	[Header( "Confirm link account" )]
	public GUITransition confirmLinkAccountTransition;
	public GUIButton confirmLinkAccountButton;
	public GUIButton cancelLinkAccountButton;

	[Header( "Confirm switch profile" )]
	public GUITransition confirmSwitchProfileTransition;
	public GUIButton confirmSwitchProfileButton;
	public GUIButton cancelSwitchProfileButton;

	[Header( "Loading window" )]
	public GUITransition loadingTransition;

	private OnlineTask_LinkAccount m_linkAccountTask;


	#region Public API

	/// <summary>
	/// Open the screen only while this is true. OnOpening casts the current task the same way and
	/// uses the result without a null check.
	/// </summary>
	public Boolean ShouldShow
	{
		get
		{
			OnlineTask_LinkAccount linkAccountTask = OnlineManager.Instance.CurrentTask as OnlineTask_LinkAccount;
			return linkAccountTask != null && linkAccountTask.HasConflict;
		}
	}
	
	#endregion


	#region GUIScreen implementation

	/// <summary>
	/// Subscriptions made here are removed one for one in OnClosing.
	/// </summary>
	public override void OnOpening()
	{
		base.OnOpening();

		m_linkAccountTask = OnlineManager.Instance.CurrentTask as OnlineTask_LinkAccount;
		m_linkAccountTask.Restarted += OnLinkAccountTaskRestarted;
		m_linkAccountTask.Finished += OnLinkAccountTaskFinished;

		accountIconSprite.spriteName = m_linkAccountTask.Account.iconName;
		accountPlayerNameLabel.text = m_linkAccountTask.Account.AccountName;
		player.Setup ( m_linkAccountTask.CurrentConflictPlayer, m_linkAccountTask.Account );
		otherPlayer.Setup( m_linkAccountTask.OtherConflictPlayer, m_linkAccountTask.Account );

		dontLinkButton.Clicked += OnDontLinkButtonClicked;
		player.button.Clicked += OnCurrentPlayerButtonClicked;
		otherPlayer.button.Clicked += OnOtherPlayerButtonClicked;
		confirmLinkAccountButton.Clicked += OnConfirmLinkAccountButtonClicked;
		cancelLinkAccountButton.Clicked += OnCancelLinkAccountButtonClicked;
		confirmSwitchProfileButton.Clicked += OnConfirmSwitchProfileButtonClicked;
		cancelSwitchProfileButton.Clicked += OnCancelSwitchProfileButtonClicked;

		mainTransition.Show();
		mainTransition2.Show();
	}

	/// <summary>
	/// If the screen closes with no choice recorded, the conflict is resolved as Abort, so the next
	/// start of the task unlinks the account instead of waiting.
	/// </summary>
	public override void OnClosing()
	{
		base.OnClosing();

		m_linkAccountTask.Restarted -= OnLinkAccountTaskRestarted;
		m_linkAccountTask.Finished -= OnLinkAccountTaskFinished;
		dontLinkButton.Clicked -= OnDontLinkButtonClicked;
		player.button.Clicked -= OnCurrentPlayerButtonClicked;
		otherPlayer.button.Clicked -= OnOtherPlayerButtonClicked;
		confirmLinkAccountButton.Clicked -= OnConfirmLinkAccountButtonClicked;
		cancelLinkAccountButton.Clicked -= OnCancelLinkAccountButtonClicked;
		confirmSwitchProfileButton.Clicked -= OnConfirmSwitchProfileButtonClicked;
		cancelSwitchProfileButton.Clicked -= OnCancelSwitchProfileButtonClicked;

		if( m_linkAccountTask.CurrentConflictResolution == OnlineTask_LinkAccount.ConflictResolution.None )
		{
			m_linkAccountTask.ResolveConflict( OnlineTask_LinkAccount.ConflictResolution.Abort );
		}
	}

	#endregion


	#region Button events

	/// <summary>
	/// Each handler first checks that its own panel is showing, so clicks on a panel that is hidden
	/// or still hiding are ignored.
	/// </summary>
	void OnDontLinkButtonClicked( GUIButton button )
	{
		if( mainTransition.IsShowing )
		{
			// Abort is recorded before the pop, so OnClosing finds a choice and does not record
			// one again.
			m_linkAccountTask.ResolveConflict( OnlineTask_LinkAccount.ConflictResolution.Abort );
			GUIScreenManager.PopScreen();
		}
	}

	void OnCurrentPlayerButtonClicked( GUIButton button )
	{
		if( mainTransition.IsShowing )
		{
			mainTransition.Hide();
			mainTransition2.Hide();
			confirmLinkAccountTransition.Show();
		}
	}
	
	void OnConfirmLinkAccountButtonClicked( GUIButton button )
	{
		if( confirmLinkAccountTransition.IsShowing )
		{
			// ResolveConflict only records the choice. GetPostData sends it as resolve_use_mine
			// when the task next runs its request.
			m_linkAccountTask.ResolveConflict( OnlineTask_LinkAccount.ConflictResolution.CurrentPlayer );
			confirmLinkAccountTransition.Hide();
			loadingTransition.Show();
		}
	}
	
	void OnCancelLinkAccountButtonClicked( GUIButton button )
	{
		if( confirmLinkAccountTransition.IsShowing )
		{
			confirmLinkAccountTransition.Hide();
			mainTransition.Show();
			mainTransition2.Show();
		}
	}
	
	void OnOtherPlayerButtonClicked( GUIButton button )
	{
		if( mainTransition.IsShowing )
		{
			mainTransition.Hide();
			mainTransition2.Hide();
			confirmSwitchProfileTransition.Show();
		}
	}
	
	void OnConfirmSwitchProfileButtonClicked( GUIButton button )
	{
		if( confirmSwitchProfileTransition.IsShowing )
		{
			// Sent as resolve_use_other on the next request.
			m_linkAccountTask.ResolveConflict( OnlineTask_LinkAccount.ConflictResolution.OtherPlayer );
			confirmSwitchProfileTransition.Hide();
			loadingTransition.Show();
		}
	}

	void OnCancelSwitchProfileButtonClicked( GUIButton button )
	{
		if( confirmSwitchProfileTransition.IsShowing )
		{
			confirmSwitchProfileTransition.Hide();
			mainTransition.Show();
			mainTransition2.Show();
		}
	}

	#endregion


	#region Task events

	/// <summary>
	/// The task restarts, for example, when the server reports a conflict again. Every sub-panel is
	/// hidden so the player chooses anew from the main panels.
	/// </summary>
	void OnLinkAccountTaskRestarted( OnlineTask task )
	{
		confirmLinkAccountTransition.Hide();
		confirmSwitchProfileTransition.Hide();
		loadingTransition.Hide();

		mainTransition.Show();
		mainTransition2.Show();
	}

	/// <summary>
	/// The screen is popped only when no transition is running. If one is, this finish leaves the
	/// screen open.
	/// </summary>
	void OnLinkAccountTaskFinished( OnlineTask task )
	{
		if( !IsTransitioning )
		{
			GUIScreenManager.PopScreen();
		}
	}

	#endregion
}
