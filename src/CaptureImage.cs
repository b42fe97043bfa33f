/*
 * Renders an object once through an off-screen bloom or downsample pass and turns the result into
 * a texture on a plane attached to that object. Capture handles a car: it moves the car under the
 * camera far below the scene, hides its wheels and renders manually. CaptureGeneric renders any
 * object on the Default layer against a skybox. Camera.Render triggers OnRenderImage, which reads
 * the pixels back, builds a textured "CarPlane" copy and restores the car or camera; without image
 * effect support the restore runs with no texture.
 */
using System;
using UnityEngine;

public class CaptureImage : MonoBehaviour
{
	public enum Resolution {
		Low,
		High,
	}

	private Resolution resolution = Resolution.Low;
	
	public enum BlurType {
		Standard = 0,
		Sgx = 1,
	}
	public BlurType blurType= BlurType.Standard;
	
	public Shader fastBloomShader= null;
	
	public Material fastBloomMaterial= null;
	
	public Material endMaterial= null;
	
	private GameObject _car;
	private Texture2D _tex;
	private Vector3 _pos;
	private Transform _lastParent;
	private Action<GameObject> _callback;
	private bool _captureGeneric;
	private bool _blur;
	private float _cameraDepth;

	[Range(0.0f,1.5f)]
	public float threshhold = 0.25f;
	[Range(0.0f,2.5f)]
	public float intensity = 0.75f;
	[Range(0.25f,5.5f)]
	public float blurSize = 1.0f;
	[Range(1,4)]
	public int blurIterations = 1;


	public void Capture (GameObject car, Action<GameObject> callback)
	{
		_callback = callback;
		_blur = true;
		_car = car;
		// Disabling the camera stops automatic rendering so it draws only on the manual Render
		// call; the saved depth is put back by ResetCar.
		camera.enabled = false;
		camera.name = "ImageEffectCamera";
		_cameraDepth = camera.depth;
		camera.depth = 0;

		Transform tObj = _car.transform.FindChild("Chasis");

		_pos = _car.transform.position;
		_lastParent = _car.transform.parent;
		_car.transform.parent = camera.transform;
		_car.transform.position = new Vector3 (0, -2000, 0);
		tObj.localPosition = Vector3.zero;
		// OnRenderImage branches on this flag, so it has to be set before the Render call.
		_captureGeneric = false;
		DisableWheels ();
		if(Utils.CanSupportImageEffects()) {
			camera.Render();
		} else {
			ResetCar();
		}
	}
	
	public void CaptureGeneric(GameObject gameObject, bool blur) {
		_blur = blur;
		camera.enabled = false;
		camera.clearFlags = CameraClearFlags.Skybox;
		_cameraDepth = camera.depth;
		camera.depth = 0;
		int cullingMask = camera.cullingMask;
		// Only the Default layer is drawn for this render; Render is synchronous, so the original
		// mask can be restored right after it.
		camera.cullingMask = 1 << LayerMask.NameToLayer("Default");
		// The component must be enabled for OnRenderImage to run; ResetGeneric disables it again.
		enabled = true;
		_captureGeneric = true;
		_car = gameObject;
		if(Utils.CanSupportImageEffects()) {
			this.camera.Render();
		} else {
			ResetGeneric();
		}
		camera.cullingMask = cullingMask;
	}
	
