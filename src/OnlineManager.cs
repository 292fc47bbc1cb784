using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Lower values run first.
/// </summary>
public enum OnlineTaskPriority
{
	LinkAccount,
}

/// <summary>
/// Runs the queued online tasks one at a time. A task that is waiting is started again each frame,
/// which is how a task sends its request again once it can.
/// </summary>
public class OnlineManager : MonoBehaviour
{
	public static OnlineManager Instance { get; private set; }

	List<OnlineTask> m_tasks = new List<OnlineTask>();
	OnlineTask m_currentTask;


	#region Public API

	public OnlineTask CurrentTask
	{
		get { return m_currentTask; }
	}

	/// <summary>
	/// Queues the task behind the ones of the same or a more urgent priority.
	/// </summary>
	public void AddTask( OnlineTask task )
	{
		Int32 index = m_tasks.FindIndex( ( t ) => t.Priority > task.Priority );
		m_tasks.Insert( index < 0 ? m_tasks.Count : index, task );
	}

	public void HandleRequestError( OnlineTask task )
	{
		Debug.Log( "Online request failed: " + task );
	}

	#endregion


	#region Unity messages

	protected void Awake()
	{
		Instance = this;
	}

	protected void Update()
	{
		if( m_currentTask == null && m_tasks.Count > 0 )
		{
			m_currentTask = m_tasks[0];
			m_tasks.RemoveAt( 0 );
		}

		if( m_currentTask == null ) return;

		if( m_currentTask.Status == OnlineTaskStatus.Finished )
		{
			m_currentTask = null;
		}
		else if( m_currentTask.Status != OnlineTaskStatus.Processing )
		{
			m_currentTask.Start();
		}
	}

	#endregion
}
