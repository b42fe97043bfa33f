/*
 * Holds the state of one player's car-drawing session and reports changes through its events.
 * Setup finds its collaborators and registers the player, either locally in single-player or by
 * asking the network host repeatedly until an id comes back. The drawing advances through Drawing,
 * Wheels and Send via CompletedStep and ChangeStep. AddWheel, DeleteWheel, UndoAll and the
 * connected-state map keep the wheel count checked against the configured cap. SendVehicle
 * serializes the drawn shapes to JSON and, outside single-player, sends it to the host under a
 * five-second timeout that any host reply stops.
 */
using UnityEngine;
using System.Collections;
using Scaffolding;
using System.Collections.Generic;
using MiniJSON;
using System;

public class DrawingModel : MonoBehaviour
{
	/// <summary>
	/// Used as the id in single-player mode. CarFactory treats only ids containing Surface1 as
	/// human there.
	/// </summary>
	private const string DEFAULT_PLAYER_ID = "PlayerSurface1";
	
	public Texture2D SpriteAtlas;
	
	/// <summary>
	/// Each event is raised only after a null check, so having no subscriber is allowed.
	/// </summary>
	public event DrawingModelEvent EventWheelLimitHit;
	public event DrawingModelEvent EventWheelsAvailable;
	public event DrawingModelEvent EventPreparingToSendCar;
	public event DrawingModelEvent EventSendCarToScreen;
	public event DrawingModelEvent EventWheelConnected;
	public event DrawingModelEvent EventWheelRemoved;
	public event DrawingModelEvent EventUndoAll;
	public event DrawingModelEvent EventWheelScaled;
	public event DrawingModelEvent EventShapeFailed;
	public event DrawingModelEvent EventPlayerRegistered;
	public event DrawingModelEvent EventEngineMoved;
	public event DrawingModelStepEvent EventNextStepStarted;

	private DrawingView _drawingView;
	private DrawPoints _drawingTool;
	private SmartFoxConnection _network;
	private GameEngine _gameEngine;

    private int _amountOfWheelsCreated;
	/// <summary>
	/// Read from config in Setup. A value of 0 means no cap in CapAmountOfWheelsCreated.
	/// </summary>
	private int _wheelLimit;
	
	/// <summary>
	/// A pending send that runs once a player id is assigned. SendVehicle sets it when no id exists
	/// yet.
	/// </summary>
	private System.Action _sendDataCallback;
	private List<UndoAction> _undos;
	
	private bool _registeredPlayer;
	private DrawingSteps _currentStep;
	private int _createdIndex;
	/// <summary>
	/// Set once the launch timeout has fired. Later host replies and launch messages are then
	/// ignored.
	/// </summary>
	private bool _launchCanceled;
    private bool _engineMoved;

    private string _playerID;
    private string _json;
    private GameObject _lastCar;
    /// <summary>
    /// Maps each created wheel to whether it is connected. Its count is the wheel count compared
    /// against the cap.
    /// </summary>
    private Dictionary<DragWheel, bool> _wheelConnectedState;
	private Color _playerColor;
	
	private Vector2 _drawingBounds;
	
	public string PlayerID {get {return _playerID;}}
	public string CarJson {get { return _json;}}
	public GameObject LastCar { get { return _lastCar;} }
	public Dictionary<DragWheel, bool> CreatedWheels {get {return _wheelConnectedState;}}	
	/// <summary>
	/// Looks up colour 0 for the current id on each read and caches it.
	/// </summary>
	public Color PlayerColor
	{
		get
		{
			Color c = _gameEngine.GetColorForPlayerID(_playerID)[0];
			if(c != _playerColor)
			{
				_playerColor = c;
			}
			
			return _playerColor;
		}
	}	
	
	public Vector2 DrawingBounds
	{
		get
		{
			return _drawingBounds;
		}
		
		set
		{
			_drawingBounds = value;
		}
	}
	
