/*
 * Boots the app and reports usage to analytics. Awake fixes the frame rate at 60, keeps the screen
 * awake, takes over the ViewManager's startup sequence and initializes HOTween. Start then runs
 * that deferred startup, switches to fullscreen 1920x1080 in MuseumProjector mode, logs the load
 * and evaluates the asset's text in the host page. Pause and resume reset and measure a session
 * clock, which is reported in five-minute buckets.
 */
using System;
using UnityEngine;
using Scaffolding;
using Holoville.HOTween;

public class AppController : MonoBehaviour
{
    public TextAsset asset;
    
    private ViewManager _viewManager;
    private Action _viewManagerStartCallback;

    private DateTime _loadedTime;
    protected void Awake()
    {
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        _viewManager = FindObjectOfType(typeof(ViewManager)) as ViewManager;
        // The returned callback is held until Start, so the view manager's startup runs only after
        // HOTween is initialized below.
        _viewManagerStartCallback = _viewManager.OverrideStartupSequence ();
        
        
        HOTween.Init (true, true, true);   
        HOTween.EnableOverwriteManager(true);
    }
    
    protected void Start()
    {
        _viewManagerStartCallback.Invoke ();
        
        if(PlatformProxy.IsMode(Mode.MuseumProjector)){
            Screen.SetResolution (1920, 1080, true);
        }

       
        Analytics.gua.sendEventHit("BasicEvent", "ApplicationLoaded" + PlatformProxy.CurrentDevice, null, -1);
        _loadedTime = DateTime.Now;
        SendExternalCallToWebPlayer();

    }
    void OnApplicationPause(bool pause) {
        if(pause){

            TimeSpan ts = DateTime.Now.Subtract(_loadedTime);
            // Convert.ToInt32 rounds to the nearest minute rather than truncating, so 4.6 minutes
            // counts as 5.
            int t = Convert.ToInt32(ts.TotalMinutes);

            TrackSessionLength(t);

            Analytics.gua.sendEventHit("BasicEvent", "ApplicationPaused" + PlatformProxy.CurrentDevice, null, -1);

        }else {
            _loadedTime = DateTime.Now;
            Analytics.gua.sendEventHit("BasicEvent", "ApplicationResumed" + PlatformProxy.CurrentDevice, null, -1);

        }
    }
    private void TrackSessionLength(int tMins) {
        
        int startTime = 0; int endTime = 5; int interval = 5;
        bool tracked = false;

        // 24 buckets of 5 minutes cover 0 to 119 minutes; 37 minutes matches on the eighth pass as
        // "35-40 mins".
        for(int l = 0; l < 24; l++){

            if(tMins >= startTime && tMins < endTime){

                Analytics.gua.sendEventHit("BasicEvent", "SessionLength" + PlatformProxy.CurrentDevice, "DurationInMinutes " + startTime + "-" + endTime + " mins", -1);
                tracked = true;
                break;
            }
            
            startTime += interval;
            endTime += interval;
            
            
            
        }
        // When no bucket matched, startTime has advanced to 120, giving ">120".
        if(!tracked) {
            Analytics.gua.sendEventHit("BasicEvent", "SessionLength" + PlatformProxy.CurrentDevice, "DurationInMinutes >" + startTime+ " mins", -1);
            
        }
        



    }
    private void SendExternalCallToWebPlayer() {

        Application.ExternalEval (asset.text);
    }
    public void RecievedMessage(string p) {
        Analytics.gua.sendEventHit("BasicEvent", "HostName" + PlatformProxy.CurrentDevice, p, -1);

    }
    
}
