/*
 * Eases the terrain camera horizontally toward the lead car on each physics step. The camera stays
 * a configured distance behind the car, and its height and depth do not change.
 */
using UnityEngine;
using System.Collections.Generic;

public class FollowCar : MonoBehaviour {

	public Transform bgCamera;
	private Transform _leadCar;

	public GameObject parallax;
	public float xResetPoint;

	private Transform _camera;
	private List<Transform> _cars;
	private GameEngine _gameEngine;
	private float _cameraOffset;

	private void Awake()
	{
		_camera = GameObject.Find("TerrainCamera").transform;
		_gameEngine = FindObjectOfType(typeof(GameEngine)) as GameEngine;
		_cameraOffset = CMSProxy.Instance.GetConfigVO().defaultCameraOffest;
	}

	void FixedUpdate () {
		if(_gameEngine.LeadCar != null)
		{
			_leadCar = _gameEngine.LeadCar.transform;
			// Each fixed step closes 10% of the remaining gap. With the camera at x 0 and a target
			// of 10, it moves to 1, then 1.9, then 2.71.
			Vector3 newPos = Vector3.Lerp(_camera.position,  new Vector3(_leadCar.position.x - _cameraOffset, _camera.position.y, _camera.position.z)  ,0.1f);
			_camera.position = newPos;
		}
	}
}
