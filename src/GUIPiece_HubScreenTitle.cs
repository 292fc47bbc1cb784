using UnityEngine;
using System;

public class GUIPiece_HubScreenTitle : GUIPiece
{
	public UILabel titleLabel;
	public GameObject closeButtonObject;


	#region Public API

	public void SetTitleText( String term )
	{
		GUIUtils.SetTerm( titleLabel, term );
	}

	public void SetCloseButtonVisible( bool visible )
	{
		closeButtonObject.SetActive( visible );
	}

	#endregion


	#region GUIPiece implementation

	/// <summary>
	/// The close button is reset so that a hidden close button does not carry over to the next
	/// screen.
	/// </summary>
	protected override void OnHidden()
	{
		base.OnHidden();

		// Make sure we always reset to visible after we have been hidden
		closeButtonObject.SetActive( true );
	}
	
	#endregion
}
