/*
 * Base for server requests run as tasks that move from Idle through Waiting and Processing to
 * Finished. Start sets Waiting and calls DoStart, which by default goes straight to Process.
 * DoProcess posts when GetPostData returns a table and otherwise issues a GET, and
 * OnRequestFinished stores the result and calls the success or error hook. Subclasses override
 * these hooks, and listeners follow the task through the Restarted and Finished actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public enum OnlineTaskStatus
{
	Idle,
	Waiting,
	Processing,
	Finished,
}

public abstract class OnlineTask
{
	private OnlineTaskStatus m_status = OnlineTaskStatus.Idle;
	private OnlineClient.Result m_lastResult = OnlineClient.Result.Unknown;

	private Object m_resultObj;
	private Dictionary<String, String> m_responseHeaders;
	
	public Action<OnlineTask> Restarted;
	public Action<OnlineTask> Finished;


	#region Public API

	public abstract OnlineTaskPriority Priority { get; }
	public abstract string Url { get; }

	public OnlineTaskStatus Status
	{
		get { return m_status; }
	}

	public OnlineClient.Result LastResult
	{
		get { return m_lastResult; }
	}

	public Object ResultObj
	{
		get { return m_resultObj; }
	}

	public Dictionary<String, String> ResponseHeaders
	{
		get { return m_responseHeaders; }
	}

	public void Start()
	{
		m_status = OnlineTaskStatus.Waiting;

		DoStart();
	}

	/// <summary>
	/// Does nothing on a finished task. Otherwise it records the given result and finishes, which
	/// fires Finished.
	/// </summary>
	public void Abort( OnlineClient.Result result = OnlineClient.Result.Aborted )
	{
		if( m_status != OnlineTaskStatus.Finished )
		{
			m_lastResult = result;
			Finish();
		}
	}

	/// <summary>
	/// Returns a started or finished task to Waiting and notifies listeners. An Idle task is left
	/// alone, and nothing here reissues the request.
	/// </summary>
	public void Restart()
	{
		if( m_status != OnlineTaskStatus.Idle )
		{
			m_status = OnlineTaskStatus.Waiting;

			if( Restarted != null ) Restarted( this );
		}
	}

	#endregion


	#region Virtual

	protected virtual Hashtable GetPostData() { return null; }

	#endregion

	
	#region Local methods

	protected void Process()
	{
		m_status = OnlineTaskStatus.Processing;

		DoProcess();
	}

	/// <summary>
	/// Finished fires only on the change into Finished, so repeated calls are ignored until a
	/// Restart moves the status away.
	/// </summary>
	protected void Finish()
	{
		if( m_status != OnlineTaskStatus.Finished )
		{
			m_status = OnlineTaskStatus.Finished;

			if( Finished != null ) Finished( this );
		}
	}

	#endregion


	#region Virtual

	protected virtual void DoStart()
	{
		Process();
	}

	protected virtual void DoProcess()
	{
		Hashtable postData = GetPostData();
		if( postData != null )
		{
			OnlineClient.Instance.Post( Url, postData, OnRequestFinished );
		}
		else
		{
			OnlineClient.Instance.Get( Url, OnRequestFinished );
		}
	}

	protected virtual void DoHandleRequestSuccess()
	{
		Finish();
	}

	protected virtual void DoHandleRequestError()
	{
		OnlineManager.Instance.HandleRequestError( this );
		Finish();
	}

	#endregion


	#region OnlineClient events

	/// <summary>
	/// Result, body and headers are stored before the hooks run, so the hooks can read them through
	/// the public properties. An exception thrown by either hook finishes the task with the result
	/// as received.
	/// </summary>
	protected void OnRequestFinished( OnlineClient.Result result, Object obj, Dictionary<String, String> responseHeaders )
	{
		m_lastResult = result;
		m_resultObj = obj;
		m_responseHeaders = responseHeaders;

		try
		{
			if( m_lastResult == OnlineClient.Result.Success )
			{
				DoHandleRequestSuccess();
			}
			else
			{
				DoHandleRequestError();
			}
		}
		catch( InvalidCastException )
		{
			Finish();
		}
		catch( Exception )
		{
			Finish();
		}
	}

	#endregion


	public override string ToString()
	{
		return GetType().Name + ", " + m_status.ToString() + ", " + m_lastResult.ToString();
	}
}
