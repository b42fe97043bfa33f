/*
 * Cycles random localised tips with a typewriter effect. Awake collects every ContentKey name
 * containing "attractor_tip". Start shows one tip and then starts a loop that picks a new one
 * every 11 seconds. UpdateToolTip picks an index different from the last, builds the key
 * "attractor_tip_" plus index+1, and loads its text. The text is then either typed out by
 * AnimateText behind an underscore cursor, with looping sound, or set directly when CanAnimate is
 * false.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class GameHelpDisplay : MonoBehaviour 
{
	#region Fields
	private const string TYPING_CHARACTER = "_";
	private tk2dTextMesh _toolTipTitle;
	private tk2dTextMesh _toolTipBody;
	
	/// <summary>
	/// Static, so it is shared by every instance and kept after one is destroyed; because it starts
	/// at 0, the first pick also avoids index 0.
	/// </summary>
	public static int LastToolTipIndex;

	private List<string> _toolTipKeys;
	private CMSConstants.ContentKey _lastTooltipKey;

	public bool CanAnimate = true;
	private Color _textColor;
	private Color _textColorClear;

	private string _targetText;
	private int _animationIndex;
	#endregion

	private void Awake()
	{
		_toolTipTitle = transform.FindChild<tk2dTextMesh> ("tipNumTXT");
		_toolTipBody = transform.FindChild<tk2dTextMesh> ("tipNumTXT/tipTXT");
		_textColor = _toolTipBody.color;
		_textColorClear = _textColor;
		_textColorClear.a = 0;

		List<string> names = new List<string> (Enum.GetNames(typeof(CMSConstants.ContentKey)));
		// The number of matches sets the random range; indices map to names numbered from 1, and
		// Enum.Parse throws if the numbered name does not exist.
		_toolTipKeys = names.FindAll (n => n.Contains ("attractor_tip"));
	}

	private void Start()
	{
		UpdateToolTip();
		StartCoroutine(TweenBetweenToolTips());
	}

	
	private IEnumerator TweenBetweenToolTips()
	{
		while (true)
		{
			// The two waits add up to 11 seconds between tips.
			yield return new WaitForSeconds(10);
			yield return new WaitForSeconds(1.0f);
			UpdateToolTip();
		}
	}

	private void FadeToolTips(bool fadeIn)
	{
		if (fadeIn)
		{
			HOTween.To(_toolTipTitle, 1f, new TweenParms().Prop("color", _textColor)); // Fade in
			HOTween.To(_toolTipBody, 1f, new TweenParms().Prop("color", _textColor)); // Fade in

		}
		else
		{
			HOTween.To(_toolTipTitle, 1f, new TweenParms().Prop("color", _textColorClear)); // Fade out
			HOTween.To(_toolTipBody, 1f, new TweenParms().Prop("color", _textColorClear)); // Fade out

		}
	}

	private void UpdateToolTip()
	{
		int index = UnityEngine.Random.Range(0, _toolTipKeys.Count);
		while (index == LastToolTipIndex) 
		{
			index = UnityEngine.Random.Range(0, _toolTipKeys.Count);
		}

		string key = "attractor_tip_" + (index + 1);
		_toolTipTitle.text = "TIP:";
		_lastTooltipKey = (CMSConstants.ContentKey)Enum.Parse(typeof(CMSConstants.ContentKey), key, true);

		_targetText = CMSProxy.Instance.GetLocalisedString (_lastTooltipKey);
		_toolTipBody.maxChars = _targetText.Length;

		LastToolTipIndex = index;

		if (CanAnimate)
		{
			// StopCoroutine with a string only stops coroutines started by that name, so the
			// typing is also started by name; a new tip restarts the typing from the beginning.
			StopCoroutine ("AnimateText");
			StartCoroutine ("AnimateText");
		}
		else
		{
			_toolTipBody.text = _targetText;
		}
	}

	/// <summary>
	/// Each step removes the trailing cursor, appends the next character plus the cursor, and waits
	/// 0.02 s; a 0.15 s pause comes before the first character. For example, "Hi" shows "H_", then
	/// "Hi_", and ends as "Hi".
	/// </summary>
	private IEnumerator AnimateText()
	{
		string t = _targetText;
		_toolTipBody.text = string.Empty;
		_animationIndex = 0;

		SoundProxy.StopSFX(CMSProxy.Instance.GetConfigVO().tooltipLoopSFX);
		SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().tooltipSFX, 0.2f, 0f, false);
		SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().tooltipLoopSFX, 0.1f, 0f, true);
		
		while(_animationIndex < t.Length)
		{
			if(_animationIndex == 0)
			{
				if(_toolTipBody.text.Length > 0)
				{
					if(_toolTipBody.text[_toolTipBody.text.Length-1].ToString() != TYPING_CHARACTER)
					{
						_toolTipBody.text += TYPING_CHARACTER;
					}
				}

				yield return new WaitForSeconds(0.15f);
			}

			string s = _toolTipBody.text;
			RemoveLineFromEnd(ref s);
			_toolTipBody.text = s;

			_toolTipBody.text += t[_animationIndex] + TYPING_CHARACTER;

			yield return new WaitForSeconds(0.02f);

			_animationIndex++;
		}

		// Stops the loop sound and removes the final cursor once every character is shown.
		SoundProxy.StopSFX(CMSProxy.Instance.GetConfigVO().tooltipLoopSFX);

		string s2 = _toolTipBody.text;
		RemoveLineFromEnd(ref s2);
		_toolTipBody.text = s2;
	}

	/// <summary>
	/// Removes one trailing underscore and returns true if it did; an empty string or one with
	/// another last character is left unchanged and returns false.
	/// </summary>
	private bool RemoveLineFromEnd(ref string str)
	{
		string text = str;
		if(text.Length > 0)
		{
			if(text[text.Length-1].ToString() == TYPING_CHARACTER)
			{
				text = text.Remove(text.Length-1);
				str = text;
				return true;
			}
		}

		return false;
	}
}