	/// <summary>
	/// Lookups and collections are created only when missing, so repeated calls keep existing
	/// state. The wheel limit is reloaded every time.
	/// </summary>
	public void Setup()
	{
		if(_drawingView == null)
		{						
			_drawingView = FindObjectOfType<DrawingView>();		
		}
		
		if(_gameEngine == null)
		{
			_gameEngine = FindObjectOfType(typeof(GameEngine)) as GameEngine;
		}
		
		if(_drawingTool == null)
		{
			_drawingTool = FindObjectOfType(typeof(DrawPoints)) as DrawPoints;
		}
		
		if(_undos == null)
		{
			_undos = new List<UndoAction>();
		}
		
		if(_wheelConnectedState == null)
		{
			_wheelConnectedState = new Dictionary<DragWheel, bool>();
		}
		
		if(!_registeredPlayer)
		{
			if(PlatformProxy.IsAnyMode(new Mode[]{Mode.SinglePlayer}))
			{				
				SetupNewPlayer(DEFAULT_PLAYER_ID);
			}
			else if(PlatformProxy.IsAnyMode(new Mode[]{Mode.MuseumTablet, Mode.SinglePlayerMuseum}))
			{				
				// Network handlers are attached only when the connection is first found, so
				// repeated Setup calls don't subscribe twice.
				if(_network == null)
				{
					_network = FindObjectOfType(typeof(SmartFoxConnection)) as SmartFoxConnection;
					_network.EventMessage += HandleMessageReceived;
					_network.EventMessageData += HandleEventMessageData;
				}
				
				_registeredPlayer = false;		
				CheckForHostAndRegister();
			}
		}
		
		_wheelLimit = CMSProxy.Instance.GetConfigVO().defaultWheelCap;
	}
	
	/// <summary>
	/// Sends a registration request, then retries every 2 seconds while no host is present.
	/// Retrying also stops when the registration reply arrives.
	/// </summary>
	private void CheckForHostAndRegister()
	{
		RegisterPlayer();
		if(_network.IsThereAHost())
		{	
			CancelInvoke("CheckForHostAndRegister");
		}
		else
		{		
			Invoke("CheckForHostAndRegister", 2f);
		}
	}
	
	public void StartModel()
	{
		ProcessNextStep();
		CapAmountOfWheelsCreated();
	}
	
	/// <summary>
	/// Clears the view and tool references so the next Setup finds them again, and unsets
	/// _registeredPlayer so Setup registers anew. The player id itself is kept.
	/// </summary>
	public void ResetModel()
	{
		_undos = new List<UndoAction>();
		_wheelConnectedState = new Dictionary<DragWheel, bool>();
		_currentStep = DrawingSteps.Drawing;
		_amountOfWheelsCreated = _wheelConnectedState.Count;
		
		_json = string.Empty;
		_drawingView = null;
		_drawingTool = null;
		_lastCar = null;		
		_registeredPlayer = false;
        _engineMoved = false;
	}

    /// <summary>
    /// Runs any send queued by SendVehicle before marking the player registered. For example, a car
    /// drawn before the host replied is sent as soon as the id arrives.
    /// </summary>
    private void SetupNewPlayer(string playerID)
    {
        _playerID = playerID;      				
		_playerColor = _gameEngine.GetColorForPlayerID(_playerID)[0];
		
        if (_sendDataCallback != null)
        {
            _sendDataCallback();
            _sendDataCallback = null;
        }
		
		if(EventPlayerRegistered != null)
		{
			EventPlayerRegistered();
		}

        _registeredPlayer = true;
    }

    /// <summary>
    /// Chooses the surface or mobile registration message by mode. The host's reply arrives through
    /// HandleEventMessageData.
    /// </summary>
    void RegisterPlayer()
    {
        if (!_registeredPlayer)
        {
            Debug.Log("is on tablet" + PlatformProxy.IsAnyMode(new Mode[] { Mode.MuseumTablet }));
            if (PlatformProxy.IsAnyMode(new Mode[] { Mode.MuseumTablet }))
            {
                _network.SendMessageToHost("RegisterNewSurfacePlayer");
            }
            else
            {
                _network.SendMessageToHost("RegisterNewMobilePlayer");
            }            
        }
        else
        {
            CancelInvoke("RegisterPlayer");
        }
    }
	
	public void DrawingFailed()
	{
		if(EventShapeFailed != null)
		{
			EventShapeFailed();
		}
		
		_drawingView.DrawingFailed();
	}
	
	public void AddToUndo(GameObject obj)
	{
		_undos.Add(new UndoAction(obj));
	}
	
