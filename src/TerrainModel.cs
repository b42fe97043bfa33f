/*
 * Turns car data that arrives over the network into built cars. HandleEventMessageData stores a
 * sender's car json on MessageCreateCar and acknowledges it. A later MessageLaunched from the same
 * sender passes that json and its PlayerID to the game engine's queue and drops the json. The
 * engine's EventBuildNextCar calls BuildCarFromData, which asks CarFactory for a physics car. Once
 * the car is built, its chassis gets a z from 0 to 10 and EventCarCreated fires.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainModel : MonoBehaviour
{
	public delegate void TerrainModelEvent( GameObject go );
	public event TerrainModelEvent EventCarCreated;

	private CarFactory _carFactory;
	private SmartFoxConnection _network;
	private GameEngine _gameEngine;

	/// <summary>
	/// Pending car json per sender ID; each sender has one slot, so a newer create overwrites an
	/// older one.
	/// </summary>
	Dictionary<int, string> _json;
	/// <summary>
	/// Cycles through 0 to 10 so successive chassis sit at different depths.
	/// </summary>
	int _zIndex;

	private void Awake ()
	{
		_json = new Dictionary<int, string>();
		_network = FindObjectOfType(typeof(SmartFoxConnection)) as SmartFoxConnection;
		_network.EventMessage += HandleNetworkMessageReceived;
		_network.EventMessageData += HandleEventMessageData;
		Setup ();
	}

	private void Setup()
	{
		_carFactory = FindObjectOfType<CarFactory>();
		_gameEngine = FindObjectOfType( typeof (GameEngine)) as GameEngine;
		// Unsubscribing first means repeated Setup calls leave a single subscription.
		_gameEngine.EventBuildNextCar -= BuildCarFromData;
		_gameEngine.EventBuildNextCar += BuildCarFromData;
	}

	private void OnDestroy()
	{
		_network.EventMessage -= HandleNetworkMessageReceived;
		_network.EventMessageData -= HandleEventMessageData;
	}
	
	public void BuildCarFromData ( string carData )
	{
		// Runs Setup again if the factory was not found in Awake.
		if(_carFactory == null)
			Setup();
		
		_carFactory.BuildCar (carData, CarFinishedBuilding, true);
	}
	
	private void CarFinishedBuilding ( GameObject car )
	{
		Transform chasis= car.transform.FindChild ("Chasis").transform;
		Vector3 pos = chasis.position;
		pos.z = _zIndex;
		chasis.position = pos;
		_zIndex ++;

		// Example: after a car is placed at z 10, _zIndex becomes 11 and wraps to 0, so eleven
		// cars use z 0 to 10.
		if(_zIndex > 10)
		{
			_zIndex = 0;
		}

		if(EventCarCreated != null)EventCarCreated(car);
	}

	private void HandleNetworkMessageReceived (string message, int senderID)
	{
		if(message.Equals ("MessageLaunched"))
		{
			string carJson;
			// A launch with no stored json is ignored.
			if(!_json.TryGetValue(senderID, out carJson))
				return;

			string playerID = string.Empty;
			Dictionary<string, object> d = MiniJSON.Json.Deserialize (carJson) as Dictionary<string, object>;
			// The json must carry a PlayerID key; its value identifies the player to the engine.
			playerID = Utils.ConvertObjectToString(d["PlayerID"]);

			_gameEngine.UpdateRegisteredPlayerInfo(senderID, playerID);
			_gameEngine.AddCarToQueue(carJson, playerID, false);
			_json.Remove(senderID);

		} else if (message.Equals ("RegisterNewSurfacePlayer"))
		{
			// The reply carries the engine's registration result as its payload.
			_network.SendMessageToPlayer("MessageRegisteredNewPlayer", senderID, _gameEngine.RegisterNewSurfacePlayer (
				senderID, _network.GetPlayerNameForID (senderID)));

		}
		else if (message.Equals ("RegisterNewMobilePlayer"))
		{
			_network.SendMessageToPlayer("MessageRegisteredNewPlayer", senderID, _gameEngine.RegisterNewMobilePlayer (senderID));
		}
		else if (message.Equals ("MessageRemoveCar"))
		{
			_gameEngine.RemoveCarForSender (senderID);
		}
	}

	private void HandleEventMessageData (string msg, int ID, string data)
	{
		if(msg.Equals ("MessageCreateCar"))
		{
			// Acknowledges before storing; a repeat create from the same ID replaces the stored
			// json.
			_network.SendMessageToPlayer("MessageRecieved", ID);
			_json[ID] = data;
		} else if(msg.Equals ("MessageCancelLastCarSent")) {
			if(_json.ContainsKey (ID))
				_json.Remove(ID);
		}
	}
}
