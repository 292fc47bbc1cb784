/*
 * Post and Get both go through Send. Send builds the request on serverUrl plus the given path and
 * awaits the answer. It turns a successful JSON body into Hashtables, ArrayLists, strings, doubles
 * and bools, then queues the callback with its result. Update empties that queue each frame, so
 * m_finishedRequests is the only state shared between the awaiting code and the main loop.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Object = System.Object;

/// <summary>
/// Sends requests to the game server as JSON and reads its JSON answers. Callbacks arrive on the
/// main thread, in the next frame after the answer.
/// </summary>
public class OnlineClient : MonoBehaviour
{
	public enum Result
	{
		Unknown,
		Success,
		Aborted,
		UnexpectedResponse,
		RequestFailed,
	}

	public delegate void RequestFinishedDelegate( Result result, Object obj, Dictionary<String, String> responseHeaders );

	public static OnlineClient Instance { get; private set; }

	static HttpClient s_httpClient = new HttpClient();

	/// <summary>
	/// The game server's address, a setting of the scene.
	/// </summary>
	public String serverUrl;

	/// <summary>
	/// Filled after awaits that may resume on another thread and emptied by Update, hence a
	/// concurrent queue.
	/// </summary>
	ConcurrentQueue<Action> m_finishedRequests = new ConcurrentQueue<Action>();


	#region Public API

	public void Post( String url, Hashtable postData, RequestFinishedDelegate callback )
	{
		Send( HttpMethod.Post, url, postData, callback );
	}

	public void Get( String url, RequestFinishedDelegate callback )
	{
		Send( HttpMethod.Get, url, null, callback );
	}

	#endregion


	#region Local methods

	async void Send( HttpMethod method, String url, Hashtable postData, RequestFinishedDelegate callback )
	{
		// A non-success status, such as the 404 for an unknown path, leaves RequestFailed with a
		// null obj, though the headers are still filled.
		Result result = Result.RequestFailed;
		Object obj = null;
		Dictionary<String, String> headers = new Dictionary<String, String>();

		try
		{
			HttpRequestMessage request = new HttpRequestMessage( method, serverUrl + url );
			if( postData != null )
			{
				request.Content = new StringContent( JsonSerializer.Serialize( postData ), Encoding.UTF8, "application/json" );
			}

			using( HttpResponseMessage response = await s_httpClient.SendAsync( request ) )
			{
				foreach( KeyValuePair<String, IEnumerable<String>> header in response.Headers )
				{
					// Content headers such as Content-Type are kept on the content, not in this
					// collection.
					headers[header.Key] = String.Join( ",", header.Value );
				}

				if( response.IsSuccessStatusCode )
				{
					obj = FromJson( JsonDocument.Parse( await response.Content.ReadAsStringAsync() ).RootElement );
					result = Result.Success;
				}
			}
		}
		catch( JsonException )
		{
			result = Result.UnexpectedResponse;
		}
		catch( Exception )
		{
			// No answer: the result stays RequestFailed.
		}

		// Every call ends here, on success or failure, so each request gets exactly one callback.
		m_finishedRequests.Enqueue( () => callback( result, obj, headers ) );
	}

	/// <summary>
	/// JSON objects become Hashtables and arrays ArrayLists.
	/// </summary>
	static Object FromJson( JsonElement element )
	{
		switch( element.ValueKind )
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach( JsonProperty property in element.EnumerateObject() )
				{
					table[property.Name] = FromJson( property.Value );
				}
				return table;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach( JsonElement item in element.EnumerateArray() )
				{
					list.Add( FromJson( item ) );
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				// Every number becomes a Double, so callers convert integers themselves.
				return element.GetDouble();
			case JsonValueKind.True:
			case JsonValueKind.False:
				return element.GetBoolean();
			default:
				// JSON null gives null, which HashtableUtils.GetString turns into its default.
				return null;
		}
	}

	#endregion


	#region Unity messages

	protected void Awake()
	{
		Instance = this;
	}

	protected void Update()
	{
		Action callback;
		while( m_finishedRequests.TryDequeue( out callback ) )
		{
			callback();
		}
	}

	#endregion
}