	/// <summary>
	/// Destroys every object in every undo action, removing wheels from the connected-state map
	/// first so the wheel count stays in step. Objects already destroyed compare equal to null in
	/// Unity and are skipped.
	/// </summary>
	public void UndoAll()
	{
		if(_undos.Count == 0){return;}
		
		for(int i = 0, count = _undos.Count; i < count; i++)
		{
			UndoAction actions = _undos[i];
			
			foreach(UnityEngine.Object obj in actions.objects)
			{
		        if (obj == null)
		            continue;
		
				if ((obj as GameObject).GetComponent<DragWheel>() != null)
			    {
			        _wheelConnectedState.Remove((obj as GameObject).GetComponent<DragWheel>());
					_amountOfWheelsCreated = _wheelConnectedState.Count;
			    }

	            Destroy(obj);				
			}
		}
		
	    ChangeStep(DrawingSteps.Drawing);
		
		_undos.Clear();
		
		CapAmountOfWheelsCreated();
		
		if(EventUndoAll != null)
		{
			EventUndoAll();
		}
	}
	
	/// <summary>
	/// The JSON is built first so the preparing event and single-player mode can use it. When no id
	/// exists yet, the send waits for registration and serializes again, because the first JSON was
	/// written with a null PlayerID.
	/// </summary>
	public void SendVehicle(GameObject holder)
	{    		
	    SaveShapeToJson(holder);
		
		if(EventPreparingToSendCar != null)
		{
			EventPreparingToSendCar();
		}
		
		if(PlatformProxy.IsAnyMode(new Mode[] {Mode.SinglePlayer}))
		{
			if(EventSendCarToScreen != null)
			{
				EventSendCarToScreen();
			}
		}
		else if(_playerID == null)
	    {
	        _sendDataCallback = delegate { SaveShapeToJson(holder); SendData(); };
            if (PlatformProxy.IsAnyMode(new Mode[] { Mode.MuseumTablet }))
            {
                _network.SendMessageToHost("RegisterNewSurfacePlayer");
            }
            else
            {
                _network.SendMessageToHost("RegisterNewMobilePlayer");
            }			
	    }
	    else
	    {
	       	SendData();
	    }	
	}
	
	/// <summary>
	/// Starting the coroutine by name lets StopCoroutine with the same string, in the message
	/// handlers, stop it. Lag detection is switched off for the launch.
	/// </summary>
	void SendData()
	{
		_network.EnableLagDetection(false);
		
		StartCoroutine("StartLaunchTimeout");
		
		_network.ClearMessages();
        _network.SendMessageToHost("MessageCreateCar", _json);
	}
	
	/// <summary>
	/// If nothing stops it within 5 seconds, the launch is cancelled on the host, the connection is
	/// dropped and an error overlay leading to the main menu is shown. In SinglePlayerMuseum, the
	/// UI anchor cache is reset first.
	/// </summary>
	IEnumerator StartLaunchTimeout()
	{
		_launchCanceled = false;
		yield return new WaitForSeconds(5);		
		
		_launchCanceled = true;
		_network.SendMessageToHost("MessageCancelLastCarSent", _json);
		
		_network.Disconnect();
		
		if(PlatformProxy.IsMode(Mode.SinglePlayerMuseum))
		{
			_drawingView.ResetUIToCameraAnchorCache();
			SObject obj = new SObject();
			obj.AddBool("Scaffolding:DisableInputsOnOverlay", true);
			obj.AddBool("IsError", true);
			obj.AddType("Destination", typeof(MainMenuView));
			_drawingView.SendDataToView<ConnectingView>(obj);	
			_drawingView.RequestOverlay<ConnectingView>();
		}
		else
		{
			SObject obj = new SObject();
			obj.AddBool("Scaffolding:DisableInputsOnOverlay", true);
			obj.AddBool("IsError", true);
			obj.AddType("Destination", typeof(MainMenuView));
			_drawingView.SendDataToView<ConnectingView>(obj);	
			_drawingView.RequestOverlay<ConnectingView>();
		}
	}
	
