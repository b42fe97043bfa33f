/*
 * Hover button: once PowerupPerformed accepts the press, logs an analytics event and turns on the
 * car's hover effect.
 */
using UnityEngine;

public class HoverUI : AbstractPowerup {
	
	public void RunHoverEffect() {

		if (PowerupPerformed(_config.singlePlayerHoverButtonDisabledDuration)) {

			Analytics.gua.sendEventHit("GameEvent", "UsedPowerupHover" + PlatformProxy.CurrentDevice, null, -1);
			
			_carController.EnableHoverAndScatter(_config.singlePlayerDurationOfHover);
		}
	}

}
