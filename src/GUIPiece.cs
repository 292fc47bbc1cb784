using UnityEngine;
using System;

/// <summary>
/// A part of a screen that is shown and hidden as a whole. It is showing while its object is active.
/// </summary>
public class GUIPiece : MonoBehaviour
{
	public Boolean IsShowing
	{
		get { return gameObject.activeSelf; }
	}


	#region Public API

	/// <summary>
	/// Showing a piece that is already showing runs OnShowing again.
	/// </summary>
	public void Show()
	{
		gameObject.SetActive( true );
		OnShowing();
	}

	public void Hide()
	{
		OnHiding();
		gameObject.SetActive( false );
		OnHidden();
	}

	#endregion


	#region Virtual

	protected virtual void OnShowing()
	{
	}

	protected virtual void OnHiding()
	{
	}

	protected virtual void OnHidden()
	{
	}

	protected virtual void OnUpdate()
	{
	}

	#endregion


	#region Unity messages

	protected void Update()
	{
		OnUpdate();
	}

	#endregion
}
