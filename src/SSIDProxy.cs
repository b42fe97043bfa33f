using UnityEngine;

public class SSIDProxy : MonoBehaviour {

	private readonly string[] ALLOWED_SSIDS = {"Exhibit Guest"}; // if the app is within range of one of these SSIDs, it will allow access to devs

	private string _ssid = "NO SSID";

	private void Awake () {	
	}


	public bool IsWithinRange() {
		if(PlatformProxy.IsAnyMode(Mode.MuseumTablet,	Mode.MuseumProjector)){
			return true;
		}

		if (Application.internetReachability == NetworkReachability.NotReachable || Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork){
			return false;
		}

		foreach(string allowedSsid in ALLOWED_SSIDS) {
			if (allowedSsid == _ssid) {
				return true;
			}
		}
		return false;
	}

}
