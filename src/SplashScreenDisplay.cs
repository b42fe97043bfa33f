/*
 * Shows a splash while SceneMain loads additively. The object survives scene loads. After 0.5 s,
 * the first logo's fade sequence and the level load start together. When the first logo has faded
 * out, the second logo fades in, holds and fades out. Then the background fades and the whole
 * object is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SplashScreenDisplay : MonoBehaviour
{
	private const float ANIMATION_TIME = 0.08f;	
	private const float WAIT_TIME = 0.8f;	
	private const int WIDTH = 1920;
	private const int HEIGHT = 1080;

	// PRIVATES
	private SpriteRenderer _brabeBexLogo;
	private SpriteRenderer _preloadedLogo;
	private tk2dSlicedSprite _bg;

	private Camera _camera;
	

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
		_brabeBexLogo = transform.FindChild("SMLogo").GetComponent<SpriteRenderer>();
		// The first logo starts fully opaque, so its fade-in loop exits at once and it only holds
		// and fades out.
		_brabeBexLogo.color = UpdateAlpha(_brabeBexLogo .color, 1);

		_preloadedLogo = transform.FindChild("PreLogo").GetComponent<SpriteRenderer>();
		_preloadedLogo.color = UpdateAlpha(_preloadedLogo.color, 0);

		_camera = transform.FindChild<Camera>("Camera");
		// Half the screen height as orthographic size gives one world unit per pixel.
		_camera.orthographicSize = Screen.height/2;

		_bg = transform.FindChild<tk2dSlicedSprite>("bg");
		_bg.dimensions = new Vector2(WIDTH*2, WIDTH*2);
	}

	private void Start()
	{
		Invoke("StartLoading", 0.5f);
	}

	private void StartLoading()
	{
		StartCoroutine(ShowHideLogo(_brabeBexLogo));
		StartCoroutine(LoadLevel());
	}

	private IEnumerator LoadLevel()
	{
		AsyncOperation async = Application.LoadLevelAdditiveAsync("SceneMain");
		yield return async; 
	}

	private IEnumerator ShowHideLogo(SpriteRenderer sprite)
	{
		// Steps 0.08 alpha per frame, so going from 0 to 1 takes 13 frames (0.96, then 1.04).
		while(sprite.color.a < 1)
		{		
			sprite.color = UpdateAlpha(sprite.color, sprite.color.a + ANIMATION_TIME);	
			yield return new WaitForEndOfFrame(); 
		}

		yield return new WaitForSeconds(WAIT_TIME);

		while(sprite.color.a > 0)
		{
			sprite.color = UpdateAlpha(sprite.color, sprite.color.a - ANIMATION_TIME);
			yield return new WaitForEndOfFrame(); 
		}

		HiddenLogo(sprite);
	}

	private void HiddenLogo(SpriteRenderer sprite)
	{
		// Chains the sequence: first logo, then second logo, then the background fade.
		if(sprite == _brabeBexLogo)
		{
			StartCoroutine(ShowHideLogo(_preloadedLogo));
		}else		
		{
			StartCoroutine(HideBG(_bg));
		}
	}

	private IEnumerator HideBG(tk2dSlicedSprite sprite)
	{
		while(sprite.color.a > 0)
		{
			sprite.color = UpdateAlpha(sprite.color, sprite.color.a - ANIMATION_TIME);
			yield return new WaitForEndOfFrame(); 
		}

		// Destroys the whole splash object, its camera included, once the background is
		// transparent.
		Destroy(gameObject);
	}
	
	private Color UpdateAlpha(Color c, float a)
	{
		c.a = a;
		return c;
	}

}
