/*
 * Manages the SmartFoxServer client connection for the museum modes. Start calls Setup, which
 * builds the SmartFox object, registers handlers and connects; success leads to login, joining the
 * lobby room and a repeating keep-alive. SFS events reach the handlers only when FixedUpdate calls
 * ProcessEvents. A 3-second FailedConnection Invoke acts as a connect timeout that OnConnection
 * cancels; failures lead to RestartConnection or a delayed retry. Private messages are raised as
 * C# events and buffered in a list that callers read and clear, and the projector marks itself
 * host so other clients can address it through a cached host user ID.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Requests;
using Sfs2X.Util;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Scaffolding;

public class SmartFoxConnection : MonoBehaviour
{
	public delegate void ConnectionEvent();
	public delegate void ConnectionMessageEvent (string msg, int ID);
	public delegate void ConnectionMessageParamsEvent (string msg, int ID, string data);
	public delegate void PlayerDisconnectEvent (string playerID);

	/// <summary>
	/// User variable names: HOST_NAME marks the host with the string "true", and PLAYER_ID holds a
	/// registered player's ID, which FixedUpdate reads.
	/// </summary>
	private const string HOST_NAME = "Host";
	private const string PLAYER_ID = "PlayerID";
	public bool client, host, connected;

	private string _userName = string.Empty;
   	private string _ipAddress = string.Empty;
    private int _port = 9933;
	private SmartFox _server;
	private string _currMessage = string.Empty;
	private ViewManager _viewManager;
	/// <summary>
	/// Counts FailedConnection calls in tablet and projector modes; nothing here resets it, so once
	/// it reaches 4 each later failure waits 5 seconds before Connect instead of restarting at
	/// once.
	/// </summary>
	private int _connectionAttempts;
	private bool _previouslyConnected;
	private List<string> _previouslyRegisteredSurfacePlayers;
	/// <summary>
	/// Cached user ID of the host, or -1 when none is known; GetHostID checks it against the first
	/// room's user list before reuse.
	/// </summary>
	public int HostIndex = -1;
	public string _internalSurfaceIP;
	private List<NetworkMessageVO> _receivedMessages;
	private bool _useLiveSFS = true;

	public event ConnectionEvent	EventConnected;
	public event ConnectionEvent	EventLoggedIn;
	public event ConnectionEvent	EventDisconnected;
	public event ConnectionEvent	EventError;
	public event ConnectionMessageEvent	EventMessage;
	public event ConnectionMessageParamsEvent	EventMessageData;
	public event PlayerDisconnectEvent EventPlayerDisconnected;

	/// <summary>
	/// Picks the server by mode: the tablet uses the inspector-set _internalSurfaceIP, the
	/// projector uses localhost, and other modes choose the live or staging host through the
	/// _useLiveSFS flag that ToggleSFS flips.
	/// </summary>
	public string GetSmartFoxServerIP(){
		string ip = string.Empty;
		if (PlatformProxy.IsMode(Mode.MuseumTablet)) {
			ip = _internalSurfaceIP;
		} else if (PlatformProxy.IsMode(Mode.MuseumProjector)) {
			ip = "localhost";
		} else if (_useLiveSFS) {
			ip = "live.game-server.example";
		} else {
			ip = "staging.game-server.example";

		}
		return ip;
	}

	public void ToggleSFS(){
		_useLiveSFS = !_useLiveSFS;
	}

	public List<NetworkMessageVO> GetReceivedMessages() {
		return _receivedMessages;
	}
	
	public void ClearMessages() {
		// Entries are nulled and the list is replaced, so a list obtained earlier from
		// GetReceivedMessages holds nulls and no longer receives new messages.
		for (int i = 0, len = _receivedMessages.Count; i < len; i++) {
			_receivedMessages[i] = null;
		}
		_receivedMessages = new List<NetworkMessageVO>();
	}

	void Start ()
	{
		Setup ();
	}

	public void Setup ()
	{
		_viewManager = FindObjectOfType<ViewManager>();
		_previouslyRegisteredSurfacePlayers = new List<string>();
		HostIndex = -1;
		_receivedMessages = new List<NetworkMessageVO>();
		StartConnection();
	}
	
	private void StartConnection(){
		// Only the three museum modes connect; other modes leave _server null.
		if (PlatformProxy.IsAnyMode(Mode.MuseumTablet, Mode.MuseumProjector, Mode.SinglePlayerMuseum)) {
			if (_server == null) {
				SetUpServer();
			}
			_ipAddress = GetSmartFoxServerIP();
			Connect();
		}
	}
	
	private void SetUpServer ()
	{
		_server = new SmartFox();
		_server.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		_server.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		_server.AddEventListener(SFSEvent.LOGIN, OnLogin);
		_server.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		_server.AddEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);
		_server.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoined);
		_server.AddEventListener(SFSEvent.PING_PONG, OnPingPong);
	}

	private void DestroyServer(){
		EnableLagDetection(false);
		CancelInvoke("KeepConnectionAlive");
		if (_server != null) {
			_server.RemoveAllEventListeners ();
			_server = null;
		}
		HostIndex = -1;
		connected = false;
	}

	private void Connect ()
	{
		HostIndex = -1;
		try{
			_ipAddress = GetSmartFoxServerIP();
			_server.Connect(_ipAddress, _port);
			// If OnConnection does not cancel this within 3 seconds, FailedConnection runs; an
			// exception from Connect calls it at once.
			Invoke("FailedConnection", 3f);
		}catch {
			FailedConnection();
		}
	}
	
	public void Disconnect(){
		if (_server != null) {
			_server.Disconnect ();
		}

		connected = false;
		DestroyServer ();
		CancelInvoke ("KeepConnectionAlive");
		if (EventDisconnected != null) {
			EventDisconnected ();
		}
	}
    
    /// <summary>
    /// Tears down fully before rebuilding: Disconnect raises EventDisconnected, the pending
    /// timeout, keep-alive and retry Invokes are cancelled, and a new SmartFox with fresh listeners
    /// connects.
    /// </summary>
    public void RestartConnection() {
		Disconnect ();
    	CancelInvoke ("FailedConnection");
		CancelInvoke ("KeepConnectionAlive");
		CancelInvoke ("Connect");
		DestroyServer ();
		SetUpServer ();
		Connect ();
	}

    
    private void FailedConnection ()
    {
		// Tablet and projector retry on their own, at once for the first three failures and then
		// after a 5-second delay; other modes only raise EventError.
		if (PlatformProxy.IsAnyMode(Mode.MuseumTablet, Mode.MuseumProjector)) {
			_connectionAttempts++;

			if(Debug.isDebugBuild){
				Debug.Log("Failed connection") ;
			}
			_server.Disconnect ();
			if (_connectionAttempts < 4) {
				RestartConnection ();
			} else {
				Invoke ("Connect", 5f);
			}
		} else {

			if(Debug.isDebugBuild){
				Debug.Log("Failed connection") ;
			}
			
			if (EventError != null) {
				EventError ();
			}
		}
    }
	//-------------------------------------------------
	// SFS events handlers
	//-------------------------------------------------
	public void OnConnection (BaseEvent evt)
	{
		connected = _server.IsConnected;
		// The timeout is cancelled whether or not the connect succeeded, so a refused connection
		// is handled only by the else branch.
		bool success = (bool) evt.Params ["success"];
		CancelInvoke ("FailedConnection");
		
		if (success) {

			if(Debug.isDebugBuild){
				Debug.Log("connected") ;
			}

			_server.Send(new LoginRequest(_userName, string.Empty, "BasicExamples"));

		} else {
			if(Debug.isDebugBuild){
				Debug.Log("Failed connection");

			}

			if (EventError != null) {
				EventError ();
			}

			// Single-player modes stop after EventError; other modes retry the whole connection
			// after 2 seconds.
			if (!PlatformProxy.IsAnyMode(Mode.SinglePlayer, Mode.SinglePlayerMuseum)) {
				Invoke ("RestartConnection", 2f);
			}
		}
    }

    public void OnConnectionLost (BaseEvent evt)
    {
		if(Debug.isDebugBuild){
			Debug.Log("ConnectionLost") ;
		}
    	_server.EnableLagMonitor(false);

        if (EventError != null)
        {
            EventError();
        }

		RestartConnection ();
    
    }

	public void OnLogin (BaseEvent evt)
    {
		if(Debug.isDebugBuild){
			Debug.Log("Logged in successfully" + _userName) ;
		}
		EnableLagDetection (true);
     	_server.Send(new JoinRoomRequest("The Lobby"));
    }

    public void OnLoginError (BaseEvent evt)
    {
		if(Debug.isDebugBuild){
			Debug.Log("Login error: " + (string) evt.Params["errorMessage"]) ;
		}

        if (EventError != null)
        {
            EventError();
        }

		RestartConnection ();
    }

    /// <summary>
    /// Completes the connect sequence: EventConnected fires, the projector sets host before
    /// EventLoggedIn fires, and then a public keep-alive is sent every 10 seconds, starting after
    /// 10.
    /// </summary>
    public void OnRoomJoined(BaseEvent evt)
    {    
		if (EventConnected != null) {
			EventConnected ();
        }
        
        if (PlatformProxy.IsAnyMode (Mode.MuseumProjector)) {
			SetMyselfAsHost();

        }
        
        if (EventLoggedIn != null)
        {
            EventLoggedIn();
        }      
        
        InvokeRepeating("KeepConnectionAlive",10,10);
     }
     
	/// <summary>
	/// Lag monitoring is toggled only in SinglePlayerMuseum mode; in other modes this does nothing.
	/// </summary>
	public void EnableLagDetection(bool val){
		if (_server != null) {
			if (PlatformProxy.IsMode (Mode.SinglePlayerMuseum)) {
				_server.EnableLagMonitor (val);
			}
		}
	}

	
	public void OnPingPong(BaseEvent evt){
        // A lag above 400 in SinglePlayerMuseum mode shows the ConnectingView error with
        // MainMenuView as destination, reusing the overlay if it is open and requesting it
        // otherwise; monitoring then stops. A negative value restarts monitoring.
        int val = System.Convert.ToInt32(evt.Params["lagValue"]);
        if(val > 400){
			if (PlatformProxy.IsMode (Mode.SinglePlayerMuseum)) {
				if (_viewManager.GetCurrentOverlays ().ContainsKey (typeof(ConnectingView))) {
					ConnectingView connectView = (_viewManager.GetCurrentOverlays () [typeof(ConnectingView)]) as ConnectingView;
					connectView.SetupScreenForError ();
					connectView.SetDestination (typeof(MainMenuView));

				} else {
					SObject connectingSettings = new SObject ();
					connectingSettings.AddBool ("Scaffolding:DisableInputsOnOverlay", true);
					connectingSettings.AddBool ("IsError", true);
					connectingSettings.AddType ("Destination", typeof(MainMenuView));
					_viewManager.CurrentScreen.SendDataToView<ConnectingView> (connectingSettings);
					_viewManager.CurrentScreen.RequestOverlay<ConnectingView> ();
				}
			}
			EnableLagDetection(false);
		} else if (val < 0) {
			EnableLagDetection (false);
			EnableLagDetection (true);
		}
	}

    
     private void FixedUpdate ()
    {
		if (_server != null) {
			// Dispatches queued SFS events to the handlers registered in SetUpServer.
			_server.ProcessEvents ();
		}
      
        // Any exception, such as an empty room list, is swallowed so the frame carries on.
        try {
            // The host compares the Surface PLAYER_ID values in the first room against the
            // previous frame; only when the count drops are missing IDs reported, e.g. {Surface1,
            // Surface2} then {Surface2} raises EventPlayerDisconnected for Surface1.
            if (host) {
            	List<string> registeredPlayers = new List<string>();
            	foreach (User user in _server.RoomList[0].UserList) {
				    if (user.ContainsVariable(PLAYER_ID))
				    {
				        UserVariable v = user.GetVariable(PLAYER_ID);
				        string playerID = v.GetStringValue();
				        if (playerID.Contains("Surface")) {
				        	registeredPlayers.Add(playerID);
				        }
				    }
				}
				
				if (registeredPlayers.Count < _previouslyRegisteredSurfacePlayers.Count) {
					List<string> changedPlayers = _previouslyRegisteredSurfacePlayers.Except<string>(registeredPlayers).ToList<string>();
					foreach (string userID in changedPlayers) {
						if (EventPlayerDisconnected != null) {
							EventPlayerDisconnected (userID);
						}
					}
				}
				
				_previouslyRegisteredSurfacePlayers = registeredPlayers;	            
            }
    	} catch{}
    }
void OnApplicationQuit ()
    {
        if(_server != null)
        {
			// Asks the host to remove this player's car before disconnecting; this overload sends
			// nothing when this client is the host.
			SendMessageToHost("MessageRemoveCar");
            _server.Disconnect ();
        }

    }

    private void OnApplicationPause(bool paused){
    	if (paused) {
			// The connection state is remembered on pause; on resume, a tablet or projector that
			// was connected reconnects through Setup, and any client that was connected returns to
			// MainMenuView.
			_previouslyConnected = connected;
    		Disconnect();
    		
    	} else {
			if (_previouslyConnected) {
	    		if (PlatformProxy.IsAnyMode(Mode.MuseumTablet, Mode.MuseumProjector)) {
					Setup();
	    		}
	    		if(_viewManager != null) {
	       	 		_viewManager.RequestView<MainMenuView>();
	       	 	}
	       	}
    	}
    }
    
    public string GetPlayerNameForID(int senderID){
    	if (_server.UserManager.GetUserById(senderID) != null) {
    		return _server.UserManager.GetUserById(senderID).Name;
    	} else {
			return string.Empty;
		}

    }

	public void SetMyselfAsHost ()
	{
		if (_server != null) {
			
			List<UserVariable> userVarList = new List<UserVariable> ();
			
			UserVariable myVar = new SFSUserVariable (HOST_NAME, "true");
			userVarList.Add (myVar);
			
			host = true;
			_server.Send (new SetUserVariablesRequest (userVarList));
		}
	}

	private int GetHostID ()
	{
		//Its too slow to search the whole room list each time a message is sent  so keep a record of the Index
		try {

			if (_server != null) {
					// A cached ID is returned only while that user is still in the first room;
					// otherwise the room is scanned and the last user whose HOST_NAME variable is
					// "true" becomes HostIndex, which stays -1 if none matches.
					if (HostIndex != -1) {
						// if we dont do this, and the host has recently left, the cached index will be out of date.
		    			if ( _server.RoomList[0].UserList.SingleOrDefault((User n) => n.Id == HostIndex) != null){ 
		    				return HostIndex;
		    			} else {
							HostIndex = -1;
						}
		    		}
			

				foreach (User user in _server.RoomList[0].UserList) {
					foreach (UserVariable v in user.GetVariables()) {
						if (v.Name == HOST_NAME && v.GetStringValue () == "true") {
							HostIndex = user.Id;
						}
					}
				}
			} else {
			HostIndex = -1;	
			}
		// If the host has just left then this will throw ann error when the room list is built
		} catch {
		// After an exception, HostIndex keeps its previous value unless _server is null.
		if (_server == null) {
			HostIndex = -1;	
		}
		}
		return HostIndex;
	}
	
	public bool IsThereAHost(){
		int ID = GetHostID ();
		return !(ID == -1);
	}
    
	private bool IsUserHost (User user)
	{
		return user.Id.Equals (GetHostID ());
    }

	public void SendMessageToHost (string message)
	{
		// Sends only when logged in and not the host, so a host never messages itself.
		if(_server != null && _server.MySelf != null && !IsUserHost(_server.MySelf))
		_server.Send (new PrivateMessageRequest (message, GetHostID ()));
	}
	
	public void SendMessageToHost (string message, string param)
	{
		// The parameter is sent under the "message" key, which OnPrivateMessage reads back into
		// NetworkMessageVO.Data.
		SFSObject paramObj = new SFSObject ();
		paramObj.PutUtfString ("message", param);
		
		_server.Send (new PrivateMessageRequest (message, GetHostID (), paramObj));
		
    }
	
	public void SendMessageToPlayer (string message, int playerID)
	{
		_server.Send (new PrivateMessageRequest (message, playerID));
    }
    

	public void SendMessageToPlayer (string message, int playerID, string param)
	{
		SFSObject paramObj = new SFSObject ();
		paramObj.PutUtfString ("message", param);
		
		_server.Send (new PrivateMessageRequest (message, playerID, paramObj));
	}

	private void KeepConnectionAlive ()
	{
		_server.Send (new PublicMessageRequest ("MessageConnectionAlive"));
    }

	 public void OnPrivateMessage (BaseEvent evt)
    {

		User sender = evt.Params["sender"] as User;
		_currMessage = evt.Params["message"].ToString();

		ISFSObject obj = evt.Params["data"] as ISFSObject;


        // Own messages are ignored. A message is buffered only when its event has a subscriber:
        // plain messages go to EventMessage with empty Data, and messages with data go to
        // EventMessageData with Data from the "message" key.
        if (sender != _server.MySelf)
        {
			if (obj == null) {
				if (EventMessage != null) {
					EventMessage (_currMessage, sender.Id);
					NetworkMessageVO netData = new NetworkMessageVO();
					netData.Message = _currMessage;
					netData.ID = sender.Id;
					netData.Data = string.Empty;
					 _receivedMessages.Add(netData);
				}
			} else {

				if (_currMessage == "MessageRegisteredNewPlayer") {
					InterceptPlayerRegistration(obj);
				}

				 if (EventMessageData != null) {
					 EventMessageData (_currMessage, sender.Id, obj.GetUtfString ("message"));
					 NetworkMessageVO netData = new NetworkMessageVO();
					 netData.Message = _currMessage;
					 netData.ID = sender.Id;
					 netData.Data = obj.GetUtfString ("message");
					 _receivedMessages.Add(netData);
				}
			}
        }
    }
    
	/// <summary>
	/// Copies the received ID into this client's own PLAYER_ID user variable, which the host's
	/// FixedUpdate scan reads.
	/// </summary>
	private void InterceptPlayerRegistration (ISFSObject obj)
	{
		List<UserVariable> userVarList = new List<UserVariable> ();

		UserVariable userVar = new SFSUserVariable (PLAYER_ID, obj.GetUtfString ("message"));
		userVarList.Add (userVar);
		_server.Send (new SetUserVariablesRequest (userVarList));
    }
    
}
