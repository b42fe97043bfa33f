/*
 * Runs the car race: it registers surface and mobile players, lets their cars in (mobile cars
 * through a queue capped at four on the field), and tracks every live car each frame. Update
 * accumulates distance and applies the death checks, and LateUpdate then rebases the world and
 * picks the lead car. Dead cars move from _allCars to _allDeadCars until CarFinishedRemoving drops
 * them, reopens the queue and fires EventCarRemoved. In museum projector mode, creation, queue and
 * death messages go back to each player's network sender, looked up through _registeredPlayers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GameEngine : MonoBehaviour
{
	/// <summary>
	/// Listeners on EventBuildNextCar get the car's JSON, while EventCarRemoved is raised with the
	/// player ID.
	/// </summary>
	public delegate void GameEngineBuildEvent( string carData );
	public event GameEngineBuildEvent EventBuildNextCar;
	public event GameEngineBuildEvent EventCarRemoved;

	public delegate void GameEngineEvent( float val );
	/// <summary>
	/// Raised with the x amount everything was shifted back by when the terrain is rebased.
	/// </summary>
	public event GameEngineEvent EventResetPositions;

	/// <summary>
	/// Maps network sender ID to player ID; sender 0 is the CPU, and it also gets ID 0 from
	/// GetNetworkIDForPlayer when no match is found.
	/// </summary>
	private Dictionary<int, string>						_registeredPlayers;
	/// <summary>
	/// Sender ID to player ID, only for players registered through RegisterNewSurfacePlayer.
	/// </summary>
	private Dictionary<int, string>						_surfacePlayers;
	/// <summary>
	/// Five surface slots, where string.Empty marks a free slot and a slot's index plus one is its
	/// "playerSurface" number.
	/// </summary>
	private string[]									_surfacePlayersNetworkID;
	
	// All cars currently in the game that have not died
	private Dictionary<string, CarVO>					_allCars;

	// Mobile players that are in the queue waiting for their turn
	private Dictionary<string, string>					_queuedMobilePlayers;
	
	// Cars that are currently offscreen
	private List<CarVO> 								_offscreenCars;
	
	// The car that is currenlty in front
	private CarVO										_leadCar;
	
	/// <summary>
	/// Five three-colour palettes indexed by surface player number minus one.
	/// </summary>
	private List<Color[]>								_playerColors;

	// Position of the last car that was at the front
	private float										_lastLeadCarPosition;
	
	private ConfigVO									_config;
	private Camera										_terrainCamera;
	private Vector3										_terrainCameraSize;
	
	private HighScoreModel								_highscore;

	private SmartFoxConnection							_network;

	/// <summary>
	/// Four mobile icon slots; a taken slot i holds i + 1 (the car's IconID), and -1 marks it free.
	/// </summary>
	private int[]										_mobilePlayersIconID;

	private Scaffolding.ViewManager						_viewManager;

	// Stores the cars once they die, so they can be accessed during animation
	private Dictionary<string, CarVO>					_allDeadCars;

	public CarVO LeadCar
	{
		get{ return _leadCar; }
	}

	public float LastLeadCarPosition
	{
		get{ return _lastLeadCarPosition; }
	}

	public CarVO GetCarForPlayerID( string playerID )
	{
		// Returns null for players with no live car, including ones that died and are still
		// animating.
		return _allCars.ContainsKey( playerID ) ? _allCars[ playerID ] : null;
	}
	

#region Init
	private void Start()
	{
		// Fields are built here rather than in the constructor, so no public method may be called
		// before Unity runs Start.
		_viewManager				= gameObject.GetReference( typeof( Scaffolding.ViewManager ) ) as Scaffolding.ViewManager;
		_allCars					= new Dictionary<string, CarVO>();
		_allDeadCars				= new Dictionary<string, CarVO>();
		_registeredPlayers			= new Dictionary<int, string>();
		_surfacePlayers				= new Dictionary<int, string>();
		_config						= CMSProxy.Instance.GetConfigVO();
		_offscreenCars				= new List<CarVO>();
		_highscore					= HighScoreModel.Instance;
		_queuedMobilePlayers		= new Dictionary<string, string>();
		_network					= FindObjectOfType( typeof( SmartFoxConnection ) ) as SmartFoxConnection;
		// Disconnects from the network clear the player's registrations and surface slot.
		_network.EventPlayerDisconnected += UnRegisterSurfacePlayer;

		_surfacePlayersNetworkID	= new string[ 5 ];

		_mobilePlayersIconID		= new int[ 4 ];

		for( int i = 0; i < _mobilePlayersIconID.Length; i++ )
		{
			_mobilePlayersIconID[ i ] = -1;
		}

		for( int i = 0; i < _surfacePlayersNetworkID.Length; i++ )
		{
			_surfacePlayersNetworkID[ i ] = string.Empty;
		}
		
		SetupColors();
	}

	/// <summary>
	/// Must be called before the first Update with cars, because the on-screen test reads both the
	/// camera and its size.
	/// </summary>
	public void RegisterTerrainCamera( Camera camera )
	{
		_terrainCamera = camera;
		// Stores the world point of the screen's top-right corner at depth 1; its x is used as the
		// half-width term when testing whether a car has left the screen.
		_terrainCameraSize = _terrainCamera.ScreenToWorldPoint( new Vector3( _terrainCamera.pixelWidth, _terrainCamera.pixelHeight, 1 ) );
	}
#endregion Init

#region Add/Remove Cars
	// Called from the network when a new car comes through. and also from the cpu 
	public void AddCarToQueue( string json, string playerID, bool isCPU = false )
	{
		// Cars arriving while any other screen is shown are dropped, not queued.
		if( _viewManager.CurrentScreen.GetType() != typeof( TerrainView ) )
		{
			return;
		}

		if( IsPlayerOnSurface( playerID ) )
		{
			// Surface cars just get added to the scene
			if( EventBuildNextCar != null ) EventBuildNextCar( json );
		}
		else
		{
			// Mobile devices are added to the queue
			if( !isCPU )
			{
				// A player who sends a new car while queued keeps their place, and only the car
				// data is replaced.
				if( _queuedMobilePlayers.ContainsKey( playerID ) )
					_queuedMobilePlayers[ playerID ] = json;
				else
					_queuedMobilePlayers.Add( playerID, json );

				// Tries to let a player in at once if fewer than four mobile cars are on the
				// field.
				ProcessMobilePlayerQueue();  
			}
			else if( PlatformProxy.IsMode( Mode.SinglePlayer ) )
			{
				if( EventBuildNextCar != null ) EventBuildNextCar( json );
			}
			else
			{
				// CPU cars only get added if no mobile device cars are trying to get in
				var mobileCars = _allCars.Where( n => !IsPlayerOnSurface( n.Key ) ).ToList();

				if( mobileCars == null || mobileCars.Count == 0 || isCPU )
				{
					_queuedMobilePlayers.Add( playerID, json );

					ProcessMobilePlayerQueue();  
				}
			}
		}
	}

	// Called from the Input controller when a new controller was added
	public void AddCar( CarVO car )
	{
		// A surface player's new car replaces their current one straight away.
		if( IsPlayerOnSurface( car.playerID ) && _allCars.ContainsKey( car.playerID ) )
		{
			RemoveCarForPlayerImmediate( car.playerID );
			AddNewCar( car );
		}
		else
		{
			AddNewCar( car );
		}
	}

	private void FinishedRemovingPreviousCar( CarVO car )
	{
		Debug.Log( "Finished removing" );
		AddNewCar( car );
	}

	/// <summary>
	/// Registers the car, prepares it and gives it an ID equal to the live car count after adding,
	/// so the third live car gets ID 3.
	/// </summary>
	private void AddNewCar( CarVO car )
	{
		if( _allCars.ContainsKey( car.playerID ) )
		{
			// An existing car for the same player is killed first, so it goes through the dead-car
			// path before the new car takes its key.
			RemoveCarForPlayerImmediate( car.playerID );
			_allCars.Add( car.playerID, car );
		}
		else
		{
			_allCars.Add ( car.playerID, car );
		}

		car = SetupNewCar( car );
		
		car.ID = _allCars.Count;
		car.onscreen = true;

		if( PlatformProxy.IsMode( Mode.MuseumProjector ) )
		{
			_network.SendMessageToPlayer( "MessageCarCreated", GetNetworkIDForPlayer( car.playerID ), car.IconID.ToString() );
		}

		// Dont make a highscore entry for CPU cars except for the ones entering the game
		if( car.json != null )
		{
			_highscore.CreateEntry( car );
		}
	}

	// Sets up the basic properties required for a new car to come into the game
	private CarVO SetupNewCar( CarVO car )
	{
		car.distance = 0.0f;
		car.previousFramePosition = car.transform.position.x;
		car.onscreen = true;
		car.color = GetColorForPlayerID( car.playerID );
		car.IsMobile = !IsPlayerOnSurface( car.playerID );
		car.HasDied = false;
		
		if( car.IsMobile )
		{
			// Takes the first free mobile slot, for example slot 1 gives IconID 2; with all four
			// taken the IconID is left as it was.
			for( int i = 0, length = _mobilePlayersIconID.Length; i < length; i++ )
			{
				if( _mobilePlayersIconID[ i ] == -1 )
				{
					car.IconID = i + 1;
					
					_mobilePlayersIconID[ i ] = i + 1;
					
					break;
				}
			}
		}
		else
		{
			// Counts surface cars including this one, so the second surface car gets icon 2.
			var surfaceCars = _allCars.Where( n => IsPlayerOnSurface( n.Key ) ).ToList();
			if( surfaceCars != null )
			{
				car.IconID = surfaceCars.Count;
			}
			else
			{
				car.IconID = 1;
			}
		}

		// Starts the travelled-distance death check from now, so a new car gets the full waiting
		// time before it must have moved.
		car.LastPositionChecked = car.distance;
		car.TimeStampOfLastPositionChecked = Time.time;

		return car;
	}

	// Process the mobile player queue
	private void ProcessMobilePlayerQueue()
	{
		var mobileCars = _allCars.Where( n => !IsPlayerOnSurface( n.Key ) ).ToList();
		if( mobileCars == null || (mobileCars != null && mobileCars.Count < 4 ) )
		{
			if( _queuedMobilePlayers.Count > 0 )
			{
				List<string> servicedPlayers = _queuedMobilePlayers.Keys.ToList();
				List<string> activePlayers = _allCars.Keys.ToList();

				// Players who already have a live car are skipped, so a player never gets two
				// mobile cars from the queue.
				servicedPlayers = servicedPlayers.Except( activePlayers ).ToList();

				if( servicedPlayers.Count > 0 )
				{
					var key = servicedPlayers[ 0 ];
					var carData = _queuedMobilePlayers[ key ];

					// Issue new car
					if( EventBuildNextCar != null ) EventBuildNextCar( carData );
					
					if( PlatformProxy.IsMode( Mode.MuseumProjector ) )
					{
						// "EMPTY" tells the sender they have left the queue.
						_network.SendMessageToPlayer( "MessageUpdateQueue", GetNetworkIDForPlayer( key ), "EMPTY" );
					}

					// Remove them from the queue
					_queuedMobilePlayers.Remove( key );
				}
			}
		}

		// Positions are sent starting at 0, in the dictionary's enumeration order.
		int index = 0;
		foreach( KeyValuePair<string, string> kvp in _queuedMobilePlayers )
		{
			if( PlatformProxy.IsMode( Mode.MuseumProjector ) )
			{
				_network.SendMessageToPlayer( "MessageUpdateQueue", GetNetworkIDForPlayer( kvp.Key ), index.ToString() );
			}
			index++;
		}
	}

	public void RemoveCarForSender( int senderID )
	{
		if( _registeredPlayers.ContainsKey( senderID ) )
		{
			RemoveCarForPlayer( _registeredPlayers[ senderID] );
		}
	}

	/// <summary>
	/// Marks the car dead, frees its icon slot, stores its final score and moves it to _allDeadCars
	/// before asking its controller to destroy it; does nothing for unknown IDs.
	/// </summary>
	public void RemoveCarForPlayerImmediate( string playerID )
	{
		if( _allCars.ContainsKey( playerID ) )
		{
			CarVO vo = _allCars[ playerID ];
			vo.HasDied = true;

			if( vo.IsMobile )
			{
				// Returns the slot claimed in SetupNewCar, where IconID i + 1 came from slot i.
				_mobilePlayersIconID[ vo.IconID - 1 ] = -1;
			}
			
			// Set final score for the car
			_highscore.SetDistanceTravelled( vo, true );
			
			CarController carController = vo.transform.parent.GetComponent<CarController>();

			// Removing here keeps the dead car out of the offscreen count.
			_offscreenCars.Remove( vo );

			// Store the car in the dead cars so we can access the car for animation later
			if( !_allDeadCars.ContainsKey( playerID ) ) _allDeadCars.Add( playerID, vo );

			// Remove from the active cars
			_allCars.Remove( playerID );

			carController.DestroyCar( playerID, true );
		
		}
	}
	
	// Removes the car for the player but the highscore stays in the scene
	public void RemoveCarForPlayer( string playerID )
	{
		RemoveCarForPlayerImmediate( playerID );
	}

	/// <summary>
	/// Ends a removal: the dead car is forgotten, a queued mobile player may now take the freed
	/// place, and listeners hear of the removal.
	/// </summary>
	public void CarFinishedRemoving( string playerID )
	{
		if( _allDeadCars.ContainsKey( playerID ) )
		{
			_allDeadCars.Remove( playerID );
		}

		ProcessMobilePlayerQueue();
		if( EventCarRemoved != null ) EventCarRemoved( playerID );
	}

	// Called when attempting to reset the experience
	public void RemoveAllCars( bool broadcast = true )
	{
		_lastLeadCarPosition = 0.0f;

		List<string> playersToPurge = new List<string>();
		foreach( KeyValuePair<string, CarVO> kvp in _allCars )
		{
			playersToPurge.Add( kvp.Key );

			_highscore.SetDistanceTravelled( kvp.Value, true );

			// Destroys each car's parent object directly, with no dead-car animation, so
			// CarFinishedRemoving is not part of this path.
			Destroy( kvp.Value.transform.parent.gameObject );
		}
		
		_allCars.Clear();
		_allDeadCars.Clear();
		_leadCar = null;
		_offscreenCars.Clear();

		for( int i = 0; i < _mobilePlayersIconID.Length; i++ )
		{
			_mobilePlayersIconID[ i ] = -1;
		}
		
		ProcessMobilePlayerQueue();

		if( broadcast )
		{
			for( int i = 0, length = playersToPurge.Count; i < length; i++ )
			{
				if( EventCarRemoved != null ) EventCarRemoved( playersToPurge[ i ] );
			}
		}
		
		playersToPurge = null;
	}
#endregion Add/Remove Cars

	/// <summary>
	/// Returns the sender's existing ID if known; otherwise it takes the lowest free number from
	/// count + 1 up, which is free under both the plain and the CPU form.
	/// </summary>
	public string RegisterNewMobilePlayer( int senderID )
	{
		if( !_registeredPlayers.ContainsKey( senderID ) )
		{
			int number = _registeredPlayers.Count + 1;
			// Example: with only "PlayerMobile2" registered, the count is 1, so 2 is tried, found
			// taken, and "PlayerMobile3" is returned.
			while( _registeredPlayers.ContainsValue( "PlayerMobile" + number ) || _registeredPlayers.ContainsValue( "PlayerMobile" + number + "CPU" ) )
			{
				number++;
			}
			string playerID = "PlayerMobile" + number;
			if( senderID == 0 ) playerID += "CPU";  
			_registeredPlayers.Add( senderID, playerID );

			return playerID;
		}
		else
		{
			return _registeredPlayers[ senderID ];
		}
	}

	/// <summary>
	/// Clears the player from both sender maps and frees their surface slot; First throws if the ID
	/// is missing from either map.
	/// </summary>
	private void UnRegisterSurfacePlayer( string playerID )
	{
		KeyValuePair<int,string> kvp = _registeredPlayers.First( n => n.Value == playerID );
		_registeredPlayers.Remove( kvp.Key );

		KeyValuePair<int,string> kvp2 = _surfacePlayers.First( n => n.Value == playerID );
		_surfacePlayers.Remove( kvp2.Key );

		int index = 0;
		foreach( string netID in _surfacePlayersNetworkID )
		{
			if( netID == playerID )
			{
				_surfacePlayersNetworkID[ index ] = string.Empty;
				break;
			}
			index++;
		}
	}

	/// <summary>
	/// Maps a player name ending in a digit to one of five surface slots and records the result for
	/// the sender in both maps; a final character that is not a digit makes Convert throw.
	/// </summary>
	public string RegisterNewSurfacePlayer( int senderID, string playerName )
	{
		// GUEST
		// Find which index is free
		int index = 0;

		if( playerName.Contains( "Guest" ) )
		{
			// Guest digits shift down by one and wrap: "Guest2" gives slot 1 ("playerSurface2")
			// and "Guest0" gives slot 4 ("playerSurface5").
			int nameIndex = ( System.Convert.ToInt32( playerName[ playerName.Length - 1 ].ToString() ) + _surfacePlayersNetworkID.Length - 1 ) % _surfacePlayersNetworkID.Length;
			if( nameIndex < 0 || nameIndex >= _surfacePlayersNetworkID.Length )
			{
				throw new System.ArgumentOutOfRangeException( "playerName" );
			}

			// Marks the first empty slot with its own surface ID before the digit-chosen slot is
			// set below.
			foreach( string str in _surfacePlayersNetworkID )
			{
				if( str == string.Empty )
				{
					_surfacePlayersNetworkID[ index ] = "playerSurface" + ( index + 1 );
					break;
				}
				index++;
			}

			index = nameIndex;

			string id = _surfacePlayersNetworkID[ index ] = "playerSurface" + ( index + 1 );

			if( !_registeredPlayers.ContainsKey( senderID ) ) _registeredPlayers.Add( senderID, id );
			else _registeredPlayers[ senderID ] = id;

			if( !_surfacePlayers.ContainsKey( senderID ) ) _surfacePlayers.Add( senderID, id );
			else _surfacePlayers[ senderID ] = id;

			return id;
		}
		else// not guest
		{
			// Named players use their trailing digit minus one, so a name ending in 3 takes slot
			// 2; endings 0 and 6 to 9 throw.
			index = System.Convert.ToInt32( playerName[ playerName.Length - 1 ].ToString() );
			index--;

			if( index < 0 || index >= _surfacePlayersNetworkID.Length )
			{
				throw new System.ArgumentOutOfRangeException( "playerName" );
			}

			// The name itself becomes the player ID, so it needs "Surface" in it to count as a
			// surface player elsewhere.
			_surfacePlayersNetworkID[ index ] = playerName;

			string id = _surfacePlayersNetworkID[ index ];

			if( !_registeredPlayers.ContainsKey( senderID ) ) _registeredPlayers.Add( senderID, id );
			else _registeredPlayers[ senderID ] = id;

			if( !_surfacePlayers.ContainsKey( senderID ) ) _surfacePlayers.Add( senderID, id );
			else _surfacePlayers[ senderID ] = id;

			return id;
		}
	}

	public void UpdateRegisteredPlayerInfo( int senderID, string playerID )
	{
		// Any other sender mapped to this player ID is dropped first, so each player ID has only
		// one sender.
		RemoveDuplicateKeysFromRegisteredPlayers( playerID );

		if( _registeredPlayers.ContainsKey( senderID ) )
		{
			_registeredPlayers[ senderID ] = playerID;
		}
		else
		{
			_registeredPlayers.Add( senderID, playerID );
		}
	}

	private void RemoveDuplicateKeysFromRegisteredPlayers( string match )
	{
		List<int> keys = new List<int>();
		foreach( KeyValuePair<int, string> kvp in _registeredPlayers )
		{
			if( kvp.Value == match )
			{
				keys.Add( kvp.Key );
			}
		}

		for( int i = 0, length = keys.Count; i < length; i++ )
		{
			_registeredPlayers.Remove( keys[ i ] );
		}
	}
	
	public void ResetPlayerPositions()
	{
		_lastLeadCarPosition = 0.0f;
	}

	private void Update()
	{
		// Distances and deaths are updated before LateUpdate rebases the terrain and picks the
		// lead car, so both see this frame's movement.
		UpdateDistanceTravelledByCars();	
	}
	
	private void LateUpdate()
	{		
		UpdateTerrainPositions();
		UpdateLeadCar();
	}

	private int GetNetworkIDForPlayer( string playerID )
	{
		// FirstOrDefault gives a default pair when no sender matches, so the returned ID is 0.
		return _registeredPlayers.FirstOrDefault( n => n.Value == playerID ).Key;
	}

	/// <summary>
	/// Copies the entries into a new dictionary with the same comparer, but both dictionaries share
	/// the same CarVO objects.
	/// </summary>
	public static Dictionary<string, CarVO> CloneDictionaryCloningValues( Dictionary<string, CarVO> original )
	{
		Dictionary<string, CarVO> ret = new Dictionary<string, CarVO>(original.Count, original.Comparer);
		foreach (KeyValuePair<string, CarVO> entry in original)
		{
			ret.Add(entry.Key, entry.Value);
		}
		return ret;
	}

	// Update the distance traveled for each car based on whether its moved since the last frame
	private void UpdateDistanceTravelledByCars()
	{
		// The offscreen list is rebuilt from scratch each frame by CheckIfCarIsOnScreen.
		_offscreenCars.Clear();
		try
		{
			foreach( KeyValuePair<string, CarVO> kvp in _allCars )
			{
				CarVO vo = kvp.Value;

				// A previous position of exactly 0 is treated as unset, so the first frame adds no
				// distance.
				if( vo.previousFramePosition == 0.0f )
					vo.previousFramePosition = vo.transform.position.x;

				// Distance grows by a tenth of the x movement: moving from 20 to 25 adds 0.5, and
				// moving back subtracts.
				vo.distance = vo.distance + ( vo.transform.position.x - vo.previousFramePosition ) / 10.0f;
				// Negative while the car moves forward, because it is previous minus current.
				vo.deltaMovement = vo.previousFramePosition - vo.transform.position.x;
				vo.previousFramePosition = vo.transform.position.x;
				
				if( !CheckIfCarHasDied( ref vo, kvp.Key ) )
				{
					CheckIfCarIsOnScreen( ref vo );
					if( _highscore.SetDistanceTravelled( vo, false ) )
					{
						vo.GotHighscore = true;
					}
					else
					{
						vo.GotHighscore = false;
					}
				}
			}	
		}
		catch
		{
		}

		foreach( KeyValuePair<string, CarVO> kvp in _allCars )
		{
			CarVO vo = kvp.Value;
			// Every live car learns how many cars are currently off screen.
			vo.totalOffScreen = _offscreenCars.Count;
		}
	}
	
	// Checks if the terrain camera needs to be moved back by X amount
	private void UpdateTerrainPositions()
	{
		// Once any car passes x = 50, the whole scene is shifted back once for this frame.
		foreach( KeyValuePair<string, CarVO> kvp in _allCars )
		{
			CarVO vo = kvp.Value;
			if( vo.transform.position.x > 50.0f )
			{
				ResetTerrainPositions();	
				break;
			}
		}
	}

	// returns true/false based on whether the car has died
	private bool CheckIfCarHasDied( ref CarVO vo, string playerID )
	{
		// Determine if it's a dead car
		if( vo.HasDied )
		{
			return true;
		}
		
		// With amountOfDeltaMovementForCarDeath set to 0.01, a frame delta of 0.005 counts as
		// still and adds that frame's time toward timeSpentStillTillDeath.
		if( ( vo.deltaMovement > -_config.amountOfDeltaMovementForCarDeath ) && ( vo.deltaMovement < _config.amountOfDeltaMovementForCarDeath ) )
		{
			vo.timeSpentStill += Time.deltaTime;
			if( vo.timeSpentStill > _config.timeSpentStillTillDeath )
			{
				NotifyCarDied( vo.json, vo.playerID, playerID );
				return true;	
			}
		}
		else
		{
			if( vo.transform.position.y < -25.0f ) // if the car falls off the bottom
			{
				NotifyCarDied( vo.json, vo.playerID, playerID );
				return true;
			}

			// Any real movement resets the stillness timer.
			vo.timeSpentStill = 0.0f;
		}
		
		float distance = Mathf.Abs( ( vo.distance ) - ( vo.LastPositionChecked ) );
		// Every timeToWaitBeforeCarDistanceIsChecked seconds the car must have covered
		// distanceToHaveTravelledBeforeDeath since the last checkpoint; passing moves the
		// checkpoint to now.
		if( Time.time - vo.TimeStampOfLastPositionChecked > _config.timeToWaitBeforeCarDistanceIsChecked )
		{
			if( distance < _config.distanceToHaveTravelledBeforeDeath )
			{
				NotifyCarDied( vo.json, vo.playerID, playerID );
				return true;
			}
			else
			{
				vo.LastPositionChecked = vo.distance;
				vo.TimeStampOfLastPositionChecked = Time.time;
			}
		}
		
		return false;
	}
	
	private void NotifyCarDied( string json, string voID, string playerID )
	{
		// The car is removed before the message goes out, so it has left _allCars by the time the
		// sender is told.
		RemoveCarForPlayer( voID );
		
		// Broadcast back to the original sender you died
		if( PlatformProxy.IsMode( Mode.MuseumProjector ) )
			_network.SendMessageToPlayer( "MessageCarDied", GetNetworkIDForPlayer( playerID ), json );
	}

	/// <summary>
	/// A car is off screen once its x falls more than the camera's half-width plus two renderer
	/// half-extents behind the camera; its offscreenIndex is its 1-based position in the list.
	/// </summary>
	private void CheckIfCarIsOnScreen( ref CarVO vo )
	{
		// determines if the car is on-screen
		vo.onscreen = true;
		
		if( ( vo.transform.position.x ) < ( _terrainCamera.transform.position.x - ( _terrainCameraSize.x ) - ( vo.transform.renderer.bounds.extents.x * 2.0f ) ) )
		{
			// car is off-screen
			if( vo.onscreen ) // the car has just gone off
			{
				if( !_offscreenCars.Contains( vo ) )
				{
					_offscreenCars.Add( vo );
					vo.offscreenIndex = _offscreenCars.Count;
				}
			}
			
			vo.onscreen = false;
		}
		else
		{
			if( !vo.onscreen ) // The car has just come on
			{
				if( _offscreenCars.Contains( vo ) )
				{
					_offscreenCars.Remove( vo );
					vo.offscreenIndex = 0;
				}
			}
			
			vo.onscreen = true;
		}
	}
	
	/// <summary>
	/// Moves the camera back to x = 0 and shifts every live and dead car back by the camera's old
	/// x, so everything keeps its place on screen.
	/// </summary>
	private void ResetTerrainPositions()
	{
		Vector3 pos = _terrainCamera.transform.position;
		float amount = pos.x;
		pos.x = 0.0f;
		_terrainCamera.transform.position = pos;
		
		foreach( KeyValuePair<string, CarVO> kvp in _allCars )
		{
			CarVO vo = kvp.Value;
			CarController carController = vo.transform.parent.GetComponent<CarController>();
			carController.MoveChasisBackWithTerrain( amount );
			// The previous position is shifted too, so the next distance update doesn't see a jump
			// backwards; for example, with the camera at 48, a car at 51 goes to 3 and its
			// previous 50.8 goes to 2.8.
			vo.previousFramePosition = vo.previousFramePosition - amount;
		}

		foreach( KeyValuePair<string, CarVO> kvp in _allDeadCars )
		{
			CarVO vo = kvp.Value;
			if( vo == null )
			{
				_allDeadCars.Remove( kvp.Key );
				break;
			}
			CarController carController = vo.transform.parent.GetComponent<CarController>();
			carController.MoveChasisBackWithTerrain( amount );
			vo.previousFramePosition = vo.previousFramePosition - amount;
		}

		// The saved lead position moves by the same amount, so it stays in the shifted
		// coordinates.
		_lastLeadCarPosition = _lastLeadCarPosition - amount;

		if( EventResetPositions != null ) EventResetPositions( amount );
	}

	/// <summary>
	/// The lead car is the live car with the greatest x above 0; when none is found, the earlier
	/// lead is kept, or with no earlier lead the first live car is taken.
	/// </summary>
	void UpdateLeadCar()
	{
		float distance = 0.0f;
		try
		{
			foreach( KeyValuePair<string, CarVO> kvp in _allCars )
			{
				CarVO vo = kvp.Value;
				if( vo.transform.position.x > distance )
				{
					distance = vo.transform.position.x;
					_leadCar = vo;
				}
			}
		}
		catch
		{
		}

		if( _leadCar != null )
		{
			_lastLeadCarPosition = _leadCar.transform.position.x;
		}
		else if( _allCars.Count > 0 )
		{
			_leadCar = _allCars.First().Value;
		}
	}

	// Colors
	private void SetupColors()
	{
		_playerColors = new List<Color[]>();

		// Surface palettes repeat the secondary colour in both later slots, while mobile palettes
		// use a separate icon colour there.
		Color[] cols = new Color[3];
		cols[ 0 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player1Main );
		cols[ 1 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player1Secondary );
		cols[ 2 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player1Secondary );
		_playerColors.Add( cols );
		
		cols = new Color[3];
		cols[ 0 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player2Main );
		cols[ 1 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player2Secondary );
		cols[ 2 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player2Secondary );
		_playerColors.Add( cols );
		
		cols = new Color[3];
		cols[ 0 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player3Main );
		cols[ 1 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player3Secondary );
		cols[ 2 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player3Secondary );
		_playerColors.Add( cols );
				
		cols = new Color[3];
		cols[ 0 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player4Main );
		cols[ 1 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player4Secondary );
		cols[ 2 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player4Secondary );
		_playerColors.Add( cols );
				
		cols = new Color[3];
		cols[ 0 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player5Main );
		cols[ 1 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player5Secondary );
		cols[ 2 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().player5Secondary );
		_playerColors.Add( cols );
	}
	
	/// <summary>
	/// A surface ID loses its first 13 characters to leave its number, so "playerSurface3" uses
	/// palette 2; numbers above five wrap, so 7 uses palette 1, and 0 is clamped to palette 0.
	/// </summary>
	public Color[] GetColorForPlayerID( string playerID )
	{
		if( IsPlayerOnSurface( playerID ) )
		{
			int index = int.Parse( playerID.Remove( 0, 13 ) );
			index--;

			if( index > _playerColors.Count - 1 )
			{
				int multiplier = index / _playerColors.Count;
				int leftOver = index - ( _playerColors.Count * multiplier );
				index = leftOver;
			}
			index = Mathf.Clamp( index, 0, _playerColors.Count - 1 );

			return _playerColors[ index ];
		}
		else if( PlatformProxy.IsAnyMode( new Mode[] { Mode.SinglePlayer } ) ) // Single player can be a mobile device or a surface device
		{
			if( playerID.Contains( "Mobile" ) )
			{
				return GetMobileColors();
			}
			else
			{
				return _playerColors[ 0 ];
			}
		}
		else
		{
			return GetMobileColors();
		}
	}
	
	private Color[] GetMobileColors()
	{
		// Builds a new array on each call from the current config.
		Color[] cols = new Color[3];
		cols[ 0 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().mobileMain );
		cols[ 1 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().mobileSecondary );
		cols[ 2 ] = Utils.HexToColor( CMSProxy.Instance.GetConfigVO().mobileIcon );

		return cols;
	}
	
	/// <summary>
	/// The check is case sensitive: "playerSurface1" counts as a surface player, while
	/// "PlayerMobile1" and "PlayerMobile1CPU" do not.
	/// </summary>
	private bool IsPlayerOnSurface( string playerID )
	{
		if( playerID.Contains( "Surface" ) )
		{
			return true;
		}
		
		return false;
	}
}
