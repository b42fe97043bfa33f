/*
 * Keeps a string-keyed dictionary in memory and stores it as one JSON string under a single
 * PlayerPrefs key. Load runs in Awake and Save runs when the app pauses, so Set and Delete calls
 * change only memory until then. Instance finds an existing Storage or creates a GameObject
 * holding one.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class Storage : MonoBehaviour {
	private string PRELOADED_GENERIC_SAVE_KEY = "PreloadedSaveKey";
	private Dictionary<string, object> _saveFile;
	private static Storage _instance;
	public static Storage Instance{
		get{
			if (_instance == null) {
				_instance = FindObjectOfType( typeof(Storage)) as Storage;
				
				if (_instance == null) {
					_instance = new GameObject("Storage").AddComponent<Storage>();
				}
			}
			return _instance;
		}
	}

	void Awake()
	{
		Load();
	}

	void OnApplicationPause(bool pause) 
	{

		if (pause) {
			Save();
		}
		
	}
	
	public void Save()
	{
		string jsonFile = Json.Serialize(_saveFile);
		PlayerPrefs.SetString(PRELOADED_GENERIC_SAVE_KEY, jsonFile);
		PlayerPrefs.Save ();
	}

	public void Load()
	{
		_saveFile = new Dictionary<string, object>();
		string savedJson = string.Empty;
		
		savedJson = PlayerPrefs.GetString(PRELOADED_GENERIC_SAVE_KEY, string.Empty); 
		
		FinishedLoadingFile (savedJson);
	}

	void FinishedLoadingFile (string message)
	{
		// A missing PlayerPrefs key returns the default, and the text "null" also counts as no
		// save; either case starts an empty dictionary.
		if (message != "null" && message != string.Empty) {
			_saveFile = Json.Deserialize(message) as Dictionary<string, object>;
		} else {
			_saveFile = new Dictionary<string, object>();
		}
	}
	
		/// <summary>
		/// Clears only the in-memory copy; PlayerPrefs keeps the old JSON until the next Save.
		/// </summary>
		public void DeleteAll()
	{
		_saveFile.Clear ();
	}
	
	public void DeleteKey(string key)
	{
		if(_saveFile == null) { Debug.LogWarning("Storage not ready"); return; }
		
		if(_saveFile.ContainsKey(key)) {
			_saveFile.Remove(key);
		}
	}

	
	public float GetFloat(string key, float defaultValue = 0.0f)
	{
		float val;
		// Values are kept as strings, so the getters parse ToString() and fall back to the default
		// when the key is absent or parsing fails; e.g. a stored "abc" returns defaultValue.
		if(_saveFile.ContainsKey(key) && float.TryParse(_saveFile[key].ToString (), out val)) {
			return val;
		}
		
		val = defaultValue;
		return val;
	}
	
	public int GetInt(string key, int defaultValue = 0)
	{
		int val;
		if(_saveFile != null && _saveFile.ContainsKey(key) && int.TryParse(_saveFile[key].ToString (), out val)) {
			return val;
		}
		
		val = defaultValue;
		return val;
	}
	
	public string GetString(string key, string defaultValue = "")
	{
		string val = defaultValue;
		if(_saveFile.ContainsKey(key) && _saveFile[key] != null) {
			val = _saveFile[key].ToString ();
			if(val == null) {
				val = defaultValue;
			}
		}
		
		return val;
	}
	
	public bool HasKey(string key)
	{
		bool hasKey = false;
		
		// Returns false with a warning if Load has not run yet.
		if(_saveFile == null) { Debug.LogWarning("Storage not ready"); return false; }

		if(_saveFile.ContainsKey(key)) {
			hasKey = true;
		}
		return hasKey;
	}
	
	/// <summary>
	/// An existing key is overwritten; numbers are kept as their ToString text, which GetFloat and
	/// GetInt parse back.
	/// </summary>
	public void SetFloat(string key, float value)
	{
		if(_saveFile.ContainsKey(key)) {
			_saveFile[key] = value.ToString ();
		}else{
			_saveFile.Add (key, value.ToString());
		}
	}
	
	public void SetInt(string key, int value)
	{
		if(_saveFile.ContainsKey(key)) {
			_saveFile[key] = value.ToString ();
		}else{
			_saveFile.Add (key, value.ToString());
		}
	}
	
	public void SetString(string key, string value)
	{
		if(_saveFile.ContainsKey(key)) {
			_saveFile[key] = value;
		}else{
			_saveFile.Add (key, value);
		}
	}
	
}
