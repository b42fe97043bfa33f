/*
 * Shows a brief localised error panel that hides itself. Show fills the text, fades the background
 * in while widening it from zero to its authored size, and schedules AnimateOutPanel after 2
 * seconds. _showing ignores further Show calls until the panel starts animating out. Hide cancels
 * the scheduled call and animates out at once.
 */
using UnityEngine;
using Holoville.HOTween;

public class ErrorBoxPopupDisplay : MonoBehaviour 
{
	private const float PADDING = 70.0f;
	private const float WIDTH = 1920.0f;
	
	private bool _showing;
	private tk2dSlicedSprite _bgSprite;
	private tk2dTextMesh _helpText;
	private Vector2 _targetDimensions;

	private void Awake()
	{
		_bgSprite = transform.FindChild<tk2dSlicedSprite> ("ErrorPopupBG");
		_helpText = transform.FindChild<tk2dTextMesh> ("ErrorPopupBG/HelpText");
		Setup();
	}

	public void Show(AbstractPowerup powerup)
	{
		if (_showing) return;

		_helpText.text = CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.error_powerup_text);

		// Sets the character limit to the string length so the whole message is displayed.
		_helpText.maxChars = _helpText.text.Length;
		
		_showing = true;
		AnimateInPanel ();
		Invoke("AnimateOutPanel", 2.0f);
	}

	public void Hide()
	{
		CancelInvoke("AnimateOutPanel");
		AnimateOutPanel();
	}

	private void Setup()
	{
		// Captures the authored size as the target before the panel is hidden by clearing its
		// colours.
		_targetDimensions = _bgSprite.dimensions;
		_bgSprite.color = Color.clear;
		_helpText.color = Color.clear;
	}

	private void AnimateInPanel()
	{
		_bgSprite.color = Color.clear;
		_helpText.color = Color.clear;		
		_bgSprite.dimensions = new Vector2(0, _targetDimensions.y);

		// Stops any running tweens on both parts so an outgoing animation cannot override the new
		// one.
		HOTween.Kill(_bgSprite);
		HOTween.Kill(_helpText);

		HOTween.To (_bgSprite, 0.3f, new TweenParms ().Prop ("color", Color.white).Prop ("dimensions", _targetDimensions).Ease (EaseType.EaseOutCubic));
		// The text fades in 0.15 s after the background starts to grow.
		HOTween.To (_helpText, 0.3f, new TweenParms ().Prop ("color", Color.white).Ease (EaseType.EaseOutCubic).Delay(0.15f));
	}

	private void AnimateOutPanel()
	{
		_showing = false;
		// Shrinks the width to zero and keeps the current height while fading out.
		HOTween.To (_bgSprite, 0.3f, new TweenParms ().Prop ("color", Color.clear).Prop ("dimensions", new Vector2(0, _bgSprite.dimensions.y)).Ease (EaseType.EaseOutCubic));
		HOTween.To (_helpText, 0.3f, new TweenParms ().Prop ("color", Color.clear).Ease (EaseType.EaseOutCubic));
	}
}
