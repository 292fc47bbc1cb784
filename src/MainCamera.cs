using UnityEngine;
using System;

/// <summary>
/// The camera that draws the world behind the GUI.
/// </summary>
public class MainCamera : MonoBehaviour
{
	public static MainCamera Instance { get; private set; }

	public Camera worldCamera;


	public Boolean IsDrawingEnabled
	{
		get { return worldCamera.enabled; }
		set { worldCamera.enabled = value; }
	}


	#region Unity messages

	protected void Awake()
	{
		Instance = this;
	}

	#endregion
}
