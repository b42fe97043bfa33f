/*
 * Shows a marker for one car, parented to target, coloured from carData, with an icon, a distance
 * readout and a highscore crown. Update rotates the marker toward -90° while the car is off-screen
 * and refreshes the text and crown. LateUpdate projects a point above the car through the terrain
 * camera into UI space. When the car is off-screen, it instead stacks the marker on the left by
 * offscreenIndex, easing its height. The _destroying flag stops both updates once the object is
 * being removed.
 */
using UnityEngine;

public class PlayerMarkerDisplay : MonoBehaviour {


	public CarVO carData;	
	public Transform target;

	private Camera _UICamera;
	private Camera _terrainCamera;

	private float _cachedYPos;
	private bool _cachedOnScreen;

	// sprites + text
	private tk2dSlicedSprite _bg;
	private tk2dSlicedSprite _bg2;
	private tk2dSprite _icon;
	private tk2dTextMesh _playerID;
	private tk2dTextMesh _distance;
	private GameObject _crown;

	private bool _gotHighscore;

	private Quaternion _lastRot;
	private bool _destroying;

	void Start () 
	{
		name = "PlayerMaker";
		transform.parent = target;

		// Without a terrain camera the marker removes itself; _destroying keeps Update and
		// LateUpdate off the unset cameras.
		if(GameObject.Find("TerrainCamera") == null)
		{
			_destroying = true;
			Destroy(gameObject);
			return;
		}

		_terrainCamera = GameObject.Find("TerrainCamera").camera;
		_UICamera = GameObject.Find("UICamera").camera;

		_bg = transform.FindChild<tk2dSlicedSprite>("BG");
		_bg2 = transform.FindChild<tk2dSlicedSprite>("BG/BG2");
		_bg.color = carData.color[0];
		_bg2.color = carData.color[1];

		_distance = transform.FindChild<tk2dTextMesh>("distance");
		_icon = transform.FindChild<tk2dSprite>("icon");
		_icon.spriteId = _icon.GetSpriteIdByName(Utils.GetIconIDForPlayer(carData.playerID, carData.IconID.ToString()));

		_crown = transform.FindChild("crown").gameObject;
		_crown.GetComponent<tk2dSprite>().color = carData.color[1];
		_crown.SetActive(false);
	}
	
	void OnDestroy()
	{
		_destroying = true;
	}

	void Update () 
	{
		if(_destroying)
			return;

		if(!carData.onscreen)
		{
			// Eases 10% per frame toward -90° while off-screen, and snaps back to upright when
			// on-screen.
			_lastRot = Quaternion.Slerp(_lastRot, Quaternion.Euler(new Vector3(0, 0, -90)), 0.1f);
		}else
		{
			_lastRot = Quaternion.identity;
		}

		transform.rotation = _lastRot;

		int dist = Mathf.RoundToInt(carData.distance);
		// 42 shows as "00042", and -42 shows as "-0042".
		string format = dist >= 0 ? "00000" : "0000";
		_distance.text = dist.ToString(format);


		// The crown is only toggled when the highscore state changes.
		if(carData.GotHighscore && !_gotHighscore)
		{
			_gotHighscore = true;
			_crown.SetActive(true);
		}else if(!carData.GotHighscore && _gotHighscore)
		{
			_gotHighscore = false;
			_crown.SetActive(false);
		}
	}
	
	void LateUpdate()
	{
		if(!_destroying)
		{
			// The point above the car, raised by the shape's UV bounds height, is projected to
			// screen space and then into UI world space.
			Vector3 newPos = _terrainCamera.WorldToScreenPoint(target.position + Vector3.up * carData.carShapeData.UVBounds.y);
			newPos = _UICamera.ScreenToWorldPoint(newPos);
			newPos.z = target.position.z * 500;
			
			if(!carData.onscreen)
			{
				// On the first off-screen frame, the current height is cached so the marker slides
				// from where it was.
				if(_cachedOnScreen)
				{
					_cachedYPos = transform.position.y;
				}
				
				int height = PlatformProxy.IsMode(Mode.MuseumProjector) ? 972 : 1080;
				float totalPad = height * 2;
				
				// stack
				float y = Mathf.Lerp(height, -height, (float)carData.offscreenIndex/ (float)carData.totalOffScreen);
				y += totalPad / (carData.totalOffScreen * 2);					
				
				if(float.IsNaN(_cachedYPos) || float.IsInfinity(_cachedYPos))
				{
					_cachedYPos = y;
				}
				y = Mathf.Lerp(_cachedYPos, y, 0.1f);				
				
				// With totalOffScreen at 0 the divisions give NaN or infinity, and the cached
				// height is kept instead.
				if(float.IsInfinity(y) || float.IsNaN(y))
				{
					y = _cachedYPos;
				}
				
				float offscreenOffset = 0;
								
				if(!PlatformProxy.IsMode(Mode.MuseumProjector))
				{
					offscreenOffset = _bg.renderer.bounds.size.x * 2;
				}else
				{
					offscreenOffset = 0;
				}
				
				
				// Off-screen markers sit at x = -1920, pulled right by twice the background width
				// except in MuseumProjector mode.
				newPos = new Vector3(-(1920-offscreenOffset), y, newPos.z);
				_cachedYPos = y;
			}
			
			transform.position = newPos;
			_cachedOnScreen = carData.onscreen;
		}
	}
			
}
