/*
 * Finds the Boost and Hover powerups and the help and error popups among its children, then passes
 * car creation on to both powerups. The powerups call back into it: a successful use hides the
 * help popup, and a rejected one shows the error popup for that powerup.
 */
using UnityEngine;

public class PowerupsManager : MonoBehaviour {

	private AbstractPowerup _boost;
	private AbstractPowerup _hover;

	private HelpBoxPopupDisplay _helpBox;
	private ErrorBoxPopupDisplay _errorBox;

	private void Awake() {
		_boost = transform.FindChild<AbstractPowerup>("Boost");
		_hover = transform.FindChild<AbstractPowerup>("Hover");

		_helpBox = transform.FindChild<HelpBoxPopupDisplay>("HelpPopup");
		_errorBox = transform.FindChild<ErrorBoxPopupDisplay>("ErrorPopup");
	}

	public void CarCreated(CarController carController) {
		_boost.CarCreated(carController, this);
		_hover.CarCreated(carController, this);
	}

	public void PowerupUsed() {
		_helpBox.Hide();
	}

	public void PowerupUsedInvalid(AbstractPowerup powerup) {
		_errorBox.Show(powerup);
	}

}