	/// <summary>
	/// Builds a map from shape key to strings: PlayerID holds [id], DrawnObject holds [x0, y0, …]
	/// to two decimals, DrawnObjectPosition holds [x, y], and each circle holds a single radius
	/// under Circle plus an index. The index is circleCount, which counts every saved shape, so a
	/// chassis followed by two wheels gives Circle1 and Circle2.
	/// </summary>
	private void SaveShapeToJson(GameObject holder)
    {
        Shape[] shapes = holder.GetComponentsInChildren<Shape>();
        Dictionary<string, string[]> shapesData = new Dictionary<string, string[]>();
        int circleCount = 0;

        shapesData.Add("PlayerID", new string[]{_playerID});

        foreach (Shape shape in shapes)
        {
            bool continueLoop = false;
            foreach (KeyValuePair<DragWheel, bool> wheel in _wheelConnectedState)
            {
                // Wheels whose DragWheel reports not connected are left out, so only attached
                // wheels reach CarFactory.
                if (!wheel.Key.Connected && wheel.Key.gameObject == shape.gameObject)
                {
                    continueLoop = true;
                    break;
                }
            }

            if (continueLoop)
            {
                continue;
            }

            string shapeName = shape.name;
            string[] shapePoints = new string[shape.Points.Length * 2];
			
            if (shapeName == "Circle")
            {
                shapePoints = new string[1];
                shapePoints[0] = shape.Radius.ToString();
                shapeName += circleCount.ToString();
            }
            else
            {
                int pointIndex = 0;
                foreach (Vector2 p in shape.Points)
                {
                    shapePoints[pointIndex] = p.x.ToString("F2");
                    shapePoints[pointIndex + 1] = p.y.ToString("F2");
                    pointIndex += 2;
                }
            }
			
			// Each Position key goes in just before its shape key, the order CarFactory relies on
			// when placing wheels. A non-circle name repeated across shapes makes Dictionary.Add
			// throw.
			shapesData.Add(shapeName + "Position", new string[]{shape.transform.position.x.ToString(), shape.transform.position.y.ToString()});
            shapesData.Add(shapeName, shapePoints);
            circleCount++;
        }

        ConvertPointsToJSON(shapesData);
    }

    void ConvertPointsToJSON(Dictionary<string, string[]> points)
    {
        _json = Json.Serialize(points);
    }
	
	/// <summary>
	/// Keeps the car as LastCar, parented here and deactivated.
	/// </summary>
	public void SaveLastCar(GameObject car)
	{
		_lastCar = car;
		_lastCar.transform.parent = transform;
		_lastCar.SetActive(false);
	}

	/// <summary>
	/// EventWheelRemoved fires even for a wheel that was never tracked.
	/// </summary>
	public void DeleteWheel(DragWheel wheel)
	{
        if (_wheelConnectedState.ContainsKey(wheel))
        {
            _wheelConnectedState.Remove(wheel);
            _amountOfWheelsCreated = _wheelConnectedState.Count;
        }

        if (EventWheelRemoved != null)
        {
            EventWheelRemoved();
        }

        CapAmountOfWheelsCreated();
	}
	
	/// <summary>
	/// New wheels start unconnected. Adding the same wheel twice changes nothing.
	/// </summary>
	public void AddWheel(DragWheel wheel)
	{
		if(!_wheelConnectedState.ContainsKey(wheel))
		{
			_wheelConnectedState.Add(wheel, false);
		    _amountOfWheelsCreated = _wheelConnectedState.Count;
			CapAmountOfWheelsCreated();
		}
	}
	
	public void ChangeConnectedStateOfWheel(DragWheel wheel, bool connected)
    {
        if (_wheelConnectedState.ContainsKey(wheel))
        {
            _wheelConnectedState[wheel] = connected;
             CheckConnectedStateOfWheels();
        }
		

    }
	
    /// <summary>
    /// Any connected wheel completes the Wheels step, which is ignored unless Wheels is the current
    /// step. Losing the last connection while at Send steps back to Wheels.
    /// </summary>
    private void CheckConnectedStateOfWheels()
    {
        bool connected = false;

        foreach (KeyValuePair<DragWheel, bool> wheel in _wheelConnectedState)
        {
            if (wheel.Value)
            {
                connected = true;
                break;
            }
        }

        if (!connected && _currentStep == DrawingSteps.Send)
        {       
            ChangeStep(DrawingSteps.Wheels);
        }
        else if (connected)
        {
            if (EventWheelConnected != null)
            {
                EventWheelConnected();
            }

            CompletedStep(DrawingSteps.Wheels);
        }		
    }

    /// <summary>
    /// With a cap of 3 and 2 wheels this returns 1. With a cap of 0 it returns minus the wheel
    /// count.
    /// </summary>
    public int GetRemainingWheelCount()
    {
        return _wheelLimit - _amountOfWheelsCreated;
    }
	
	public void WheelScaled()
	{
		if(EventWheelScaled != null)
		{
			EventWheelScaled();
		}
	}
	
	/// <summary>
	/// Fires EventEngineMoved only once until ResetModel clears the flag.
	/// </summary>
	public void EngineMoved()
	{
		if(!_engineMoved)
		{
			if(EventEngineMoved != null)
			{
				EventEngineMoved();
			}
			
			_engineMoved = true;
		}
	}
	
