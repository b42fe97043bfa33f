/*
 * Keeps the localised content and parsed config in memory and serves text by content key and
 * language. Awake fills both from the bundled CMS resources; RefreshContentDuringRuntime replaces
 * them from downloads via CMSLoaderRuntime, whose events feed LoadContentFromJSON and
 * LoadConfigFromJSON, which in turn raise this class's own events. Config sheets become typed
 * objects through a reflection-based loader that maps JSON properties onto public fields.
 * CMSTextSwapper listens to the language events and rewrites a tk2d text mesh with the current
 * string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MiniJSON;
using UnityEngine;

public class CMSProxy : MonoBehaviour 
{
    public delegate void ContentEvent(CMSProxy sender, CMSConstants.Language language);
    public event ContentEvent OnLanguageDataLoaded = delegate { };
    public event ContentEvent OnLanguageChanged = delegate { };

	public delegate void ConfigEvent(CMSProxy sender);
	public event ConfigEvent OnConfigDataLoaded = delegate { };

	/// <summary>
	/// Placeholder names mapped to raw colour digits; each [color-&lt;name&gt;] tag becomes ^c plus
	/// four digits or ^C plus eight, so [color-black] becomes ^C492d06ff.
	/// </summary>
	public static readonly Dictionary<string, string> COLORS = new Dictionary<string, string>
	{
		{ "default", "ffff" },
		{ "black", "492d06ff" }
	};

	/// <summary>
	/// Found by scene search on first access and cached; returns null while no CMSProxy is in the
	/// scene, searching again on the next call.
	/// </summary>
	public static CMSProxy Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof (CMSProxy)) as CMSProxy;
			}
			return instance;
		}
	}
	
	private IDictionary _deserialisedContentJSON;
    private AllConfigSheets _allConfigSheets;
    /// <summary>
    /// Index into CMSConstants.Language, cast back on read; 0 is the first generated language.
    /// </summary>
    private int _currentLanguage;
    /// <summary>
    /// Filled lazily by KeyExists with the ContentKey names.
    /// </summary>
    private string[] _contentIDs;
    private CMSLoaderRuntime _cmsLoaderRuntime;

	private static CMSProxy instance;

    /// <summary>
    /// The bundled Content, Config and Levels resources must exist, because ToString is called on
    /// each loaded asset. Colors is not loaded here, only by LoadConfigFromJSON.
    /// </summary>
    private void Awake()
    {
		_cmsLoaderRuntime = GetComponent<CMSLoaderRuntime>();

        LoadContentFromJSON(Resources.Load("CMS/Content.json").ToString());

        _allConfigSheets = new AllConfigSheets();
        _allConfigSheets.Config = LoadFromJSON<ConfigVO>(Resources.Load("CMS/Config.json").ToString());
        _allConfigSheets.Levels = LoadListFromJSON<LevelVO>(Resources.Load("CMS/Levels.json").ToString());
	}

    /// <summary>
    /// On success both language events fire with the current language so listeners redraw; empty
    /// input logs and leaves the old data in place.
    /// </summary>
    private void LoadContentFromJSON(string jsonData)
    {
        if (string.IsNullOrEmpty(jsonData))
       
	    {
		    Debug.LogError("Could not load JSON data");
            return;
	    }

		_deserialisedContentJSON = Json.Deserialize(jsonData) as IDictionary;
		OnLanguageDataLoaded(this, GetCurrentLanguage());
		OnLanguageChanged(this, GetCurrentLanguage());
    }

    /// <summary>
    /// Expects a JSON object keyed by sheet name; each known sheet is re-serialised and parsed into
    /// its typed form, unknown keys are ignored, and sheets absent from the payload keep their
    /// previous values.
    /// </summary>
    private void LoadConfigFromJSON(string jsonData)
	{
		if (string.IsNullOrEmpty(jsonData))
		{
			Debug.LogError("Could not load JSON data");
			return;
		}

		Dictionary<string, object> data = Json.Deserialize(jsonData) as Dictionary<string, object>;
		foreach (KeyValuePair<string, object> outerField in data)
		{
			string obj = Json.Serialize(outerField.Value);
			switch (outerField.Key)
			{
				case "Config":
					_allConfigSheets.Config = LoadFromJSON<ConfigVO>(obj);
					break;
				case "Levels":
					_allConfigSheets.Levels = LoadListFromJSON<LevelVO>(obj);
					break;
				case "Colors":
					_allConfigSheets.Colors = LoadListFromJSON<ColorsVO>(obj);
					break;
				default:
					break;
			}
		}

        OnConfigDataLoaded(this);
	}

    /// <summary>
    /// Counts the generated enum's names, so it matches the languages present when CMSConstants was
    /// last generated.
    /// </summary>
    private int GetNumberOfLanguages()
    {
	    return Enum.GetNames(typeof (CMSConstants.Language)).Length;
    }

    private IDictionary GetDictionaryForLanguage(CMSConstants.Language language)
    {
	    if (_deserialisedContentJSON == null)
	    {
		    Debug.LogError("Can't access JSON field data because JSON file was not serialized");
            return null;
	    }

	    // The language's enum name is the top-level key of the content JSON; a missing key yields
	    // null, which callers log.
	    return (IDictionary) _deserialisedContentJSON[language.ToString()];
    }

	/// <summary>
	/// The web player does nothing. In play mode downloads run through CMSLoaderRuntime on the same
	/// GameObject, and removing each handler before adding it keeps repeated calls from subscribing
	/// twice. In edit mode the blocking CMSLoader fetch rewrites the files and generated class
	/// without reloading this object.
	/// </summary>
	public void RefreshContentDuringRuntime()
	{
		if (Application.isWebPlayer)
		{
			return;
		}
	    if (Application.isPlaying)
	    {
		    if (_cmsLoaderRuntime == null)
		    {
			    _cmsLoaderRuntime = GetComponent<CMSLoaderRuntime>();
		    }

            _cmsLoaderRuntime.OnContentDownloaded -= HandleOnContentDownloaded;
            _cmsLoaderRuntime.OnContentDownloaded += HandleOnContentDownloaded;
            _cmsLoaderRuntime.FetchContentJSON();

            _cmsLoaderRuntime.OnConfigDownloaded -= HandleOnConfigDownloaded;
            _cmsLoaderRuntime.OnConfigDownloaded += HandleOnConfigDownloaded;
            _cmsLoaderRuntime.FetchConfigJSON();
	    }
	    else
	    {
		    CMSLoader.FetchContentJSON();
	    }
	}

    public AllConfigSheets GetAllConfigSheetsVOs()
    {
        return _allConfigSheets;
    }

    public ConfigVO GetConfigVO()
    {
        return _allConfigSheets.Config;
    }

    /// <summary>
    /// Colors is filled only by LoadConfigFromJSON, so this needs a downloaded config with at least
    /// one Colors row.
    /// </summary>
    public ColorsVO GetColorsVO()
    {
        return _allConfigSheets.Colors[0];
    }

    public List<LevelVO> GetLevels()
    {
        return _allConfigSheets.Levels;
    }

    /// <summary>
    /// Cycles through the languages and wraps; with three languages, index 2 becomes 0.
    /// </summary>
    public void NextLanguage()
    {
		_currentLanguage++;

	    if (_currentLanguage >= GetNumberOfLanguages())
		{
			_currentLanguage = 0;
		}

        OnLanguageChanged(this, GetCurrentLanguage());
	}

    private void HandleOnContentDownloaded(string jsonData)
    {
        if (!string.IsNullOrEmpty(jsonData))
        {
            LoadContentFromJSON(jsonData);
        }
        else
        {
            Debug.LogError("Content data returned from CMS Loader was empty or null");
        }
    }

    private void HandleOnConfigDownloaded(string jsonData)
    {
        if (!string.IsNullOrEmpty(jsonData))
        {
            LoadConfigFromJSON(jsonData);
        }
        else
        {
            Debug.LogError("Config data returned from CMS Loader was empty or null");
        }
    }

    public CMSConstants.Language GetCurrentLanguage()
    {
		return (CMSConstants.Language) _currentLanguage;
	}

    /// <summary>
    /// Unlike NextLanguage this raises no event, so listeners keep showing the old language until
    /// they refresh.
    /// </summary>
    public void SetCurrentLanguage(CMSConstants.Language newCurrentLanguage)
    {
		_currentLanguage = (int) newCurrentLanguage;
	}

    /// <summary>
    /// Works without an instance by reloading and parsing the bundled content on every call, and
    /// always reads en_GB. A key outside ContentKey gives "! MISSING !", none gives a fixed notice,
    /// parse or lookup failures give "CMSError", otherwise the text comes back with colour tags
    /// replaced.
    /// </summary>
    public static string GetLocalisedStringStatic(string key)
	{
		string str = "! MISSING !";

		if (KeyExistsStatic(key))
        {
            str = string.Empty;

	        if (key == "none")
	        {
		        return "CMS ID set to none";
	        }

            string json = Resources.Load(CMSLoader.RESOURCES_CONTENT_JSON).ToString();
            IDictionary deserialised = Json.Deserialize(json) as IDictionary;
            if (deserialised == null)
            {
                Debug.LogError("Can't access JSON field data because JSON file was not serialized");
                return "CMSError";
            }

            IDictionary dictionary = (IDictionary) deserialised[CMSConstants.Language.en_GB.ToString()];
            if (dictionary == null)
            {
                Debug.LogError("Can't access JSON data because JSON field '" + CMSConstants.Language.en_GB +
                               "' could not be found");
                return "CMSError";
            }

            object currentString = dictionary[key];
            if (currentString == null)
            {
                Debug.LogError("Object returned for key '" + key + "' and language '" + CMSConstants.Language.en_GB +
                               "' is null. Maybe the spreadsheet is missing this language or that key has not been translated?");
                return "CMSError";
            }

            str = currentString.ToString();
            if (str == null)
            {
                Debug.LogError("Could not find text for key '" + key);
                str = "! MISSING !";
            }

			foreach(KeyValuePair<string, string> c in COLORS)
			{
				// Work out whether the color in raw format was four or eight digits
				string digits = c.Value;
				digits = digits.Length > 4 ? "^C" + digits : "^c" + digits;


				// Replace the placeholder color text in the localised string with formatted color value
				str = str.Replace("[color-" + c.Key + "]", digits);
			}

			
		}
		else
		{
			Debug.LogError("The supplied key '" + key + "' does not exist in the content spreadsheet.");
		}

		return str;
	}

	/// <summary>
	/// The name must match a ContentKey member exactly, since the check compares enum names
	/// case-sensitively; "none" passes it and then returns "! MISSING !" from the enum overload.
	/// </summary>
	public string GetLocalisedString(string key)
	{
		string str = "! MISSING !";

        if (KeyExists(key))
	    {
            CMSConstants.ContentKey id = (CMSConstants.ContentKey)Enum.Parse(typeof(CMSConstants.ContentKey), key);
            str = GetLocalisedString(id);
		}
		else
		{
			Debug.LogError("The supplied key '" + key + "' does not exist in the content spreadsheet.");
		}

		return str;
	}
    
    public string GetLocalisedString(CMSConstants.ContentKey key)
    {
		return GetLocalisedString(key, (CMSConstants.Language) _currentLanguage);
	}

    /// <summary>
    /// Each failure logs and returns "! MISSING !", so a caller never receives null; success passes
    /// through colour formatting.
    /// </summary>
    public string GetLocalisedString(CMSConstants.ContentKey key, CMSConstants.Language language)
    {
		if (key == CMSConstants.ContentKey.none)
		{
			Debug.LogError("Key is still set to the default value of CMSConstants.ContentKey.none.");
		    return "! MISSING !";
		}

        IDictionary dictionary = GetDictionaryForLanguage(language);
		if (dictionary == null)
		{
			Debug.LogError("Can't access JSON data because JSON field '" + language + "' could not be found");
		    return "! MISSING !";
		}

        object currentString = dictionary[key.ToString()];
		if (currentString == null)
		{
			Debug.LogError("Object returned for key '" + key + "' and language '" + language + "' is null. Maybe the spreadsheet is missing this language or that key has not been translated?");
			return "! MISSING !";
		}

	    string newString = currentString.ToString();
		if (newString == null)
		{
			Debug.LogError("Could not find text for key '" + key);
		    return "! MISSING !";
		}

        return ParseStringColourFormatting(newString);
	}

    public bool KeyExists(string key)
    {
        if (_contentIDs == null)
        {
            _contentIDs = Enum.GetNames(typeof(CMSConstants.ContentKey));
        }

        return Array.Exists(_contentIDs, element => element == key);
    }

	public static bool KeyExistsStatic(string key)
	{
		string[] contentIDs = Enum.GetNames(typeof(CMSConstants.ContentKey));
		return Array.Exists(contentIDs, element => element == key);
	}

	/// <summary>
	/// Replaces every [color-&lt;name&gt;] tag whose name is in COLORS; other tags are left as they
	/// are.
	/// </summary>
	public string ParseStringColourFormatting(string content)
	{
		foreach(KeyValuePair<string, string> c in COLORS)
		{
			// Work out whether the color in raw format was four or eight digits
			string digits = c.Value;
			digits = digits.Length > 4 ? "^C" + digits : "^c" + digits;


			// Replace the placeholder color text in the localised string with formatted color value
			content = content.Replace("[color-" + c.Key + "]", digits);
		}

		return content;
	}

	/// <summary>
	/// Takes the first row of a sheet; an empty list fails at index 0.
	/// </summary>
	T LoadFromJSON<T>(string jsonData) where T : new()
    {
        return LoadListFromJSON<T>(jsonData)[0];
    }

    /// <summary>
    /// Parses a JSON array of objects into instances of T, copying each property onto the public
    /// field of the same name through reflection; properties with no matching field are skipped.
    /// Values go through Enum.Parse for enum types or Convert.ChangeType otherwise.
    /// </summary>
    List<T> LoadListFromJSON<T>(string jsonData) where T : new()
    {
        List<T> outList = new List<T>();

        List<object> list = Json.Deserialize(jsonData) as List<object>;

        foreach (Dictionary<string, object> obj in list)
        {
            // For a reference type default is null, so a new instance is made; a value type keeps
            // its zeroed default.
            T item = default(T);

            if (item != null)
            {
                item = default(T);
            }
            else
            {
                item = new T();
            }

            foreach (KeyValuePair<string, object> field in obj)
            {
                string key = field.Key;
                object value = field.Value;

                string fieldName = null;
                // A key like Costs[Gold] addresses one entry of a dictionary field: startIndex is
                // 5, Substring(6, 11 - 7) gives Gold as the entry key, and the field name becomes
                // Costs.
                if (key.Contains("[") && key.EndsWith("]"))
                {
                    int startIndex = key.IndexOf('[');
                    int endIndex = key.Length;
                    fieldName = key.Substring(startIndex + 1, endIndex - (startIndex + 2));
                    key = key.Substring(0, startIndex);
                }

                FieldInfo fieldInfo = item.GetType().GetField(key);
                if (fieldInfo != null)
                {
                    Type t = fieldInfo.FieldType;

                    Type[] interfaces = t.GetInterfaces();
                    // Entries are added through Add on the field's current value, so T must
                    // already create the dictionary in its instance.
                    if (interfaces.ToList().Contains(typeof (IDictionary)) && fieldName != null)
                    {
                        // Generic arguments 0 and 1 are taken as key and value types, so the field
                        // must be a two-argument generic dictionary type.
                        Type[] subTypes = t.GetGenericArguments();
                        Type subTypeKey = subTypes[0];
                        Type subTypeValue = subTypes[1];

                        bool keyIsEnum = subTypeKey.IsEnum;
                        bool valueIsEnum = subTypeValue.IsEnum;

                        object dicKey = keyIsEnum
                                          ? Enum.Parse(subTypeKey, fieldName)
                                          : Convert.ChangeType(fieldName, subTypeKey, null);

                        object dicValue = valueIsEnum
                                              ? Enum.Parse(subTypeValue, value.ToString())
                                              : Convert.ChangeType(value, subTypeValue);

                        MethodInfo addInfo = t.GetMethod("Add");
                        addInfo.Invoke(fieldInfo.GetValue(item), new object[] {dicKey, dicValue});
                    }
                    else
                    {
                        bool valueIsEnum = t.IsEnum;
                        fieldInfo.SetValue(item, valueIsEnum ? Enum.Parse(t, value.ToString()) : Convert.ChangeType(value, t));
                    }
                }            
            }
            outList.Add(item);
        }
        return outList;
    }
}

[RequireComponent(typeof(tk2dTextMesh))]
public class CMSTextSwapper : MonoBehaviour
{
    /// <summary>
    /// Name of a ContentKey member, looked up through the string overload of GetLocalisedString.
    /// </summary>
    public string ContentID;
    public int ContentIDIndex;
    
    private tk2dTextMesh _textMesh;
    
    private void Awake()
    {
        _textMesh = GetComponent<tk2dTextMesh>();
    }

    /// <summary>
    /// By Start the scene's Awake calls have run, so CMSProxy already holds content; the direct
    /// call shows text before any event fires.
    /// </summary>
    private void Start()
    {
        CMSProxy.Instance.OnLanguageChanged += HandleTextUpdated;
        CMSProxy.Instance.OnLanguageDataLoaded += HandleTextUpdated;
        HandleTextUpdated(CMSProxy.Instance, CMSProxy.Instance.GetCurrentLanguage());
    }

    private void OnDestroy()
    {
        if (CMSProxy.Instance != null)
        {
            CMSProxy.Instance.OnLanguageChanged -= HandleTextUpdated;
            CMSProxy.Instance.OnLanguageDataLoaded -= HandleTextUpdated;
        }
    }

    public void SetText(CMSConstants.ContentKey contentID)
    {
        ContentID = contentID.ToString();
        HandleTextUpdated(CMSProxy.Instance, CMSProxy.Instance.GetCurrentLanguage());
    }
    
    /// <summary>
    /// maxChars is set to the new text's length before Commit so the mesh has room for every
    /// character.
    /// </summary>
    private void HandleTextUpdated(CMSProxy sender, CMSConstants.Language language)
    {
        _textMesh.text = sender.GetLocalisedString(ContentID);
        _textMesh.maxChars = _textMesh.text.Length;
        _textMesh.Commit();
    }
}
