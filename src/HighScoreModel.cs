/*
 * Keeps the best distance for the current leaderboard type and keeps it in step with a web
 * leaderboard. In single-player mode Start restores the record from Storage and clears it when the
 * saved day-of-year is not today. A loop then reloads the server's top entry every five seconds
 * and flushes storage when a local record has changed. SetDistanceTravelled promotes a car to the
 * record and raises EventNewHighscore. CreateEntry and UpdateScore post form requests carrying a
 * hash from Utils.GetHashSha256 over the fields plus a salt, and every reply is parsed with
 * MiniJSON into a dictionary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System;

public class HighScoreModel : MonoBehaviour
{
	public delegate void HighScoreEvent ( int highscore );
	/// <summary>
	/// Raised with the held record after every server load and after every new local record.
	/// </summary>
	public event HighScoreEvent EventNewHighscore;

	private List<CarVO> _createdCarVOS;
	/// <summary>
	/// Set by SetDistanceTravelled; KeepUpdatingHighscore saves and pushes the record on its next
	/// pass, then clears it.
	/// </summary>
	private bool _highscoreChanged = false;
	
	#region URLS

	/// <summary>
	/// Storage keys; their values are only read or written in single-player mode.
	/// </summary>
	private string HIGHSCORE_KEY = "Highscore";
	private string HIGHSCORE_CAR_KEY = "HighscoreCarData";
	private string HIGHSCORE_PLAYER_ID = "HighscorePlayerID";
	private string HIGHSCORE_ID = "HighscoreID";
	private string HIGHSCORE_IS_LOCAL = "HighscoreIsLocal";
	private string DATE_KEY = "DateKey";
	private string URL = "http://leaderboard.example/";

	/// <summary>
	/// Appended to the hashed fields of create and update requests respectively.
	/// </summary>
	private string CREATE_SALT = "CREATE_SALT_PLACEHOLDER";
	private string UPDATE_SALT = "UPDATE_SALT_PLACEHOLDER";
	#endregion

	#region Singleton
	private static HighScoreModel instance;
	private static bool _isQuitting;
	
	/// <summary>
	/// Lazily finds the HighScoreModel in the scene; once quitting has been flagged it stops
	/// searching and can return null.
	/// </summary>
	public static HighScoreModel Instance
	{
		get
		{
			if (instance == null && _isQuitting == false) 
			{
				instance = FindObjectOfType(typeof(HighScoreModel)) as HighScoreModel;
			}
			return instance;
		}
	}
	#endregion
	private int _lastKnownTotalHighscores;

	/// <summary>
	/// Holds the current record; created in Awake so it exists before Start or any caller uses it.
	/// </summary>
	private HighscoreVO _vo;
	private float _lastSavedTimestamp;

	private void Awake()
	{
		_vo = new HighscoreVO();
		ResetToDefaults ();
	}

	void Start ()
	{
		// Only single-player restores a saved record; other modes keep the defaults set in Awake.
		if(PlatformProxy.IsMode(Mode.SinglePlayer))
		{
			_vo.LastKnownHighscore = Storage.Instance.GetInt (HIGHSCORE_KEY, 0);
			_vo.LastKnownCarJson = Storage.Instance.GetString (HIGHSCORE_CAR_KEY, string.Empty);
			_vo.LastKnownPlayerID = Storage.Instance.GetString (HIGHSCORE_PLAYER_ID, string.Empty);
			_vo.LastKnownHighscoreID = Storage.Instance.GetString (HIGHSCORE_ID, string.Empty);
			// The local flag is stored as 1 or 0 and read back as a bool.
			_vo.IsHighscoreLocal = Storage.Instance.GetInt (HIGHSCORE_IS_LOCAL, 0) == 1 ? true : false;
			// Day of year of the last local save, read as 0 when nothing was saved.
			_vo.DateTime = Storage.Instance.GetInt(DATE_KEY, 0);

			// A different day wipes the record and writes the defaults back to Storage. Example:
			// saved day 45, today 46, so the record resets.
			if(!IsSavedDayToday())
			{
				ResetToDefaults();
				SaveLocalData();
				SaveData();
			}

			// Re-raises EventNewHighscore with the loaded value, then pushes it if it is local and
			// has a server id.
			SaveNewHighScore(_vo.LastKnownHighscore);
			UpdateHighscore();
		}

		// Both coroutines run in every mode; the loop also starts a load at once, so two loads
		// begin together.
		StartCoroutine(PullExistingHighscoreFromServer());
		StartCoroutine(KeepUpdatingHighscore());
	}

	public void ForceResetScores()
	{
		// Clears only the in-memory record without touching Storage; the following load refills it
		// if the server has a higher score.
		ResetToDefaults();
		StartCoroutine(PullExistingHighscoreFromServer());
	}

	private bool IsSavedDayToday()
	{
		return _vo.DateTime == DateTime.Today.DayOfYear;
	}

	private void ResetToDefaults()
	{
		_vo.Reset();
	}

	private IEnumerator KeepUpdatingHighscore ()
	{
		// Each pass starts a load without waiting for it, waits five seconds, then saves and
		// pushes a changed record. The loop ends at the first check after quit is flagged.
		while(!_isQuitting)
		{
			StartCoroutine(PullExistingHighscoreFromServer());
			yield return new WaitForSeconds(5);

			if(_highscoreChanged)
			{
				Storage.Instance.Save();
				UpdateHighscore();
				_highscoreChanged = false;
			}
		}
	}

	private void OnApplicationQuit ()
	{
		// Flushes storage and pushes the record before the quit flag is set.
		SaveData ();
		_isQuitting = true;
	}
	private void OnApplicationPause (bool pause)
	{
		// Saves on resume (pause false), not when pausing.
		if(pause == false)
			SaveData ();
	}

	private void SaveData ()
	{
		Storage.Instance.Save ();
		// Starts a server update of the stored record after writing storage.
		UpdateHighscore ();
	}


	/////////////////////////////////////////////////////////////////////////////////
	/// talk to server.
	/////////////////////////////////////////////////////////////////////////////////


	public void CreateEntry ( CarVO vo )
	{
		StartCoroutine(CreateDataToHighScore (vo));
	}

	private IEnumerator CreateDataToHighScore ( CarVO vo )
	{
		// Waits through two end-of-frame points before reading vo.json and posting data, type and
		// hash to /create.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		string type = GetLeaderboardType();

		//Pass the variables to the post script via the form
		WWWForm form = new WWWForm();
		form.AddField("data", vo.json);
		form.AddField("type", type);
		// The hash covers json, then type, then the create salt, joined with no separator.
		form.AddField ("hash", Utils.GetHashSha256(vo.json + type + CREATE_SALT));
		

		//send the request
		WWW www = new WWW(URL + "/create", form);
		yield return www;
		
		if (www.error != null)
		{
			Debug.LogError ("Error downloading: " + www.error);
		}
		else
		{
			var data = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
			// A reply that is not a JSON object with a boolean success throws here and ends the
			// coroutine.
			if( (bool)data["success"] == true )
			{
				// UpdateScore relies on this id; until it arrives, updates for this car are
				// skipped.
				vo.HighScoreID = data["id"].ToString();
			} else {
				Debug.LogError ("Error with create request: " + data["error_message"].ToString());
			}
		}
	}

	public void UpdateScore(CarVO vo)
	{
		// Mathf.RoundToInt rounds halves to even: 123.5 gives 124, 122.5 gives 122.
		int dist = Mathf.RoundToInt(vo.distance);
		StartCoroutine( UpdateHighscoreData(vo.HighScoreID, dist));
	}

	public void UpdateHighscore()
	{
		// Pushes the stored record, not a car's live distance.
		StartCoroutine(UpdateHighscoreData(_vo.LastKnownHighscoreID, _vo.LastKnownHighscore));
	}

	private IEnumerator UpdateHighscoreData(string id, int score)
	{
		// Only converts the score to text and returns the string overload's iterator.
		return UpdateHighscoreData(id, score.ToString ());
	}

	private IEnumerator UpdateHighscoreData(string id, string score)
	{
		// No id means no server entry exists yet, so nothing is sent.
		if(id == null || id == string.Empty)
			yield break;

		// In single-player, a record taken from the server is never written back.
		if(PlatformProxy.IsMode(Mode.SinglePlayer) && !_vo.IsHighscoreLocal)
			yield break;

		string type = GetLeaderboardType();

		//Pass the variables to the post script via the form
		WWWForm form = new WWWForm();
		form.AddField("id", id);
		form.AddField("score", score );
		form.AddField("type", type );
		// Hash order: id, score, type, update salt.
		form.AddField ("hash", Utils.GetHashSha256(id + score + type + UPDATE_SALT));

		//send the request
		WWW www = new WWW(URL + "/update", form);
		yield return www;
		
		if (www.error != null)
		{
			Debug.LogError ("Error downloading: " + www.error);
		} else {
			var data = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
			if( (bool)data["success"] == false )
			{
				if(Debug.isDebugBuild)
				{
					Debug.LogError ("Error with update request: " + data["error_code"].ToString() + ", " + data["error_message"].ToString ());
				}

				// Error code 5 resets the record and creates a new entry from the best car, if
				// that car is still held in memory.
				if(Convert.ToInt32(data["error_code"].ToString()) == 5)
				{
					CarVO vo = _vo.LastKnownCarVO;
					ResetToDefaults();
					// None after a restart: only the best car's json is saved
					if(vo != null)
						CreateEntry(vo);
				}
			}
		}
	}

	private IEnumerator PullExistingHighscoreFromServer()
	{
		// Only the first entry in players is read. Its score replaces the record only when it is
		// strictly higher, and that marks the record as not local.
		WWW www = new WWW ( URL + "/load?type=" + GetLeaderboardType() );
		yield return www;
		
		if (www.error != null)
		{
			Debug.LogError ("Error downloading: " + www.error);
		}
		else
		{
			var data = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
			if( (bool)data["success"] == false)
			{
				Debug.LogError ("Error with load request: " + data["error_message"].ToString ());
			}
			else
			{
				var playerData = ( data["players"] as List<object> );

				if(playerData.Count > 0) //If there is an entry
				{
					Dictionary<string, object> pd = playerData[0] as Dictionary<string, object>;
					// When the entry's data is null, the else branch clears a local single-player
					// record and saves the cleared values.
					if(pd["data"] != null && pd["data"].ToString () != null)
					{
						int score = Convert.ToInt32( pd["score"].ToString () );
					
						// Example: record 80, server 120, so the record becomes 120 with the
						// server's car json and PlayerID. With server 80, nothing changes.
						if(score > _vo.LastKnownHighscore)
						{
							_vo.LastKnownHighscore = score;
							_vo.LastKnownCarJson = pd["data"].ToString ();
							var carData = MiniJSON.Json.Deserialize(_vo.LastKnownCarJson) as Dictionary<string, object>;
							_vo.LastKnownPlayerID = Utils.ConvertObjectToString( carData ["PlayerID"] );
							_vo.IsHighscoreLocal = false;
							// Only the local flag goes to Storage here; score and car json stay in
							// memory.
							Storage.Instance.SetInt(HIGHSCORE_IS_LOCAL, 0);
						}
					
					} else if(PlatformProxy.IsMode(Mode.SinglePlayer) && _vo.IsHighscoreLocal ) {
						ResetToDefaults();
						SaveLocalData();
					}
				}
			}
		}

		// Fires after every load, failed ones included, with whatever record is held.
		if(EventNewHighscore != null) EventNewHighscore(_vo.LastKnownHighscore);
	}
	/////////////////////////////////////////////////////////////////////////////////

	///* Save Highscore data
	///

	public bool SetDistanceTravelled ( CarVO vo , bool forceSave = false)
	{
		// Returns true when this car sets a new record or already holds it. Example: record 100,
		// distance 100.4 rounds to 100, which is not higher, so only forceSave posts it.
		int newHighscore = Mathf.RoundToInt(vo.distance);
		if(newHighscore  > _vo.LastKnownHighscore)
		{
			SetVOData (vo, newHighscore);
			SaveNewHighScore ( newHighscore );
			
			// Saving and the server push happen later in the loop, not here.
			_highscoreChanged = true;
			return true;
		}

		if(forceSave)
		{
			UpdateScore(vo);
		}

		// Reference comparison: true only for the same CarVO object that set the record.
		return vo == _vo.LastKnownCarVO;
	}

	public void SetVOData(CarVO vo, int dist)
	{
		// Makes the car the in-memory record holder and marks it local. Its HighScoreID can still
		// be empty if the create reply has not arrived, and then updates are skipped.
		_vo.LastKnownCarJson = vo.json;
		_vo.LastKnownPlayerID = vo.playerID;
		_vo.LastKnownHighscore = dist;
		_vo.LastKnownHighscoreID = vo.HighScoreID;
		_vo.LastKnownCarVO = vo;
		_vo.IsHighscoreLocal = true;
		_vo.LastKnownHighscoreID = vo.HighScoreID;
	}

	private void SaveNewHighScore (int newDistance)
	{
		// Persists first, then raises EventNewHighscore with the stored record.
		SaveLocalData ();

		if(EventNewHighscore != null) EventNewHighscore(_vo.LastKnownHighscore);
	}

	private void SaveLocalData()
	{
		// Writes nothing outside single-player. In single-player it stamps today's day and sets
		// the local flag to 1 on every call.
		if(PlatformProxy.IsMode(Mode.SinglePlayer))
		{
			Storage.Instance.SetInt (HIGHSCORE_KEY, _vo.LastKnownHighscore);
			Storage.Instance.SetString (HIGHSCORE_CAR_KEY, _vo.LastKnownCarJson);
			Storage.Instance.SetString (HIGHSCORE_PLAYER_ID, _vo.LastKnownPlayerID);
			Storage.Instance.SetString (HIGHSCORE_ID, _vo.LastKnownHighscoreID);
			Storage.Instance.SetInt (HIGHSCORE_IS_LOCAL, 1);
			Storage.Instance.SetInt(DATE_KEY, DateTime.Today.DayOfYear);
		}
	}

	public int GetHighscore ()
	{
		return _vo.LastKnownHighscore;
	}

	public string GetHighscoreCarData ()
	{
		return _vo.LastKnownCarJson;
	}

	public string GetHighscorePlayerID ()
	{
		return _vo.LastKnownPlayerID;
	}

	private string GetLeaderboardType()
	{
		// Gives "single" in single-player mode and "multi" otherwise, which selects the server
		// board for every request.
		return PlatformProxy.IsAnyMode(new Mode[]{Mode.SinglePlayer}) ? "single" : "multi";
	}
}
