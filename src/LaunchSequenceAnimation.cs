/*
 * Runs a two-stage launch effect on a car. StartLaunchAnimation sets the localised text and
 * snapshots the car holder through CaptureImage. After 0.2 s, FinishedCapturingCar starts the
 * tweens: the car shakes, the bottom bar grows, the glow flares, a tinted screen quad fades in,
 * and the text slides and pulses. After 1.5 s it reports back through the setup callback.
 * LaunchVehicle then stops the shake and flies the car up. On completion it destroys the quad, its
 * mesh and the glow, then calls the second callback. LaunchVehicle relies on state set up by the
 * first stage.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Holoville.HOTween;

public class LaunchSequenceAnimation : MonoBehaviour 
{
	
	public Material QuadMaterial;
	
	private DrawingBackground _drawingBackground;
	private Transform _carHolder;
	private CaptureImage _captureImage;
	
	private Material _glowMaterial;
	private Transform _carGlow;
	private Vector3 _initialScale;

	private GameObject _overlay;

	/// <summary>
	/// One tint shared by the bottom bar, the pulsing text colour and the overlay quad's vertex
	/// colours.
	/// </summary>
	private Color color = new Color(0.8392157f, 0.3372549f, 0.36078432f, 0.4f);

	private tk2dTextMesh _launchingText;
	private tk2dCameraAnchor _launchingTextAnchor;	

	/// <summary>
	/// Set by StartLaunchAnimation and fired 1.5 s into the intro by FinishedIntroAnimation.
	/// </summary>
	private Action _finishedLaunchSetupAnimation;
	/// <summary>
	/// Set by LaunchVehicle and fired from LaunchComplete once the car has flown off.
	/// </summary>
	private Action _finishedLaunchAnimation;

	// variables for the tweening....
	public float Alpha = 0f;

	/// <summary>
	/// Driven from 0 to 0.4 by a tween, and copied into every vertex colour of _mesh by
	/// UpdateQuadAlpha.
	/// </summary>
	public float QuadAlpha = 0f;
	 
	/// <summary>
	/// Created in DrawScreenQuad and destroyed in LaunchComplete.
	/// </summary>
	private Mesh _mesh;

	private void Awake()
	{
		_drawingBackground = GetComponent<DrawingBackground>();
		_carHolder = transform.FindChild("CarHolderObject");
		_captureImage = GameObject.Find("MeshCamera").GetComponent<CaptureImage>();

		_launchingText = transform.FindChild("LaunchingText").GetComponent<tk2dTextMesh>();
		_launchingTextAnchor = _launchingText.GetComponent<tk2dCameraAnchor>();
		// The text starts 70 px below its anchor; the tween in FinishedCapturingCar moves it to
		// +80, a 150 px slide up.
		_launchingTextAnchor.AnchorOffsetPixels = new Vector2(0, -70);

	}

	public void StartLaunchAnimation(Action callback)
	{		
		// ensure the correct text is setUp
		ChangeLaunchingTextForPlatform();

		// have to recall this on every start... incase the game has been restarted without re-loading the whole scene...
		_carHolder = transform.FindChild("CarHolderObject");
		_finishedLaunchSetupAnimation = callback;

		Utils.ChangeLayer(_carHolder, LayerMask.NameToLayer("Default"));

		// The capture needs a rendered frame, so the rest of the setup is deferred to
		// FinishedCapturingCar.
		_captureImage.CaptureGeneric(_carHolder.gameObject, false);

		// need to wait for this to render in with the snapshot camera!
		Invoke("FinishedCapturingCar", 0.2f);
	}

	private void ChangeLaunchingTextForPlatform()
	{
		if(PlatformProxy.IsMode(Mode.SinglePlayer))
		{
			_launchingText.text = CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.launching_message);
		}
		else
		{
			_launchingText.text = CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.launching_message_projector);
		}
		// Sizes the text mesh to the length of whichever localised string was chosen, so every
		// character of it can be shown.
		_launchingText.maxChars = _launchingText.text.Length;
	}

	private void FinishedCapturingCar()
	{

		_carGlow = _carHolder.transform.FindChild("CarPlaneGlow");
		if(_carGlow != null)
		{
			_carGlow.gameObject.SetActive(true);
			// sharedMaterial is used, so the _Alpha changes below reach every renderer using this
			// material.
			_glowMaterial = _carGlow.renderer.sharedMaterial;
			_glowMaterial.SetFloat("_Alpha", 0f);
			_initialScale = _carGlow.localScale;
		}
		
		// Bobs the holder 0.2 units up and back every 0.08 s, with no end, until LaunchVehicle
		// kills tweens on it.
		HOTween.To(_carHolder, 0.08f, new TweenParms()
			.Prop("localPosition", _carHolder.localPosition + Vector3.up * 0.2f)	
			.Loops(-1, LoopType.Yoyo)
			.Ease(EaseType.Linear)
		);

		_drawingBackground.bottomBarColor = color;
		HOTween.To(_drawingBackground, 0.5f, new TweenParms()
			.Prop("bottomBarHeightCenter", 2f)
			.Prop("bottomBarHeightEdges", 1.5f)
			.Ease(EaseType.EaseInOutCubic)
		);

		if(_carGlow != null)
		{
			// The first glow tween raises Alpha 0→1 over 1 s. The second waits 1 s and brings it
			// back to 0 over 0.5 s. The glow therefore peaks at 1 s and is gone at 1.5 s, when
			// FinishedIntroAnimation fires.
			HOTween.To(this, 1f, new TweenParms()
				.Prop("Alpha", 1)
				.OnUpdate(UpdateAlpha)
				.Ease(EaseType.EaseInCubic)
			);


			HOTween.To(this, 0.5f, new TweenParms()
				.Prop("Alpha", 0)
				.OnUpdate(UpdateAlpha)
				.Ease(EaseType.EaseOutCubic)
				.Delay(1f)
			);

			// The glow swells 20% during the same fade-out window. LaunchVehicle restores
			// _initialScale afterwards.
			HOTween.To(_carGlow, .5f, new TweenParms()
				.Prop("localScale", _carGlow.localScale * 1.2f)
				.Ease(EaseType.EaseOutCubic)
				.Delay(1)
			);

		}

		Invoke("FinishedIntroAnimation", 1.5f);

		// Must run before the QuadAlpha tween, because UpdateQuadAlpha reads _mesh.
		DrawScreenQuad();
	
		HOTween.To(this, 1f, new TweenParms()
			.Prop("QuadAlpha", 0.4f)
			.OnUpdate(UpdateQuadAlpha)
			.Ease(EaseType.EaseInCubic)
		);

		HOTween.To(_launchingTextAnchor, .5f, new TweenParms()
			.Prop("AnchorOffsetPixels", new Vector2(0, 80))
			.Ease(EaseType.EaseInOutCubic)
		);

		// Yoyos the text colour between its current value and the shared tint every 0.5 s,
		// indefinitely.
		HOTween.To(_launchingText, .5f, new TweenParms()
			.Prop("color", color)
			.Ease(EaseType.EaseInOutCubic)
			.Loops(-1, LoopType.Yoyo)
		);
		
	}

	private void FinishedIntroAnimation()
	{
		_finishedLaunchSetupAnimation();
	}

	/// <summary>
	/// HOTween calls this on each update of the Alpha tweens to push the value into the shader.
	/// </summary>
	public void UpdateAlpha()
	{
		_glowMaterial.SetFloat("_Alpha", Alpha);
	}

	public void LaunchVehicle(Action callback)
	{
		_finishedLaunchAnimation = callback;
		if(_carGlow != null)
		{
			// The glow is reset in size and moved up to the holder's parent, so it stays put while
			// the holder flies away.
			_carGlow.localScale = _initialScale;
			_carGlow.parent = _carHolder.parent;	
		}
		
		// Stops the endless bob so it cannot fight the launch tween for localPosition.
		HOTween.Kill(_carHolder);
		
		// The target is the absolute local point (0, 20, 0), not an offset from the current
		// position.
		HOTween.To(_carHolder, 0.3f, new TweenParms()
			.Prop("localPosition", Vector3.up * 20f)
			.Ease(EaseType.Linear)
			.Delay(0.2f)
			.OnComplete(LaunchComplete)
		);	
	}

	private void LaunchComplete()
	{
		Destroy(_overlay);
		Destroy(_mesh);
		if(_carGlow != null)
		{
			Destroy(_carGlow.gameObject);
		}
		_finishedLaunchAnimation();
	}


	public void UpdateQuadAlpha()
	{
		// Mesh.colors returns a copy, so the edited array has to be assigned back.
		Color[] colors = _mesh.colors;

		for(int i =0, l = colors.Length; i<l;i++)
		{
			colors[i].a = QuadAlpha;
		}
		_mesh.colors = colors;
	}


	/// <summary>
	/// Builds a screen-sized quad at z = -60, parented to this object, with vertex colours starting
	/// fully transparent.
	/// </summary>
	private void DrawScreenQuad()
	{
		_mesh = new Mesh();
		
		_overlay = new GameObject();
		_overlay.transform.parent = transform;
		_overlay.name = "OverlayQuad";

		MeshFilter f = _overlay.AddComponent<MeshFilter>();
		f.mesh = _mesh;
		MeshRenderer r = _overlay.AddComponent<MeshRenderer>();
		r.material = QuadMaterial;

		// find the camera which is rendering the cars...
		Camera cam = GameObject.Find("MeshCamera").camera;
		// Projects the top-right pixel of the car camera to get half-widths x and y. The quad's
		// corners are then mirrored around the world origin.
		Vector3 pt = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, -60));

		List<Vector2> uvs = new List<Vector2>();
		List<int> indices = new List<int>();
		List<Vector3> vertices = new List<Vector3>();
		float x = pt.x;
		float y = pt.y;
			
		// Vertex order: 0 bottom-left, 1 bottom-right, 2 top-left, 3 top-right.
		vertices.Add(new Vector3(-x, -y, -60));
		vertices.Add(new Vector3(x, -y, -60));
		vertices.Add(new Vector3(-x, y, -60));
		vertices.Add(new Vector3(x, y, -60));
		
		List<Color> colors = new List<Color>();
		Color c = color;
		// Alpha starts at 0, so the quad stays invisible until the QuadAlpha tween raises it.
		c.a = 0;
		colors.Add(c);
		colors.Add(c);
		colors.Add(c);
		colors.Add(c);

		int startIndex =0;

		uvs.Add(new Vector2(1, 0f));
		uvs.Add(new Vector2(0, 1));
		uvs.Add(new Vector2(1, 1));
		uvs.Add(new Vector2(0, 0f));
		
		// Two triangles, (0,1,2) and (1,3,2), share the 1–2 diagonal to cover the rectangle.
		indices.Add(startIndex + 0);
		indices.Add(startIndex + 1);
		indices.Add(startIndex + 2);
		indices.Add(startIndex + 1);
		indices.Add(startIndex + 3);
		indices.Add(startIndex + 2);
		
		// Vertices go in before triangles, because Unity checks triangle indices against the
		// current vertex count.
		_mesh.vertices = vertices.ToArray();
		_mesh.uv = uvs.ToArray();
		_mesh.triangles = indices.ToArray();
		_mesh.colors = colors.ToArray();
	}

}
