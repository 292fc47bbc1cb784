/*
 * Links an external account to the player through the /linkaccount endpoint and handles a
 * server-reported conflict. A conflict response records both players and restarts the task to
 * Waiting. Each later start then waits until a resolution is recorded. After that, the task either
 * unlinks and finishes without a request, or posts again with the chosen side flagged.
 */
using System;
using System.Collections;

public class OnlineTask_LinkAccount : OnlineTask
{
	public enum ConflictResolution
	{
		None,
		Abort,
		CurrentPlayer,
		OtherPlayer,
	}

	private OnlineAccount m_account;
	private OnlinePlayer m_resultPlayer;


	public OnlineTask_LinkAccount( OnlineAccount account )
	{
		m_account = account;
	}


	#region Public API

	public override OnlineTaskPriority Priority
	{
		get { return OnlineTaskPriority.LinkAccount; }
	}
	
	public override string Url
	{
		get { return "/linkaccount"; }
	}

	public OnlineAccount Account
	{
		get { return m_account; }
	}

	public OnlinePlayer ResultPlayer
	{
		get { return m_resultPlayer; }
	}
	
	public Boolean HasConflict { get; private set; }

	public OnlinePlayer CurrentConflictPlayer { get; private set; }

	public OnlinePlayer OtherConflictPlayer { get; private set; }

	public ConflictResolution CurrentConflictResolution { get; private set; }

	public void ResolveConflict( ConflictResolution conflictResolution )
	{
		CurrentConflictResolution = conflictResolution;
	}

	#endregion


	#region OnlineTask implementation

	protected override Hashtable GetPostData()
	{
		Hashtable postData = new Hashtable();
		postData["acc_type"] = m_account.accountType;
		postData["acc_id"] = m_account.AccountId;
		postData["acc_name"] = m_account.AccountName;
		postData["extradata"] = m_account.ExtraUserData;

		// Example: after the user picks CurrentPlayer, the post gains resolve_use_mine = true.
		// With None or Abort, neither flag is sent.
		if( CurrentConflictResolution == ConflictResolution.CurrentPlayer )
		{
			postData["resolve_use_mine"] = true;
		}
		else if( CurrentConflictResolution == ConflictResolution.OtherPlayer )
		{
			postData["resolve_use_other"] = true;
		}

		// acc_verify is included only when a token exists, while the other verification fields are
		// always sent.
		String accVerify = m_account.VerifyIdentityToken;
		if( !String.IsNullOrEmpty( accVerify ) )
		{
			postData["acc_verify"] = accVerify;
		}

		postData["acc_public_key_url"] = m_account.VerifyPublicKeyURL;
		postData["acc_timestamp"] = m_account.VerifyTimestamp;
		postData["acc_salt"] = m_account.VerifySalt;

		return postData;
	}

	/// <summary>
	/// Start has already set Waiting, so returning here leaves the task waiting without sending a
	/// request.
	/// </summary>
	protected override void DoStart()
	{
		// If we haven't received a response from the user for how to handle the conflict, stay idle
		if( HasConflict && CurrentConflictResolution == ConflictResolution.None ) return;

		// Abort never reaches the server: the account is unlinked locally and the task finishes.
		if( HasConflict && CurrentConflictResolution == ConflictResolution.Abort )
		{
			m_account.Unlink();
			Finish();
		}
		else
		{
			Process();
		}
	}

	protected override void DoHandleRequestSuccess()
	{
		try
		{
			Hashtable resultObj = (Hashtable)ResultObj;

			// Any non-empty error field is treated as a conflict, whatever its text.
			String error = HashtableUtils.GetString( resultObj, "error", String.Empty );

			if( !String.IsNullOrEmpty( error ) )
			{
				// We reached a conflict where the user is required to select which account to continue using going forward
				HasConflict = true;
				CurrentConflictPlayer = new OnlinePlayer( HashtableUtils.GetHashtable( resultObj, "player" ) );
				OtherConflictPlayer = new OnlinePlayer( HashtableUtils.GetHashtable( resultObj, "other_player" ) );
				// Resetting the choice makes the next start wait for the user again, even if an
				// earlier conflict was already resolved.
				CurrentConflictResolution = ConflictResolution.None;
				Restart();
			}
			else
			{
				// The conflict has been resolved, and we are now linked
				Hashtable playerTable = HashtableUtils.GetHashtable( resultObj, "player" );
				m_resultPlayer = new OnlinePlayer( playerTable );
				Finish();
			}
		}
		catch( Exception )
		{
			// Any exception here, such as a body that is not a Hashtable, ends the task with
			// UnexpectedResponse instead of reaching the base handler's catch.
			Abort( OnlineClient.Result.UnexpectedResponse );
		}
	}

	public override string ToString()
	{
		return base.ToString() + " - " + m_account.accountType;
	}
	
	#endregion
}
