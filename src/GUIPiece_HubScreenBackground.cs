/*
 * Manages a full-screen hub background chosen by name from a configured list. Each entry has its
 * own transition, an optional overlay widget and particle systems. ShowBackground swaps the active
 * entry and fires the hiding and showing events. Once the active transition is fully shown,
 * OnUpdate turns off world camera drawing and the cross-fade renderer. EnableWorldRenderingAndHide
 * turns world drawing back on and hides the piece a few frames later, and showing the piece again
 * cancels that delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIPiece_HubScreenBackground : GUIPiece
{
	[Serializable]
	public class Background
	{
		public string name;
		public GUITransition transition;
		public UIWidget screenOverlay;
		public ParticleSystem[] particles;
	}

	public Renderer crossFadeBackground;
	public List<Background> backgrounds = new List<Background>();


	public Action<String> BackgroundShowing;
	public Action<String> BackgroundHiding;

	private Background m_currentBackground;
	/// <summary>
	/// Frames to wait between re-enabling world drawing and hiding. Example: with 3, OnUpdate
	/// counts 2, 1, 0 and calls Hide on the third update.
	/// </summary>
	private int HideWaitFrameCount = 3;
	private int m_hideDelayFrameCount;


	/// <summary>
	/// True while a delayed hide is pending or the current background's transition is still
	/// animating.
	/// </summary>
	public bool IsTransitioning
	{
		get
		{
			if( m_hideDelayFrameCount > 0 )
			{
				return true;
			}

			if( m_currentBackground != null )
			{
				return m_currentBackground.transition.IsTransitioning;
			}

			return false;
		}
	}


	#region Public methods

	public void EnableWorldRenderingAndHide()
	{
		MainCamera.Instance.IsDrawingEnabled = true;
		m_hideDelayFrameCount = HideWaitFrameCount;
	}

	void EnableParticles( ParticleSystem particles )
	{
		particles.enableEmission = true;
	}
	
	void ClearParticles( ParticleSystem particles )
	{
		particles.enableEmission = false;
		particles.Clear();
	}

	/// <summary>
	/// Unknown names fall back to the first entry, so the list needs at least one background.
	/// Asking for the background already showing does nothing, even with snap.
	/// </summary>
	public void ShowBackground( String backgroundName, Boolean snap )
	{
		Background background = backgrounds.Find( ( b ) => b.name == backgroundName );
		if( background == null )
		{
			background = backgrounds[0];
		}

		if( background != m_currentBackground )
		{
			if( !IsShowing )
			{
				// It seems we are not shown so show it
				Show();
			}

			if( m_currentBackground != null )
			{
				if( BackgroundHiding != null ) BackgroundHiding( m_currentBackground.name );
				if( snap )
				{
					m_currentBackground.transition.SnapHide();
				}
				else
				{
					m_currentBackground.transition.Hide();
					// A gradual hide enables the cross-fade renderer behind the outgoing
					// background. OnUpdate disables it again once the new background is fully
					// shown.
					crossFadeBackground.enabled = true;
				}
				m_currentBackground.particles.ForEach( ClearParticles );
			}

			m_currentBackground = background;

			if( snap )
			{
				m_currentBackground.transition.SnapShow();
				// With snap, the new background covers the screen at once, so world drawing stops
				// now instead of waiting for OnUpdate.
				MainCamera.Instance.IsDrawingEnabled = false;
			}
			else
			{
				m_currentBackground.transition.Show();
			}

			if( m_currentBackground.screenOverlay )
			{
				// If the screen previously lost its screen to another screen, its current
				// paused tween will make it hide after returning, after having had time to
				// show. To fix this, we simply kill any running tweens for its screen
				// overlay, and make sure to set it as visible, per expected behavior.
				Go.killAllTweensWithTarget( m_currentBackground.screenOverlay );
				m_currentBackground.screenOverlay.alpha = 1.0F;
			}

			// Particles of the outgoing background were cleared above, so only the new background
			// emits.
			m_currentBackground.particles.ForEach( EnableParticles );

			if( BackgroundShowing != null ) BackgroundShowing( m_currentBackground.name );
		}
	}

	/// <summary>
	/// Existing tweens on the overlay are killed first, so the new fade does not compete with one
	/// still running. ShowCurrentScreenOverlay does the same toward full alpha.
	/// </summary>
	public void HideCurrentScreenOverlay( float duration )
	{
		if( m_currentBackground != null )
		{
			if ( m_currentBackground.screenOverlay )
			{
				Go.killAllTweensWithTarget( m_currentBackground.screenOverlay );

				Go.to( m_currentBackground.screenOverlay, duration, new GoTweenConfig()
					.floatProp( "alpha", 0.0F )
					.setEaseType( GoEaseType.QuintOut ) );
			}
		}
	}

	public void ShowCurrentScreenOverlay( float duration )
	{
		if( m_currentBackground != null )
		{
			if ( m_currentBackground.screenOverlay )
			{
				Go.killAllTweensWithTarget( m_currentBackground.screenOverlay );

				Go.to( m_currentBackground.screenOverlay, duration, new GoTweenConfig()
				   .floatProp( "alpha", 1.0F )
				   .setEaseType( GoEaseType.QuintOut ) );
			}
		}
	}

	#endregion


	#region GUIPiece implementation

	protected override void OnShowing()
	{
		base.OnShowing();
		m_hideDelayFrameCount = 0; // cancel pending Hide
	}

	/// <summary>
	/// Clears particles, fires the hiding event and drops the current background. It then restores
	/// world drawing, since nothing covers the world any more.
	/// </summary>
	protected override void OnHiding()
	{
		base.OnHiding();

		if( m_currentBackground != null )
		{
			m_currentBackground.particles.ForEach( ClearParticles );
			if( BackgroundHiding != null ) BackgroundHiding( m_currentBackground.name );
			m_currentBackground = null;
		}

		MainCamera.Instance.IsDrawingEnabled = true;
	}

	protected override void OnHidden()
	{
		base.OnHidden();
		m_currentBackground = null;
	}
	
	protected override void OnUpdate()
	{
		base.OnUpdate();

		if( m_hideDelayFrameCount > 0 )
		{
			if( ( m_hideDelayFrameCount -= 1 ) == 0 )
			{
				Hide();
			}
		}
		else
		{
			// Runs only when no delayed hide is counting down, so it cannot switch drawing off
			// again during the countdown.
			if( m_currentBackground != null && m_currentBackground.transition.IsShown )
			{
				// Force drawing off
				MainCamera.Instance.IsDrawingEnabled = false;
				crossFadeBackground.enabled = false;
			}
		}
	}

	#endregion
}
