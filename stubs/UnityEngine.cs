// Stand-in for the Unity engine, which is not rebuilt here: only the members that the game's
// scripts use, and Engine.RunFrame, which does the host's part of running one frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public String name { get; set; }

		/// <summary>
		/// Only a null reference gives false here, while in Unity a destroyed object also compares
		/// as false.
		/// </summary>
		public static implicit operator Boolean( Object obj )
		{
			return !ReferenceEquals( obj, null );
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
	}

	public class Behaviour : Component
	{
		public Boolean enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class ScriptableObject : Object
	{
	}

	public class GameObject : Object
	{
		public GameObject( String name )
		{
			this.name = name;
		}

		public Boolean activeSelf { get; private set; } = true;

		public void SetActive( Boolean value )
		{
			activeSelf = value;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.name = name;
			component.gameObject = this;
			if( component is Behaviour ) Engine.s_behaviours.Add( component as Behaviour );
			// Only Awake is sent here; Unity also calls OnEnable, and Start before the first
			// Update.
			Engine.SendMessage( component, "Awake" );
			return component;
		}
	}

	public class Renderer : Component
	{
		public Boolean enabled { get; set; } = true;
	}

	public class Camera : Behaviour
	{
	}

	public class ParticleSystem : Behaviour
	{
		public Boolean enableEmission { get; set; }

		public Int32 particleCount { get; private set; }

		public void Clear()
		{
			particleCount = 0;
		}

		void Update()
		{
			// Each frame with emission on adds exactly one particle, unlike Unity, where the count
			// follows emission rate and lifetimes.
			if( enableEmission ) particleCount++;
		}
	}

	[AttributeUsage( AttributeTargets.Field )]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute( String header )
		{
		}
	}

	public static class Time
	{
		public static Single deltaTime { get; internal set; }
	}

	public static class Debug
	{
		public static void Log( System.Object message )
		{
			Console.WriteLine( message );
		}
	}

	/// <summary>
	/// The host's loop: a frame runs Update on every enabled behaviour of an active object.
	/// </summary>
	public static class Engine
	{
		internal static List<Behaviour> s_behaviours = new List<Behaviour>();

		public static void RunFrame( Single deltaTime )
		{
			Time.deltaTime = deltaTime;
			foreach( Behaviour behaviour in s_behaviours.ToArray() )
			{
				if( behaviour.enabled && behaviour.gameObject.activeSelf ) SendMessage( behaviour, "Update" );
			}
		}

		internal static void SendMessage( Component component, String message )
		{
			MethodInfo method = component.GetType().GetMethod( message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null );
			if( method != null ) method.Invoke( component, BindingFlags.DoNotWrapExceptions, null, null, null );
		}
	}
}
