/*
 * Holds the current device and play mode in static fields so any code can query them through
 * static helpers without a reference to this component. Awake copies the inspector values into the
 * statics, then SetDeviceForHardware replaces them with Web and SinglePlayer before the UI cameras
 * are set up.
 */
using UnityEngine;
using System.Collections.Generic;
public class PlatformProxy : MonoBehaviour {

	public Mode targetMode;
	public Device currentDevice;
	public List<float> uiScaleForDevice;
	public List<float> uiPositionForDevice;
	
	/// <summary>
	/// Static copies read by CurrentDevice and the static Is* helpers; Awake,
	/// ChangeResulotionForEditor, SetDeviceForHardware and SetMode write them.
	/// </summary>
	private static Mode _targetMode;
	private static Device _currentDevice;
	
	
	private Vector2 _currScreenSize;
	private RenderTexture _surfaceRenderTexture;


	public static Device CurrentDevice{
		get{
			return _currentDevice;
		}
	}
	
	void Awake() {
		_targetMode = targetMode;
		_currentDevice = currentDevice;
		
		SetDeviceForHardware();
		UpdateCameraAndPositions();
	}
	
	public void ChangeResulotionForEditor(){
		_targetMode = targetMode;
		_currentDevice = currentDevice;
	}
	
	public void UpdateCameraAndPositions() {
		SetScreenSizeForHardware();

		Camera cam = GameObject.Find("UICamera").GetComponent<Camera>();
		Camera camFront = GameObject.Find("UIFrontCamera").GetComponent<Camera>();
		if (currentDevice != Device.Surface) {
			GameObject obj = GameObject.Find("OverlayMeshCamera");
		    Destroy(obj.GetComponent("AntialiasingAsPostEffect"));
		}
		// Both UI cameras get the same fixed orthographic size of 1080 whatever the device.
		cam.orthographicSize = 1080f;
		camFront.orthographicSize = 1080f;
	}	

	private void SetScreenSizeForHardware(){
		Camera cam = GameObject.Find("UICamera").GetComponent<Camera>();
		
		// Retina iOS devices use half the camera's pixel size, e.g. a 2048-pixel-wide camera gives
		// a width of 1024.
		float rtW = (_currentDevice == Device.iOSRetina || _currentDevice == Device.iOSWideRetina) ? cam.pixelWidth / 2f : cam.pixelWidth;
		float rtH = (_currentDevice == Device.iOSRetina || _currentDevice == Device.iOSWideRetina) ? cam.pixelHeight / 2f : cam.pixelHeight;
		_currScreenSize = new Vector2(rtW, rtH);
	}


	/// <summary>
	/// Awake calls this after copying the inspector values, so these assignments replace them.
	/// </summary>
	private void SetDeviceForHardware(){

		_currentDevice = Device.Web;
        _targetMode = Mode.SinglePlayer;

	}


	public static bool IsDevice(Device d){
		bool didMatch = true;
		if(_currentDevice != d){ didMatch = false; }
		return didMatch;
	}
	
	public static bool IsAnyDevice(params Device[] d){
		bool didMatch = false;
		foreach (Device device in d) {
			if(_currentDevice == device) { didMatch = true; break; }
		}
		 return didMatch;
	}

	public static bool IsMode(Mode p){
		bool didMatch = true;
		if(_targetMode != p){ didMatch = false; }
		return didMatch;
	}
	
	public static bool IsAnyMode(params Mode[] p){
		bool didMatch = false;
		foreach (Mode per in p) {
			if(_targetMode == per) { didMatch = true; break; }
		}	
		 return didMatch;
	}
	
	public static bool IsSlowPlatform(){
		bool isSlow = false;

		return isSlow;
	}
	public static void SetMode(Mode mode){
		_targetMode = mode;
	}
}
