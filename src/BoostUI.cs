/*
 * Boost button: once PowerupPerformed accepts the press, logs an analytics event and boosts the
 * car's wheel speed.
 */
using UnityEngine;

public class BoostUI : AbstractPowerup {
	
	public void RunBoostEffect() {

		if (PowerupPerformed(_config.singlePlayerBoostButtonDisabledDuration)) {
			Analytics.gua.sendEventHit("GameEvent", "UsedPowerupBoost" + PlatformProxy.CurrentDevice, null, -1);

			_carController.SetWheelSpeed(_config.singlePlayerAmountOfBoost, _config.singlePlayerDurationOfBoost);
		}

	}

}
