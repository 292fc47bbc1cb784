// Stand-in for the game server, which is not rebuilt here: an HTTP server on loopback that answers
// POST /linkaccount for one device from the accounts and players that it holds.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;

public class GameServer
{
	HttpListener m_listener = new HttpListener();
	Dictionary<String, String> m_playerNames = new Dictionary<String, String>();
	/// <summary>
	/// Account type and id to the id of the player that the account is linked to.
	/// </summary>
	Dictionary<String, String> m_accounts = new Dictionary<String, String>();
	String m_devicePlayerId;

	/// <summary>
	/// Every request body received, in order.
	/// </summary>
	public List<Dictionary<String, JsonElement>> Requests = new List<Dictionary<String, JsonElement>>();

	public String Url { get; private set; }


	public GameServer( Int32 port, String devicePlayerId, String devicePlayerName )
	{
		m_devicePlayerId = devicePlayerId;
		m_playerNames[devicePlayerId] = devicePlayerName;
		Url = "http://127.0.0.1:" + port;
		m_listener.Prefixes.Add( Url + "/" );
		m_listener.Start();
		Serve();
	}

	public void LinkAccount( String accountType, String accountId, String playerId, String playerName )
	{
		m_playerNames[playerId] = playerName;
		m_accounts[accountType + ":" + accountId] = playerId;
	}

	public void Stop()
	{
		m_listener.Close();
	}

	async void Serve()
	{
		try
		{
			while( true )
			{
				HttpListenerContext context = await m_listener.GetContextAsync();
				if( context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/linkaccount" )
				{
					Byte[] body = JsonSerializer.SerializeToUtf8Bytes( LinkAccount( JsonSerializer.Deserialize<Dictionary<String, JsonElement>>( context.Request.InputStream ) ) );
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write( body, 0, body.Length );
				}
				else
				{
					context.Response.StatusCode = 404;
				}
				context.Response.Close();
			}
		}
		catch( Exception )
		{
			// The listener was closed.
		}
	}

	Dictionary<String, Object> LinkAccount( Dictionary<String, JsonElement> request )
	{
		Requests.Add( request );
		String account = request["acc_type"].GetString() + ":" + request["acc_id"].GetString();
		String linkedPlayerId;

		if( !m_accounts.TryGetValue( account, out linkedPlayerId ) || linkedPlayerId == m_devicePlayerId || request.ContainsKey( "resolve_use_mine" ) )
		{
			m_accounts[account] = m_devicePlayerId;
			return new Dictionary<String, Object> { { "player", Player( m_devicePlayerId ) } };
		}

		if( request.ContainsKey( "resolve_use_other" ) )
		{
			m_devicePlayerId = linkedPlayerId;
			return new Dictionary<String, Object> { { "player", Player( linkedPlayerId ) } };
		}

		return new Dictionary<String, Object> { { "error", "account_linked_to_other_player" }, { "player", Player( m_devicePlayerId ) }, { "other_player", Player( linkedPlayerId ) } };
	}

	Dictionary<String, String> Player( String playerId )
	{
		return new Dictionary<String, String> { { "id", playerId }, { "name", m_playerNames[playerId] } };
	}
}
