// Stand-in for GoKit, the tween library: Go.to moves a named float property of its target from
// its current value to the end value over the duration, with the chosen easing, one step a frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum GoEaseType
{
	Linear,
	QuintOut,
}

public class GoTweenConfig
{
	internal String m_propertyName;
	internal Single m_endValue;
	internal GoEaseType m_easeType = GoEaseType.Linear;

	public GoTweenConfig floatProp( String propertyName, Single endValue )
	{
		m_propertyName = propertyName;
		m_endValue = endValue;
		return this;
	}

	public GoTweenConfig setEaseType( GoEaseType easeType )
	{
		m_easeType = easeType;
		return this;
	}
}

public class Go : MonoBehaviour
{
	class Tween
	{
		public object target;
		public PropertyInfo property;
		public Single startValue;
		public Single duration;
		public Single elapsed;
		public GoTweenConfig config;
	}

	static Go s_instance;
	static List<Tween> s_tweens = new List<Tween>();

	/// <summary>
	/// Returns nothing in this stub, while GoKit's Go.to returns the GoTween it creates.
	/// </summary>
	public static void to( object target, Single duration, GoTweenConfig config )
	{
		if( !s_instance ) s_instance = new GameObject( "Go" ).AddComponent<Go>();

		PropertyInfo property = target.GetType().GetProperty( config.m_propertyName );
		s_tweens.Add( new Tween { target = target, property = property, startValue = (Single)property.GetValue( target ), duration = duration, config = config } );
	}

	public static void killAllTweensWithTarget( object target )
	{
		s_tweens.RemoveAll( ( t ) => t.target == target );
	}

	void Update()
	{
		foreach( Tween tween in s_tweens.ToArray() )
		{
			tween.elapsed = Math.Min( tween.duration, tween.elapsed + Time.deltaTime );
			Single t = tween.duration > 0.0F ? tween.elapsed / tween.duration : 1.0F;
			if( tween.config.m_easeType == GoEaseType.QuintOut ) t = 1.0F - (Single)Math.Pow( 1.0F - t, 5 );
			tween.property.SetValue( tween.target, tween.startValue + ( tween.config.m_endValue - tween.startValue ) * t );
			if( tween.elapsed >= tween.duration ) s_tweens.Remove( tween );
		}
	}
}
