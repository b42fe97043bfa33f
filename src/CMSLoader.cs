/*
 * Pulls content and config JSON from the content server with blocking requests, stores it as text
 * assets under a Resources/CMS folder, and in the editor turns the content into a generated
 * CMSConstants class of enums. FetchContentJSON downloads both the content and the sheet list,
 * saves them only if both arrived, then passes them to SaveCMSConstantsCSharpFile. FetchConfigJSON
 * splits the config by top-level key into one file per sheet. LoadFromServer and
 * SentNewEntryToServer share the same success test and report failure as an empty string or false.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using MiniJSON;
using UnityEngine;

public static class CMSLoader
{
	/// <summary>
	/// Every endpoint below is built by appending a path and query to this base, so changing it
	/// moves all requests.
	/// </summary>
	public const string SERVER_URL = 								"http://contentpipeline.example";
    public const string SERVER_CONTENT_DOWNLOAD_URL = 				SERVER_URL + "/content/get?id=YOUR_CONTENT_SHEET_ID";
    public const string SERVER_CONTENT_SHEETS_URL = 				SERVER_URL + "/content/sheets?id=YOUR_CONTENT_SHEET_ID";
    public const string SERVER_CONTENT_UPLOAD_URL = 				SERVER_URL + "/content/add";
    public const string SERVER_CONFIG_URL = 						SERVER_URL + "/config/get?id=YOUR_CONFIG_SHEET_ID";

    /// <summary>
    /// Resource names keep the .json part because SaveToResources adds .txt, and Resources.Load
    /// addresses a text asset by its path without the last extension, so "CMS/Content.json" finds
    /// Content.json.txt.
    /// </summary>
    public const string CONTENT_FILENAME = 							"Content.json";
    public const string CONTENT_SHEETS_FILENAME = 					"ContentSheets.json";
    /// <summary>
    /// Appended to Application.dataPath, so the generated class lands in
    /// Assets/Scripts/Framework/CMS/.
    /// </summary>
    public const string CONSTANTS_FOLDER = 							"/Scripts/Framework/CMS/";
    public const string CONSTANTS_NAME = 							"CMSConstants";
    public const string RESOURCES_PATH = 							"CMS/";
    public const string RESOURCES_CONTENT_JSON = 					RESOURCES_PATH + CONTENT_FILENAME;
    public const string RESOURCES_CONTENT_SHEETS_JSON = 			RESOURCES_PATH + CONTENT_SHEETS_FILENAME;

	/******************************************************************
	 * PUBLIC STATIC METHODS
	 *****************************************************************/
	public static string FetchContentJSON()
    {
        // Both requests block the calling thread until finished and return an empty string on
        // failure.
        string contentJson = LoadFromServer(SERVER_CONTENT_DOWNLOAD_URL);
        string contentSheetsJson = LoadFromServer(SERVER_CONTENT_SHEETS_URL);

        // Files are written only when both downloads succeeded, keeping the saved content and
        // sheet list in step; the content string is still returned if only it arrived.
        if (contentJson.Length > 0 && contentSheetsJson.Length > 0)
        {
            SaveToResources(CONTENT_FILENAME, contentJson);
            SaveToResources(CONTENT_SHEETS_FILENAME, contentSheetsJson);

            // Source is generated only in the editor, where Application.dataPath is the project's
            // Assets folder.
            if (Application.isEditor)
            {
                SaveCMSConstantsCSharpFile(contentJson, contentSheetsJson);
            }
        }
        
        return contentJson;
    }

    public static void FetchConfigJSON()
    {
	    string configJson = LoadFromServer(SERVER_CONFIG_URL);

        // Outside the editor the download is made but nothing is stored.
        if (configJson.Length > 0 && Application.isEditor)
        {
            SplitAndSaveToResources(configJson);
        }        
    }

    /// <summary>
    /// Reads the content JSON as language -&gt; (key -&gt; text) and the sheet JSON as name -&gt;
    /// list of sheet names, and gathers the names that become enum members. Keys are merged across
    /// languages in first-seen order without duplicates; for example {en_GB:{A,B}, fr_FR:{B,C}}
    /// yields languages en_GB, fr_FR and keys A, B, C. Worksheets are taken from every list in the
    /// sheet JSON in order.
    /// </summary>
    public static void SaveCMSConstantsCSharpFile(string jsonData, string jsonSheetsData)
    {
        List<string> languages = new List<string>();
        List<string> keys = new List<string>();
        List<string> worksheets = new List<string>();

        // Both payloads must be JSON objects; any other top-level shape leaves the dictionary
        // null.
        Dictionary<string, object> data = Json.Deserialize(jsonData) as Dictionary<string, object>;
        Dictionary<string, object> sheetsData = Json.Deserialize(jsonSheetsData) as Dictionary<string, object>;

        foreach (KeyValuePair<string, object> outerField in data)
        {
            languages.Add(outerField.Key);
            Dictionary<string, object> entries = outerField.Value as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> innerField in entries)
            {
                if (!keys.Contains(innerField.Key))
                {
                    keys.Add(innerField.Key);
                }
            }
        }

        foreach (KeyValuePair<string, object> outerField in sheetsData)
        {
            List<object> sheets = outerField.Value as List<object>;
            foreach (object innerField in sheets)
            {
                worksheets.Add(innerField as string);
            }
        }

        SaveCMSConstantsCSharpFile(languages, keys, worksheets);        
    }

    /// <summary>
    /// Builds the source text for a static CMSConstants class with Language, Worksheet and
    /// ContentKey enums and overwrites CMSConstants.cs with it. Each name is written verbatim as an
    /// enum member, so every language code, sheet name and key must be a valid, unique C#
    /// identifier or the generated file will not compile.
    /// </summary>
    public static void SaveCMSConstantsCSharpFile(List<string> languages, List<string> keys, List<string> worksheets)
    {
        string csharp = string.Empty;
        csharp += "public static class CMSConstants\n";
        csharp += "{\n";
        csharp += 
            "\tpublic enum Language\n" +
            "\t{\n";

        // Enum values follow list order, so the first language in the JSON becomes value 0, the
        // language CMSProxy starts with.
        foreach (string language in languages)
        {
            csharp += "\t\t" + language + ",\n";
        }

        csharp += 
			"\t}\n" +
			"\n" +
            "    public enum Worksheet\n" +
            "    {\n";
        foreach (string sheet in worksheets)
        {
            csharp += "        " + sheet + ",\n";
        }

        // ContentKey opens with none so it takes value 0 and is the default for an unset
        // ContentKey; CMSProxy treats it as no key chosen.
        csharp += 
            "    }\n" +
            "\n" +
			"\tpublic enum ContentKey\n" +
			"\t{\n" +
			"\t\tnone,\n" ;
        foreach (string key in keys)
        {
            csharp += "\t\t" + key + ",\n";
        }

        csharp += 
			"\t}\n";

        csharp += "}\n";
        
        
        // The directory is created first because File.Create throws when the folder is missing;
        // File.Create replaces any existing file.
        byte[] temp = Encoding.UTF8.GetBytes(csharp);
        Directory.CreateDirectory(Application.dataPath + CONSTANTS_FOLDER);
		string newPath = Application.dataPath + CONSTANTS_FOLDER + "CMSConstants.cs";

		FileStream file = File.Create(newPath);
        file.Write(temp, 0, temp.Length);
        file.Close();
    }

    /// <summary>
    /// Writes fileContent as UTF-8 to Resources/CMS/&lt;fileName&gt;.txt, under the Assets folder
    /// in the editor and under persistentDataPath elsewhere, overwriting any earlier copy.
    /// </summary>
    public static void SaveToResources(string fileName, string fileContent)
    {
		string newPath = Application.isEditor ? Application.dataPath : Application.persistentDataPath;
		newPath += "/Resources/" + RESOURCES_PATH;
		Directory.CreateDirectory(newPath);

        byte[] temp = Encoding.UTF8.GetBytes(fileContent);
        string filePath = newPath + fileName + ".txt";

        FileStream file = File.Create(filePath);       
        file.Write(temp, 0, temp.Length);
        file.Close();
    }

    /// <summary>
    /// Expects a JSON object whose top-level keys name config sheets; each value is re-serialised
    /// alone and saved as &lt;key&gt;.json.txt, which CMSProxy.Awake loads as CMS/Config.json and
    /// CMS/Levels.json.
    /// </summary>
    public static void SplitAndSaveToResources(string jsonData)
    {
        Dictionary<string, object> data = Json.Deserialize(jsonData) as Dictionary<string, object>;
        foreach (KeyValuePair<string, object> outerField in data)
        {
            SaveToResources(outerField.Key + ".json", Json.Serialize(outerField.Value));
        }
    }

	/// <summary>
	/// Posts the form to the upload endpoint and blocks until the reply arrives; true means no
	/// transport error and a STATUS header containing 200.
	/// </summary>
	public static bool SentNewEntryToServer(WWWForm newEntryForm)
	{
	    WWW www = new WWW(SERVER_CONTENT_UPLOAD_URL, newEntryForm);

        while (!www.isDone) { }

	    if (www.error != null || !www.responseHeaders["STATUS"].Contains("200"))
	    {
		    Debug.LogError(www.error);
            return false;
	    }

        return true;
	}

	/******************************************************************
	 * PRIVATE STATIC METHODS
	 *****************************************************************/

	private static string LoadFromServer(string path)
    {
	    WWW www = new WWW(path);
		Debug.Log("Loading");
		
	    while (!www.isDone) { }

	    // The STATUS header is read through the indexer, so the response must carry it.
	    if (www.error != null || !www.responseHeaders["STATUS"].Contains("200"))
	    {
		    Debug.LogError(www.error);
            return string.Empty;
	    }

	    Debug.Log(www.text);
	    return www.text;
    }
}
