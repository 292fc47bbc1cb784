using UnityEngine;
using System;

/// <summary>
/// A screen that GUIScreenManager opens and closes. Its own transition shows it while it is open.
/// </summary>
public class GUIScreen : MonoBehaviour
{
	public GUITransition transition;


	/// <summary>
	/// True while the screen's own open or close is still running.
	/// </summary>
	public Boolean IsTransitioning
	{
		get { return transition.IsTransitioning; }
	}


	public virtual void OnOpening()
	{
		transition.Show();
	}

	public virtual void OnClosing()
	{
		transition.Hide();
	}
}
