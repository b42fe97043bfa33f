/*
 * Runs a powerup button's use and cooldown. While a cooldown runs, a press plays an error sound
 * and asks the manager to show its error popup. Otherwise the button is disabled and dimmed, a
 * translucent background circle is shown, and a partial circle is rebuilt each frame to fill with
 * elapsed time until the button is restored. CarCreated must first be given a non-CPU car, since
 * that is what sets the manager and car used here. Subclasses apply their effect only when
 * PowerupPerformed returns true.
 */
using UnityEngine;
using System.Collections;
using Scaffolding;

public abstract class AbstractPowerup : MonoBehaviour {

	internal CarController _carController;
	/// <summary>
	/// Set true for the whole cooldown by TimeLockButton; while set, PowerupPerformed rejects
	/// presses.
	/// </summary>
	internal bool _buttonLocked;
	internal ConfigVO _config;

	private AbstractButton _button;
	private PowerupsManager _manager;

	private GameObject _bgObj;
	private GameObject _percentObj;

	private tk2dSprite _icon;

	private GameObject _backgroundCircle;

	private void Awake() {

		_button = transform.GetComponent<AbstractButton>();
		_config = CMSProxy.Instance.GetConfigVO();

		_icon = transform.FindChild<tk2dSprite>("Icon");

		// The builder's vertex colour carries over between builds, so it is set before each one:
		// 0.6 alpha makes the background translucent, and it is set back to opaque for the percent
		// circle.
		CircleBuilder.Instance.VertexColor = new Color(1f, 1f, 1f, 0.6f);
		Shape c = CircleBuilder.Instance.BuildCircle2D(100f, true, 50f);
		_backgroundCircle = c.BuiltGameObject;
		Utils.ChangeLayer(_backgroundCircle.transform, LayerMask.NameToLayer("View"));
		_backgroundCircle.transform.parent = transform;
		_backgroundCircle.transform.localPosition = new Vector3(0f, 0f, -10f);
		_backgroundCircle.SetActive(false);

		CircleBuilder.Instance.VertexColor = new Color(1f, 1f, 1f, 1f);
		Shape cPercent = CircleBuilder.Instance.BuildCircle2D(100f, true, 50f, 100f);
		Transform percentTransform = cPercent.BuiltGameObject.transform;
		percentTransform.parent = transform;
		percentTransform.gameObject.layer = LayerMask.NameToLayer("View");
		percentTransform.localPosition = new Vector3(0f, 0f, -11f);
		_percentObj = percentTransform.gameObject;
		_percentObj.SetActive(false);

	}

	public void CarCreated(CarController carController, PowerupsManager manager) {
		if (!carController.IsCPU()) {
			_carController = carController;
			_manager = manager;
		}
	}

	public bool PowerupPerformed(float duration) {

		if (_buttonLocked) {
			SoundProxy.PlaySFX(_config.errorSFX, 1f, 0f, false);
			_manager.PowerupUsedInvalid(this);
			return false;
		}

		SoundProxy.PlaySFX("RoverBodyFormed", 1f, 0f, false);

		_button.ChangeState(AbstractButton.ButtonState.VisuallyInactive);
		_button.ToggleEnabledInput(false);

		CreateTimeOutCircles();
		StartCoroutine(TimeLockButton(duration));
		_icon.color = new Color(1f, 1f, 1f, 0.5f);

		_manager.PowerupUsed();

		return true;
	}

	private IEnumerator TimeLockButton(float duration) {

		_buttonLocked = true;
		float startTime = Time.time;
		// Time.time follows the scaled game clock. A zero or negative duration skips the loop, so
		// the button unlocks on the first step.
		while (Time.time < startTime + duration) {
			CreatePercentBar(CalculatePercent(startTime, duration));
			yield return new WaitForEndOfFrame();
		}

		_buttonLocked = false;
		UnlockButton();
	}

	/// <summary>
	/// Simplifies to elapsed / duration * 100, the share of the cooldown passed. For example, with
	/// a duration of 4 s and 1 s elapsed, this gives -75 + 100 = 25.
	/// </summary>
	private float CalculatePercent(float startTime, float duration) {
		return (Time.time - startTime - duration) / 100f / (duration / 100f) * 100f + 100f;
	}

	private void CreateTimeOutCircles() {
		_backgroundCircle.SetActive(true);
	}

	private void CreatePercentBar(float percent) {
		CircleBuilder.Instance.VertexColor = new Color(1f, 1f, 1f, 1f);
		CircleBuilder.Instance.RebuildCircle2D(_percentObj, 100f, true, 50f, percent);
		_percentObj.SetActive(true);
	}

	private void UnlockButton() {
		_backgroundCircle.SetActive(false);
		_percentObj.SetActive(false);

		_icon.color = new Color(1f, 1f, 1f, 1f);
		_button.ToggleEnabledInput(true);
		_button.ChangeState(AbstractButton.ButtonState.Up);
	}

}
