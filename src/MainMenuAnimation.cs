/*
 * Animates the menu glow and logo. The glow yoyos its colour toward 0.25 alpha forever. The logo
 * runs an endless sequence: alpha to 0.5 over 3 s, then back to 1 over 3 s. A coroutine repeatedly
 * pauses that sequence for a short alpha flicker burst, sometimes nudges the logo off its start
 * position, then resumes. OnDestroy kills tweens on the three targets.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;


public class MainMenuAnimation: MonoBehaviour
{
	private tk2dSprite _glow;
	private tk2dSprite _logo;
	private tk2dCameraAnchor _aims;
	private Sequence _seq;
	private Vector3 _logoStartPos;

	void Start()
	{
		_glow = transform.FindChild<tk2dSprite>("Glow");
		_logo = transform.FindChild<tk2dSprite>("Logo/Logo");
		_aims = transform.FindChild<tk2dCameraAnchor>("AimTXT");
		_logoStartPos = _logo.transform.localPosition;

		AnimateGlow();
		AnimateLogo();
	}


	private void AnimateGlow()
	{
		HOTween.To(_glow, 2, new TweenParms()
		       .Prop("color", new Color(1,1,1, 0.25f))
		       .Loops(-1, LoopType.Yoyo)
		       .Ease(EaseType.EaseInOutCubic)
		);
	}

	private void AnimateLogo()
	{
		_seq = new Sequence();
		_seq.Append(HOTween.To(_logo, 3, new TweenParms()
			.Prop("color", new Color(1,1,1,0.5f))
			.Ease(EaseType.EaseInOutCubic)
		));

		_seq.Append(HOTween.To(_logo, 3, new TweenParms()
			.Prop("color", new Color(1,1,1,1f))
			.Ease(EaseType.EaseInOutCubic)
			));

		// -1 makes the two-step sequence repeat indefinitely.
		_seq.loops = -1;
		_seq.Play();
		StartCoroutine(TweenLogoColor());
	}


	private IEnumerator TweenLogoColor()
	{
		yield return new WaitForSeconds(Random.Range(1f, 3f));
		while(true)
		{
			_logo.transform.localPosition = _logoStartPos;
			float time = Random.Range(0.02f, 0.8f);
			float color = Random.Range(0.1f, 0.3f);
			// Random.Range on ints excludes the maximum, so r is 10–19. Odd values are bumped up,
			// giving an even 10–20. With an even yoyo count the flicker ends back at its starting
			// alpha; for example, 13 becomes 14.
			int r = Random.Range(10, 20);
			if(r %2 != 0) r ++;
			
			_seq.Pause();
			
			HOTween.To(_logo, 0.025f, new TweenParms()
					.Prop("color", new Color(1, 1, 1, color))
					.Loops(r, LoopType.Yoyo)
					.Ease(EaseType.EaseInOutCubic)
				);
			
			
			if(Random.Range(0f, 1f) > 0.6f)
			{
				_logo.transform.localPosition = _logoStartPos + new Vector3(Random.Range(-15f, 15f), Random.Range(-15f, 15f), 0);
			}
			
			// time is replaced by 4 or 5 (integer range) before use, so the sequence then plays
			// for 8 or 10 s.
			time = Random.Range(4, 6);
			// Waits exactly the flicker length, 0.025 s per loop; for example, 14 loops take 0.35
			// s.
			yield return new WaitForSeconds(0.025f * r);
			
			if(Random.Range(0f, 1f) > 0.6f)
			{
				_logo.transform.localPosition = _logoStartPos + new Vector3(Random.Range(-15f, 15f), Random.Range(-15f, 15f), 0);
			}
			
			HOTween.Kill(_logo);
			_seq.Play();
			yield return new WaitForSeconds(time * 2);
			if(Random.Range(0f, 1f) > 0.6f)
			{
				_logo.transform.localPosition = _logoStartPos + new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), 0);
			}

		}
	}

	private void OnDestroy()
	{
		HOTween.Kill(_aims);
		HOTween.Kill(_logo);
		HOTween.Kill(_glow);
	}
}