	private void DisableWheels ()
	{
		Transform tObj = _car.transform.FindChild("Chasis");
		foreach(Transform child in tObj) {
			if(child.name == "Circle") {
				child.gameObject.renderer.enabled = false;
			}
		}
	}
	
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		
	if(Utils.CanSupportImageEffects()) {
		// resolution starts Low and nothing in this class changes it, so the divider is 4 and
		// widthMod 0.5: a 1024x768 source blurs at 256x192.
		int divider = resolution == Resolution.Low ? 4 : 2;
		float widthMod = resolution == Resolution.Low ? 0.5f : 1.0f;
		fastBloomMaterial.SetVector ("_Parameter", new Vector4 (blurSize * widthMod, 0.0f, threshhold, intensity));
		source.filterMode = FilterMode.Bilinear;
		
		
		int rtW = source.width/divider;
		int rtH = source.height/divider;
		
		// downsample
		RenderTexture rt;
		if(_blur) {
			rt = RenderTexture.GetTemporary (rtW, rtH, 0, source.format);
			
			rt.filterMode=FilterMode.Bilinear;
			Graphics.Blit (source, rt, fastBloomMaterial, 1);
			
			// Sgx selects shader passes 4 and 5 instead of 2 and 3 for the vertical and horizontal
			// blur.
			var passOffs= blurType == BlurType.Standard ? 0 : 2;
			
			for(int it2=0; it2<blurIterations; it2++) {
				// The spread grows by one each iteration: with blurSize 1 and three iterations the
				// passes use 0.5, 1.5 and 2.5.
				fastBloomMaterial.SetVector ("_Parameter", new Vector4 (blurSize * widthMod + it2*1.0f, 0.0f, threshhold, intensity));
				
				// vertical blur
				var rt2 = RenderTexture.GetTemporary (rtW, rtH, 0, source.format);
				rt2.filterMode=FilterMode.Bilinear;
				Graphics.Blit (rt, rt2, fastBloomMaterial, 2 + passOffs);
				// Each temporary texture is released as soon as the next one holds its result, so
				// only one stays checked out when the loop ends.
				RenderTexture.ReleaseTemporary (rt);
				rt = rt2;
				
				// horizontal blur
				rt2 = RenderTexture.GetTemporary (rtW, rtH, 0, source.format);
				rt2.filterMode=FilterMode.Bilinear;
				Graphics.Blit (rt, rt2, fastBloomMaterial, 3 + passOffs);
				RenderTexture.ReleaseTemporary (rt);
				rt = rt2;
			}
			fastBloomMaterial.SetTexture ("_Bloom", rt); 
			Graphics.Blit (source, destination, fastBloomMaterial, 0);
		} else {
			rt = RenderTexture.GetTemporary (rtW, rtH, 0, source.format);
			rt.filterMode=FilterMode.Bilinear;
			Graphics.Blit (source, rt, fastBloomMaterial, 1);
			
		}
		
		GameObject holder = GameObject.Instantiate (Resources.Load ("CarPlane")) as GameObject;
		holder.name = "CarPlaneGlow";
		
		RenderTexture captureRt;
		
		if(_captureGeneric) {
			// Generic captures keep 512x512 pixels; car captures use 128x128.
			captureRt = new RenderTexture (512,512,0);
		} else {
			captureRt = new RenderTexture (128,128,0);
			
		}
		captureRt.DiscardContents();
		captureRt.Release();
		// Blit leaves captureRt as the active render target, so ReadPixels below copies from it.
		Graphics.Blit (rt, captureRt);
		Texture2D tex = new Texture2D(captureRt.width, captureRt.height);
		
		tex.ReadPixels(new Rect(0, 0, captureRt.width, captureRt.height), 0,0);
		tex.Apply();
		Destroy(captureRt);
		RenderTexture.ReleaseTemporary(rt);
		rt = null;
		Destroy(rt);
		
		if(!_captureGeneric) {
			ResetObject(holder, tex);
		} else {
			AddImageToObject(holder, tex);
		}
		
	} else {
		Graphics.Blit (source, destination);
		if(!_captureGeneric) {
			ResetCar();
		} else {
			ResetGeneric();
		}
	}
	}
	
	private void AddImageToObject(GameObject go, Texture2D t) {
		Material mat = GameObject.Instantiate (endMaterial) as Material;
		mat.mainTexture = t;
		
		go.transform.parent = _car.transform;
				go.transform.localPosition = new Vector3 (0, 0, 2.12612f);
				// The scale spans the orthographic view: twice orthographicSize high and that
				// times the aspect wide.
				go.transform.localScale = new Vector3(camera.orthographicSize * camera.aspect * 2, camera.orthographicSize * 2, 5);
		go.renderer.material = mat;
		go.GetComponent<CarRefreshTexture> ().Setup ();
		

		go.SetActive(false);
		ResetGeneric();
	}
	private void ResetGeneric() {
		camera.enabled = true;
		enabled = false;
		camera.depth = _cameraDepth;
		camera.clearFlags = CameraClearFlags.Depth;
	}
	
	private void ResetObject(GameObject go, Texture2D t) {
		Transform tObj = _car.transform.FindChild("Chasis");
		Material mat = GameObject.Instantiate (endMaterial) as Material;
		mat.mainTexture = t;
		
		go.transform.parent = _car.transform;
		go.transform.parent = tObj;

		go.transform.localPosition = new Vector3 (0, 0, 2.12612f);
		
		// Parented under the chassis and scaled to ten times orthographicSize, unlike the generic
		// plane.
		go.transform.localScale = new Vector3(camera.orthographicSize * 10 * camera.aspect, camera.orthographicSize * 10 , 5);
		go.renderer.material = mat;
		go.GetComponent<CarRefreshTexture> ().Setup ();
		ResetCar();

	}
	
	/// <summary>
	/// Undoes Capture's changes: shows the wheels again, restores depth, position and parent, makes
	/// every 2D rigidbody under the chassis non-kinematic, then hands the car to the callback.
	/// </summary>
	private void ResetCar ()
	{
		Transform tObj = _car.transform.FindChild("Chasis");
		foreach(Transform child in tObj) {
			if(child.name == "Circle") {
				child.gameObject.renderer.enabled = true;
			}
		}
		
		camera.depth = _cameraDepth;
		_car.transform.position = _pos;
		_car.transform.parent = _lastParent;
		Rigidbody2D[] bodies = tObj.GetComponentsInChildren<Rigidbody2D> ();
		foreach (Rigidbody2D body in bodies) {
			body.isKinematic = false;
		}
		_callback (_car);
	}
}
