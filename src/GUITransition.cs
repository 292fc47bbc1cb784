using UnityEngine;
using System;

/// <summary>
/// Moves a panel between hidden and shown over its duration. A shown transition makes its object
/// active, and a fully hidden one makes it inactive.
/// </summary>
public class GUITransition : MonoBehaviour
{
	public Single duration = 0.25F;

	/// <summary>
	/// 0 when hidden, 1 when shown.
	/// </summary>
	Single m_progress;
	Boolean m_isShowing;


	#region Public API

	/// <summary>
	/// Shown or on its way there.
	/// </summary>
	public Boolean IsShowing
	{
		get { return m_isShowing; }
	}

	public Boolean IsShown
	{
		get { return m_isShowing && m_progress >= 1.0F; }
	}

	public Boolean IsTransitioning
	{
		get { return m_progress != ( m_isShowing ? 1.0F : 0.0F ); }
	}

	public void Show()
	{
		m_isShowing = true;
		gameObject.SetActive( true );
	}

	public void Hide()
	{
		m_isShowing = false;
	}

	public void SnapShow()
	{
		Show();
		m_progress = 1.0F;
	}

	public void SnapHide()
	{
		Hide();
		m_progress = 0.0F;
		gameObject.SetActive( false );
	}

	#endregion


	#region Unity messages

	protected void Update()
	{
		Single step = duration > 0.0F ? Time.deltaTime / duration : 1.0F;
		m_progress = m_isShowing ? Math.Min( 1.0F, m_progress + step ) : Math.Max( 0.0F, m_progress - step );

		if( !m_isShowing && m_progress == 0.0F )
		{
			gameObject.SetActive( false );
		}
	}

	#endregion
}
