/*
 * Collects Unity log messages with their stack traces and types in a list for debug views, and
 * toggles the debug overlay through the ViewManager found at Awake. The log callback is registered
 * in Awake and cleared in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using Scaffolding;

public class DebugMenu : MonoBehaviour 
{
	public struct Log
	{
		public string message;
		public string stackTrace;
		public LogType type;
	}
	
    [HideInInspector]
    public List<Log> Logs = new List<Log>();
	
    private ViewManager viewManager;
    private ScaffoldingButton cheatsButton;
	
    private void Awake()
    {
		viewManager = FindObjectOfType(typeof(ViewManager)) as ViewManager;
		Application.RegisterLogCallback(HandleLog);
    }
    
    private void OnDestroy()
    {
        Application.RegisterLogCallback( null );
    }
	
    private void OnClickCheatsButton()
    {
        System.Type viewType = typeof( DebugOverlayView );
        
        if ( viewManager.GetCurrentOverlays().ContainsKey( viewType ) )
        {
			viewManager.RequestOverlayClose( viewType );
        }
        else
        {
            viewManager.RequestOverlayOpen( viewType );
        }
    }

    public void HandleLog( string message, string stackTrace, LogType type )
	{
		// Entries are only ever added, so the list grows for as long as this component lives.
		Logs.Add( new Log() { message = message, stackTrace = stackTrace, type = type} );
	}
}
