/*
 * Runs the same downloads as CMSLoader without blocking, as coroutines that poll the request once
 * per frame, and hands results back through OnContentDownloaded and OnConfigDownloaded. Content
 * arrives first; in the editor it is saved and starts a second download of the sheet list, whose
 * handler regenerates CMSConstants from the cached content. The three string fields carry the
 * latest payloads between these steps. Events fire only when a download succeeds.
 */
using System.Collections;
using MiniJSON;
using UnityEngine;

public class CMSLoaderRuntime : MonoBehaviour
{
	public delegate void ContentDownloadEvent(string jsonData);
	/// <summary>
	/// Starting with an empty delegate lets the handlers invoke the events without a null check
	/// when nobody subscribed.
	/// </summary>
	public event ContentDownloadEvent OnContentDownloaded = delegate { };
    public event ContentDownloadEvent OnConfigDownloaded = delegate { };

    private string _jsonDataContent;
    private string _jsonDataContentSheets;
    private string _jsonDataConfig;

	public void FetchContentJSON()
    {
	    // The bundled copies are loaded first so the fields hold usable data even if the download
	    // fails.
	    _jsonDataContent = Resources.Load("CMS/Content.json").ToString();
	    _jsonDataContentSheets = Resources.Load("CMS/ContentSheets.json").ToString();

		StartCoroutine(LoadFromServer(CMSLoader.SERVER_CONTENT_DOWNLOAD_URL, _jsonDataContent, DataType.Content));
    }

    public void FetchConfigJSON()
    {
        _jsonDataConfig = string.Empty;

		StartCoroutine(LoadFromServer(CMSLoader.SERVER_CONFIG_URL, _jsonDataConfig, DataType.Config));
    }

    private void ContentDataReceived(string jsonDataContent)
    {
        if (string.IsNullOrEmpty(jsonDataContent))
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("No Data received from server while refreshing data");
            }
        }
        else
        {
            if (Application.isEditor)
            {
                CMSLoader.SaveToResources(CMSLoader.CONTENT_FILENAME, jsonDataContent);
                // Sheets are fetched only after content has been saved, so
                // ContentSheetDataReceived can pair them with _jsonDataContent.
                StartCoroutine(LoadFromServer(CMSLoader.SERVER_CONTENT_SHEETS_URL, _jsonDataContentSheets, DataType.Sheets));
	        }

	        OnContentDownloaded(jsonDataContent);
        }
    }

    private void ContentSheetDataReceived(string jsonDataContentSheets)
    {
        if (string.IsNullOrEmpty(jsonDataContentSheets))
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("No Data received from server while refreshing data");
            }
        }
        else
        {
            if (Application.isEditor)
            {
                CMSLoader.SaveCMSConstantsCSharpFile(_jsonDataContent, jsonDataContentSheets);
	        }
        }
    }

    private void ConfigDataReceived(string jsonData)
    {
        if (string.IsNullOrEmpty(jsonData))
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("No Data received from server while refreshing data");
            }
        }
        else
        {
            if (Application.isEditor)
            {
                CMSLoader.SplitAndSaveToResources(jsonData);
	        }

            OnConfigDownloaded(jsonData);
        }
    }

    /// <summary>
    /// A missing STATUS header or one without 200 counts as failure; the server's ERROR header is
    /// logged when present, and no handler runs, so no event is raised.
    /// </summary>
    private IEnumerator LoadFromServer(string path, string jsonData, DataType type)
    {
	    WWW www = new WWW(path);

		while (!www.isDone)
		{
			yield return null;
		}

		if (!www.responseHeaders.ContainsKey("STATUS") || !www.responseHeaders["STATUS"].Contains("200"))
	    {
		    if (www.responseHeaders.ContainsKey("ERROR"))
		    {
			    Debug.LogError(www.responseHeaders["ERROR"]);
		    }
		    else
		    {
                Debug.LogError("COULDNT REFRESH CONTENT, PROBABLY NO INTERNET CONNECTION");
		    }
	    }
	    else
	    {        
	        jsonData = www.text;

            // type picks which field is updated and which handler runs.
            if (type == DataType.Content)
	        {
		        _jsonDataContent = jsonData;
		        ContentDataReceived(_jsonDataContent);
	        }
	        if (type == DataType.Sheets)
            {
                _jsonDataContentSheets = jsonData;
                ContentSheetDataReceived(_jsonDataContentSheets);
	        }
            else if (type == DataType.Config)
            {
                _jsonDataConfig = jsonData;
                ConfigDataReceived(_jsonDataConfig);
            }
	    }
    }

    private enum DataType
    {
        Content,
        Sheets,
        Config
    }	
}
