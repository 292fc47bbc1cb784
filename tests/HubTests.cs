/*
 * Tests the hub background and title pieces of a Scene built without a server. The background's
 * showing and hiding events are recorded in order, and time is moved forward with the scene's
 * frame methods.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class HubTests : IDisposable
{
	Scene m_scene = new Scene( null, "" );
	GUIPiece_HubScreenBackground m_background;
	List<String> m_events = new List<String>();

	public HubTests()
	{
		m_background = m_scene.background;
		m_background.BackgroundShowing += ( name ) => m_events.Add( "showing " + name );
		m_background.BackgroundHiding += ( name ) => m_events.Add( "hiding " + name );
	}

	public void Dispose()
	{
		m_scene.Unload();
	}

	/// <summary>
	/// Index 0 is the background that "forest" and unknown names select in these tests, and index 1
	/// is "castle".
	/// </summary>
	GUIPiece_HubScreenBackground.Background Background( Int32 index )
	{
		return m_background.backgrounds[index];
	}

	[Fact]
	public void ShowBackgroundFadesInTheBackgroundThenStopsWorldDrawing()
	{
		m_background.ShowBackground( "castle", false );
		// Right after a fade starts, the background already counts as showing and the camera still
		// draws the world; drawing stops only once the fade has finished.
		Assert.True( m_background.IsShowing && m_background.IsTransitioning && m_scene.mainCamera.IsDrawingEnabled );
		Assert.True( Background( 1 ).particles[0].enableEmission );
		m_scene.RunFrames( 10 );
		Assert.True( Background( 1 ).transition.IsShown );
		Assert.False( m_background.IsTransitioning || m_scene.mainCamera.IsDrawingEnabled );
		Assert.Equal( new[] { "showing castle" }, m_events );
	}

	[Fact]
	public void TitleShowsLocalizedTermsAndItsCloseButtonAgainOnceHidden()
	{
		GUIPiece_HubScreenTitle title = m_scene.title;
		title.Show();
		title.SetTitleText( "title_shop" );
		Assert.Equal( "Shop", title.titleLabel.text );
		title.SetTitleText( "title_none" );
		// A key missing from Localization.csv comes back as the key itself.
		Assert.Equal( "title_none", title.titleLabel.text );
		title.SetCloseButtonVisible( false );
		Assert.False( title.closeButtonObject.activeSelf );
		title.Hide();
		Assert.True( title.closeButtonObject.activeSelf );
	}

	[Fact]
	public void SnapWithAnUnknownNameShowsTheFirstBackgroundAndStopsWorldDrawingAtOnce()
	{
		m_background.ShowBackground( "nowhere", true );
		Assert.True( Background( 0 ).transition.IsShown );
		Assert.False( m_scene.mainCamera.IsDrawingEnabled );
	}

	[Fact]
	public void FadingToAnotherBackgroundCrossFadesAndClearsTheOldParticles()
	{
		m_background.ShowBackground( "forest", true );
		m_scene.RunFrames( 2 );
		m_background.ShowBackground( "castle", false );
		Assert.True( m_background.crossFadeBackground.enabled );
		// The old background's emission stops and its particles are cleared at once, before the
		// crossfade ends.
		Assert.False( Background( 0 ).particles[0].enableEmission );
		Assert.Equal( 0, Background( 0 ).particles[1].particleCount );
		// Drawing is turned back on by hand here; the test expects it to stay on during the
		// crossfade and to be switched off when the crossfade ends.
		m_scene.mainCamera.IsDrawingEnabled = true;
		m_scene.RunFrames( 3 );
		Assert.True( m_background.crossFadeBackground.enabled && m_scene.mainCamera.IsDrawingEnabled );
		m_scene.RunFrames( 10 );
		Assert.False( m_background.crossFadeBackground.enabled || m_scene.mainCamera.IsDrawingEnabled );
		Assert.Equal( new[] { "showing forest", "hiding forest", "showing castle" }, m_events );
	}

	[Fact]
	public void EnableWorldRenderingAndHideHidesThreeFramesLaterUnlessShownAgain()
	{
		m_background.ShowBackground( "forest", true );
		m_background.EnableWorldRenderingAndHide();
		// Calling Show straight after the hide request cancels the pending hide.
		m_background.Show();
		m_scene.RunFrames( 5 );
		Assert.True( m_background.IsShowing );

		m_background.EnableWorldRenderingAndHide();
		Assert.True( m_scene.mainCamera.IsDrawingEnabled && m_background.IsTransitioning );
		m_scene.RunFrames( 2 );
		Assert.True( m_background.IsShowing && m_scene.mainCamera.IsDrawingEnabled );
		// The third frame after the hide request is the one that hides the background and stops
		// its emission, while world drawing stays on.
		m_scene.RunFrame();
		Assert.False( m_background.IsShowing || Background( 0 ).particles[0].enableEmission );
		Assert.True( m_scene.mainCamera.IsDrawingEnabled );
		Assert.Equal( "hiding forest", m_events[1] );
	}

	[Fact]
	public void AnOverlayTweenKillsTheRunningOneAndReachesItsEndValue()
	{
		m_background.ShowBackground( "forest", true );
		UIWidget overlay = Background( 0 ).screenOverlay;
		m_background.HideCurrentScreenOverlay( 1.0F );
		m_scene.RunFrames( 3 );
		// The 1-second fade is still partway after three frames when the show below replaces it.
		Assert.InRange( overlay.alpha, 0.01F, 0.99F );
		m_background.ShowCurrentScreenOverlay( 0.2F );
		m_scene.RunFrames( 30 );
		Assert.Equal( 1.0F, overlay.alpha );
		m_background.HideCurrentScreenOverlay( 0.2F );
		m_scene.RunFrames( 6 );
		Assert.Equal( 0.0F, overlay.alpha );
	}
}
