/*
 * On-screen SmartFox connection test. A button connects, and the chain connect, login, join lobby,
 * then ten self-echoed public messages measures round-trip times and prints them. Status text
 * builds up in _connectionStatus, which OnGUI draws. Failures or the final average set _retry,
 * which shows a restart button that rebuilds the client and reconnects. FixedUpdate pumps the
 * client's event queue, so the listeners are invoked from there.
 */
using UnityEngine;

public class NetworkConnectionTest : MonoBehaviour {


	public int HostIndex = 1;

	private string _userName = string.Empty;
	private string _ipAddress = string.Empty;
	private int _port = 9933;

	private string _currMessage = string.Empty;

	private string _connectionStatus = string.Empty;

	Sfs2X.SmartFox _server;
	private bool _tryingConnection = false;
	/// <summary>
	/// Time.time at the last ping sent; each echo is measured against it.
	/// </summary>
	private float _timeStamp	= 0;
	private int _pingAmount = 0;
	/// <summary>
	/// Sum of all echo times, divided by 10 only when printed.
	/// </summary>
	private float _averagePingTime = 0;

	private bool _retry = false;

	public bool client;
	public bool host;

	private void Start()
	{
		// The client and its listeners are set up here, but nothing connects until the button is
		// pressed.
		SetUpServer();
		_ipAddress = "leaderboard.example";
	}

	private void OnGUI()
	{
		// Scales the GUI so a 1024-wide layout fits the screen width. Example: 2048 px gives scale
		// 2, so the 200-px button draws at 400.
		float scale = Screen.width / 1024.0f;
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, scale));


		// The start button only shows before the first attempt; after that the status text takes
		// its place.
		if(!_tryingConnection)
		{
			if(GUI.Button (new Rect(412, 284, 200, 200), "Start connection test"))
			{
				_server.Connect(_ipAddress, _port);
				_tryingConnection = true;

			}
		}else{
			GUI.Label (new Rect(212, 10, 600, 768), _connectionStatus);
		}

		if(_retry)
		{
			if(GUI.Button (new Rect(924, 0, 100, 100), "Restart test"))
			{
				// Restart removes the listeners and the old client, builds a new one, and resets
				// counters before connecting.
				DestroyServer ();
				SetUpServer();
				_connectionStatus = string.Empty;
				_server.Connect(_ipAddress, _port);
				_tryingConnection = true;
				_pingAmount = 0;
				_averagePingTime = 0;
				_retry = false;
			}
		}
	}

	private void SetUpServer()
	{
		_server = new Sfs2X.SmartFox();

		// Register callback delegate for completion of connection attempt
		_server.AddEventListener( Sfs2X.Core.SFSEvent.CONNECTION, OnConnection );
		
		// Register callback delegate for Connection Lost API Event
		_server.AddEventListener( Sfs2X.Core.SFSEvent.CONNECTION_LOST, OnConnectionLost );

		// Register callback delegate for Login Success API event
		_server.AddEventListener( Sfs2X.Core.SFSEvent.LOGIN,OnLogin );
		
		// Register callback delegate for Login Error API event
		_server.AddEventListener( Sfs2X.Core.SFSEvent.LOGIN_ERROR, OnLoginError );

		// Register callback delegate for public message event
		_server.AddEventListener( Sfs2X.Core.SFSEvent.PUBLIC_MESSAGE, OnPublicMessage );

		_server.AddEventListener( Sfs2X.Core.SFSEvent.ROOM_JOIN, OnRoomJoined );
	}

	private void DestroyServer()
	{
		if(_server != null)
		{
			// Listeners are removed first so events from the discarded client no longer reach this
			// component.
			_server.RemoveEventListener( Sfs2X.Core.SFSEvent.CONNECTION, OnConnection );
			_server.RemoveEventListener( Sfs2X.Core.SFSEvent.CONNECTION_LOST, OnConnectionLost );
			_server.RemoveEventListener( Sfs2X.Core.SFSEvent.LOGIN,OnLogin );
			_server.RemoveEventListener( Sfs2X.Core.SFSEvent.LOGIN_ERROR, OnLoginError );
			_server.RemoveEventListener( Sfs2X.Core.SFSEvent.PUBLIC_MESSAGE, OnPublicMessage );
			_server.RemoveEventListener( Sfs2X.Core.SFSEvent.ROOM_JOIN, OnRoomJoined );
			_server.Disconnect();
			_server = null;
		}
	}

	public void OnConnection(Sfs2X.Core.BaseEvent evt)
	{
		if ((bool)evt.Params["success"])
		{
			// Login uses the stored user name, an empty password and the zone string shown.
			_connectionStatus += ("Connected! \n");
			// Login
			_server.Send( new Sfs2X.Requests.LoginRequest(_userName, "", "BasicExamples") );
		}
		else
		{
			_connectionStatus = ("Connection failed, is there any internet connection?");
			_retry = true;
		}
	}
	
	public void OnConnectionLost(Sfs2X.Core.BaseEvent evt)
	{
		GUI.color = Color.red;
		_connectionStatus += ( "Connection lost \n" );
		_retry = true;
		GUI.color = Color.white;
	}

	public void OnLogin(Sfs2X.Core.BaseEvent evt)
	{
		_connectionStatus += ("Logged into server successfully \n");

		// A successful join leads to OnRoomJoined, which sends the first ping.
		_server.Send(new Sfs2X.Requests.JoinRoomRequest("The Lobby" ));
	}
	
	public void OnLoginError(Sfs2X.Core.BaseEvent evt)
	{
		Debug.Log("Login error: " + (string)evt.Params["errorMessage"]);
		GUI.color = Color.red;
		_connectionStatus += ( "Login failed \n");
		GUI.color = Color.white;
		_retry = true;
	}

	public void OnRoomJoined(Sfs2X.Core.BaseEvent evt)
	{
		GUI.color = Color.green;
		_connectionStatus += ( "Joined the correct room on the server \n");
		GUI.color = Color.white;

		KeepConnectionAlive();
	}

	private void FixedUpdate()
	{
		_server.ProcessEvents();
	}

	private void OnApplicationQuit()
	{
		_server.Disconnect();
	}
	
	private void OnApplicationPause( bool paused )
	{
		if(paused)
		{
			_server.Disconnect();
		}
	}

	private void KeepConnectionAlive()
	{
		// Sends up to ten pings, each after the previous echo; the eleventh call prints the
		// average. Example: ten echoes totalling 1.5 s print 0.15.
		if(_pingAmount < 10)
		{
			_timeStamp = Time.time;
			_connectionStatus += (" Sending ping \n");
			_server.Send(new Sfs2X.Requests.PublicMessageRequest("MessageConnectionAlive"));
			_pingAmount ++;
		}else{
			_connectionStatus += "\n\n\nAverage ping time ---- " + _averagePingTime / 10;
			_retry = true;
		}
	}
	
	/// <summary>
	/// Receive the echoed ping message sent by this client
	/// </summary>
	public void OnPublicMessage(Sfs2X.Core.BaseEvent evt)
	{
		Sfs2X.Entities.User sender 	= evt.Params["sender"] as Sfs2X.Entities.User;
		
		// Only this client's own messages count; messages from other users in the room are
		// ignored.
		if(sender == _server.MySelf)
		{
			_currMessage = evt.Params["message"].ToString();

			// Round-trip time since the matching send.
			float pingTime = Time.time - _timeStamp;
			_averagePingTime += pingTime;
			_connectionStatus += _currMessage + " Ping ---- " + pingTime + "\n"; 
			KeepConnectionAlive();
		}
	}
}
