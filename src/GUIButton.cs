using UnityEngine;
using System;

public class GUIButton : MonoBehaviour
{
	public Action<GUIButton> Clicked;


	#region NGUI messages

	/// <summary>
	/// NGUI sends this message to the button's object when the player clicks it.
	/// </summary>
	public void OnClick()
	{
		if( Clicked != null ) Clicked( this );
	}

	#endregion
}
