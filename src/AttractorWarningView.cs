/*
 * Warning overlay shown before the app enters attractor mode. Setup fills the title and body from
 * localised CMS strings and disables the current screen's inputs, which OnHideComplete turns back
 * on. Once the show animation completes, a coroutine counts down from the configured
 * timeTillAttractorMode. Each second it plays a tick sound and updates the number until it reaches
 * zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Scaffolding;

public class AttractorWarningView : AbstractView
{
	private tk2dTextMesh						_countdownText;
	private tk2dTextMesh						_title;
	private tk2dTextMesh						_bodyText;
	
	public AttractorWarningView ()
	{
	}
	
	public override void Setup (ViewManager manager)
	{	
		base.Setup(manager);

		//Get countdown text
		_countdownText = transform.FindChild<tk2dTextMesh>("countdownNUM");

		//Title
		_title = transform.FindChild<tk2dTextMesh>("Title");
		_title.text = CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.attractor_warning_screen_title);
		// maxChars is set to the text length so the tk2d mesh has room for the whole localised
		// string.
		_title.maxChars = _title.text.Length;
		
		//body
		_bodyText = transform.FindChild<tk2dTextMesh>("BodyTXT");
		_bodyText.text = CMSProxy.Instance.GetLocalisedString(CMSConstants.ContentKey.attractor_warning_screen_body);
		_bodyText.maxChars = _bodyText.text.Length;
		
		manager.CurrentScreen.DisableAllInputs();
	}
	
	public override void OnShowStart ( SObject data )
	{
		SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().idleScreenSFX);
		
		base.OnShowStart(data);
	}
	
	public override void OnShowComplete()
	{
		base.OnShowComplete ();
		
		StartCoroutine(StartCountdown());
	}

	private IEnumerator StartCountdown()
	{
		int time = CMSProxy.Instance.GetConfigVO().timeTillAttractorMode;
		_countdownText.text = time.ToString();
		// A configured time of 0 or less is shown as is and plays no tick; reaching zero triggers
		// nothing here.
		while(time > 0)
		{
			SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().idleScreenCountdownSFX);
			yield return new WaitForSeconds(1);
			time--;
			_countdownText.text = time.ToString();
		}
	}
	
	public override void OnHideStart()
	{
		SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().backButtonSFX);
		
		base.OnHideStart ();
	}
	
	public override void OnHideComplete()
	{
		_manager.CurrentScreen.EnableAllInputs();
		
		base.OnHideComplete ();
	}
}
