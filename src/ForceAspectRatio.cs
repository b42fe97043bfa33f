/*
 * In museum-projector mode, limits the camera viewport to the lower 90% of screen height, using
 * the tk2dCamera when present.
 */
using UnityEngine;
 
public class ForceAspectRatio : MonoBehaviour
{
	void Start()
	{
		if (PlatformProxy.IsMode(Mode.MuseumProjector))
		{
			if (GetComponent<tk2dCamera>())
			{
				tk2dCamera tk2dCam = GetComponent<tk2dCamera>();
				tk2dCam.CameraSettings.rect = new Rect(0, 0, 1, .9f);
			}
			else
				GetComponent<Camera>().rect = new Rect(0, 0, 1, .9f);
		}
	}
}