	/// <summary>
	/// Any host message stops the launch timeout. Only MessageRecieved moves the car to the screen,
	/// and only if the launch was not cancelled.
	/// </summary>
	private void HandleMessageReceived(string message, int senderID)
	{
		StopCoroutine("StartLaunchTimeout");
		if(!_launchCanceled)
		{
			if(message.Equals("MessageRecieved"))
			{
				if(EventSendCarToScreen != null)
				{
					EventSendCarToScreen();
				}	
			}			
		}
	}
	
	/// <summary>
	/// The registration reply carries the new player id as its data.
	/// </summary>
	private void HandleEventMessageData(string msg, int ID, string data)
	{
		if(msg.Equals("MessageRegisteredNewPlayer"))
		{
            Debug.Log(data);
			CancelInvoke("CheckForHostAndRegister");
		    SetupNewPlayer(data);
        }
	}

    /// <summary>
    /// Nothing is sent once a timeout has cancelled the launch.
    /// </summary>
    public void SendLaunchedMessage()
    {
		StopCoroutine("StartLaunchTimeout");
		if(!_launchCanceled)
		{
        	_network.SendMessageToHost("MessageLaunched");
			System.GC.Collect();
		}
    }
	
	/// <summary>
	/// Exactly one of the two events fires per call. With a cap of 4, four wheels raise
	/// EventWheelLimitHit and three raise EventWheelsAvailable. A cap of 0 always raises
	/// EventWheelsAvailable.
	/// </summary>
	private void CapAmountOfWheelsCreated()
	{		
		if(_wheelLimit != 0 && _amountOfWheelsCreated >= _wheelLimit)
		{
			if(EventWheelLimitHit != null)
			{
				EventWheelLimitHit();
			}				
		}
		else
		{
			if(EventWheelsAvailable != null)
			{
				EventWheelsAvailable();
			}	
		}			
	}
	
	/// <summary>
	/// Destroys the objects of wheels recorded as unconnected but leaves their entries, so the
	/// wheel count is unchanged.
	/// </summary>
	private void RemoveUnConnectedWheels()
	{
		foreach(KeyValuePair<DragWheel, bool> kvp in _wheelConnectedState)
		{
			if(!kvp.Value)
			{
				Destroy(kvp.Key.gameObject);
			}
		}
		
		CapAmountOfWheelsCreated();
	}
	
	public void ResetCar()
    {
		_network.SendMessageToHost("MessageRemoveCar");
    }
    #region Drawing Steps

	/// <summary>
	/// When Drawing is completed we only care about wheels and sending step. The rest of the logic for this step is handler in the DrawPoints tool
	/// </summary>
	/// <param name="step">Step.</param>
	public void CompletedStep(DrawingSteps step)
	{
		// Completing any step other than the current one is ignored, so repeated completions don't
		// skip ahead. Send has no case and ends the sequence.
		if(step != _currentStep)
		{
			return;
		}
		
        switch (step)
        {
            case DrawingSteps.Drawing:
				Analytics.gua.sendEventHit("GameEvent", "RoverDrawn" + PlatformProxy.CurrentDevice, null, -1);
                ChangeStep(DrawingSteps.Wheels);
                break;
            case DrawingSteps.Wheels:
                ChangeStep(DrawingSteps.Send);
				Analytics.gua.sendEventHit("GameEvent", "WheelAdded" + PlatformProxy.CurrentDevice, "AmountOfWheels", CreatedWheels.Count);
                break;
        }
    }

    void ChangeStep(DrawingSteps step)
    {
        _currentStep = step;
        ProcessNextStep();
    }
	
	/// <summary>
	/// Forgets all tracked wheels without destroying their objects, then returns to Drawing.
	/// </summary>
	public void ResetSteps()
	{
		_wheelConnectedState = new Dictionary<DragWheel, bool>();
        _amountOfWheelsCreated = _wheelConnectedState.Count;
		ChangeStep(DrawingSteps.Drawing);
	}

    /// <summary>
    /// The cap state is re-announced on every step change, so listeners update wheel availability
    /// for the new step.
    /// </summary>
    void ProcessNextStep()
    {
        if (EventNextStepStarted != null)
        {
            EventNextStepStarted(_currentStep);
        }

        CapAmountOfWheelsCreated();
    }
    #endregion

    public delegate void DrawingModelEvent();

    public delegate void DrawingModelStepEvent(DrawingSteps step);
}
