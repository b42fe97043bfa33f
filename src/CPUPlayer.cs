/*
 * Adds a computer player that keeps queuing ready-made cars: Start decides from the platform mode
 * and playerID whether this player runs at all, registers it with GameEngine and rewrites each car
 * JSON to carry its id. After a first delay, and again four seconds after each of its cars is
 * removed, it queues a random car. Update measures real-time frame rate and, once a car has been
 * asked for, drops players above id 2 when the rate falls below 40.
 */
using UnityEngine;

public class CPUPlayer : MonoBehaviour {

	public int playerID = -1;

	private string _playerID;
	private GameEngine _gameEngine;
	private string[] _cars;

	public float updateInterval = 0.5f;
	
	private float accum = 0; // FPS accumulated over the interval
	private int frames = 0; // Frames drawn over the interval
	private float timeleft; // Left time for current interval
	private float lastTimeReal = 0;
	private bool _isReady;

	void Start() 
	{
		lastTimeReal = Time.realtimeSinceStartup;

		if( PlatformProxy.IsMode(Mode.MuseumProjector) && playerID != -1 )
		{
			Destroy(this);
			return;
		}
		if (PlatformProxy.IsMode(Mode.SinglePlayer))
		{
			if (PlatformProxy.IsSlowPlatform())
			{
				if (playerID > -1)
				{
					Destroy(this);
					return;
				}
			}
			else if (PlatformProxy.IsDevice(Device.Web))
			{
				if (playerID > 2)
				{
					Destroy(this);
					return;
				}
			}
			else
			{
			}
		}

		TextAsset[] carJsons = Resources.LoadAll<TextAsset>("CPUVehicles");

		_cars = new string[carJsons.Length];
		int count = 0;
		_gameEngine = GameObject.FindObjectOfType(typeof(GameEngine)) as GameEngine;
		_gameEngine.EventCarRemoved += CreateNewCar;
		_playerID = _gameEngine.RegisterNewMobilePlayer(playerID);
		foreach (TextAsset textAsset in carJsons) {
			string s = textAsset.text;
			if (s.Contains("PlayerSurface"))
			{
				s = s.Remove(0, 30);
				s = "{\"PlayerID\":[\"" + _playerID + "\"]" + s;
			} else if (s.Contains("PlayerMobile"))
			{
				s = s.Remove(0, 29);
				s = "{\"PlayerID\":[\"" + _playerID + "\"]" + s;
			}
			_cars[count] = s;
			count++;
		}
		int q = playerID;
		// Delays the first car by 3 seconds per id step: id -1 or 1 waits 3 seconds, id 4 waits
		// 12, and any id above 5 waits 15.
		q = Mathf.Clamp (q, 1, 5);

		Invoke("CreateNewCar", q*3);
	}
	
	void Update()
	{
		float realTime = Time.realtimeSinceStartup;
		float realDeltaTime = realTime-lastTimeReal;

		timeleft -= realDeltaTime;
		accum += 1.0f/realDeltaTime;
		++frames;
	
		// Interval ended - check FPS last
		if( timeleft <= 0 )
		{
			// Averages per-frame rates rather than dividing frames by time: frames taking 0.02 and
			// 0.03 seconds average (50 + 33.3) / 2, about 41.7.
			float fps = accum/frames;
			if (fps < 40 && playerID > 2 && _isReady){
				_gameEngine.EventCarRemoved -= CreateNewCar;
				_gameEngine.RemoveCarForPlayer(_playerID);
				Destroy(this);
				return;
			}

			// Interval ended - start new interval
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
		lastTimeReal = realTime;
	}

	void OnDestroy()
	{
		if( _gameEngine != null ){
			_gameEngine.EventCarRemoved -= CreateNewCar;
		}
	}

	private void CreateNewCar()
	{
		_isReady = true;
		CreateNewCar(_playerID);
	}

	private void CreateNewCar(string playerID)
	{
		if( playerID == _playerID || (PlatformProxy.IsMode(Mode.MuseumProjector) && playerID.Contains("CPU")))
		{
			Invoke("AddNewCar", 4);
		}
	}

	private void AddNewCar()
	{
		_gameEngine.AddCarToQueue(_cars[Random.Range(0, _cars.Length)], _playerID, true);
	}
}
