/*
 * Shows a help panel only until it has been dismissed once. Awake reads a stored flag and shows
 * the panel when the flag is still 0. After a 1 s delay, the panel fades in while its background
 * widens from zero to its authored size. Hide stores 1 so later Awake calls skip the panel, then
 * fades and shrinks it out.
 */
using UnityEngine;
using Holoville.HOTween;

public class HelpBoxPopupDisplay : MonoBehaviour 
{
	private const float PADDING = 70.0f;
	private const float WIDTH = 1920.0f;
	private const string USED_POWERUP_KEY = "KeyUsedPowerups";
	
	private tk2dSlicedSprite _bgSprite;
	private tk2dTextMesh _helpText;
	private Vector2 _targetDimensions;

	private void Awake()
	{
		_bgSprite = transform.FindChild<tk2dSlicedSprite> ("HelpPopupBG");
		_helpText = transform.FindChild<tk2dTextMesh> ("HelpPopupBG/HelpText");
		Setup();

		// A missing key reads as the default 0, so the panel appears until Hide has stored 1.
		if(Storage.Instance.GetInt(USED_POWERUP_KEY, 0) == 0)
		{
			Show ();
		}
	}

	public void Show()
	{
		AnimateInPanel ();
	}

	public void Hide()
	{
		// The flag is written before animating, so dismissal is remembered even if the object is
		// destroyed mid-tween.
		Storage.Instance.SetInt(USED_POWERUP_KEY, 1);
		AnimateOutPanel();
	}

	private void Setup()
	{
		_targetDimensions = _bgSprite.dimensions;
		_bgSprite.color = Color.clear;
		_helpText.color = Color.clear;
	}

	private void AnimateInPanel()
	{
		_bgSprite.color = Color.clear;
		_helpText.color = Color.clear;		
		_bgSprite.dimensions = new Vector2(0, _targetDimensions.y);

		HOTween.Kill(_bgSprite);
		HOTween.Kill(_helpText);

		HOTween.To (_bgSprite, 0.3f, new TweenParms ().Prop ("color", Color.white).Prop ("dimensions", _targetDimensions).Ease (EaseType.EaseOutCubic).Delay(1f));
		HOTween.To (_helpText, 0.3f, new TweenParms ().Prop ("color", Color.white).Ease (EaseType.EaseOutCubic).Delay(1f));
	}

	private void AnimateOutPanel()
	{
		// Killing the tweens first stops a still-delayed fade-in from playing after the panel has
		// been hidden.
		HOTween.Kill(_bgSprite);
		HOTween.Kill(_helpText);

		// Shrinks the width to zero and keeps the current height while fading to clear.
		HOTween.To (_bgSprite, 0.3f, new TweenParms ().Prop ("color", Color.clear).Prop ("dimensions", new Vector2(0, _bgSprite.dimensions.y)).Ease (EaseType.EaseOutCubic));
		HOTween.To (_helpText, 0.3f, new TweenParms ().Prop ("color", Color.clear).Ease (EaseType.EaseOutCubic));
	}
}
