using UnityEngine;
using System;

/// <summary>
/// One of the two players offered on the account link conflict screen.
/// </summary>
public class GUILinkConflictPlayer : MonoBehaviour
{
	public GUIButton button;
	public UILabel playerNameLabel;
	public UILabel playerIdLabel;


	public void Setup( OnlinePlayer player, OnlineAccount account )
	{
		playerNameLabel.text = player.Name;
		playerIdLabel.text = player.Id + " (" + account.AccountName + ")";
	}
}
