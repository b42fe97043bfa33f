/*
 * Each frame clears this object's rotation relative to its parent, keeping it upright.
 */
using UnityEngine;

public class WheelPivot : MonoBehaviour {

	void Update () {
		transform.localRotation = Quaternion.Euler(Vector3.zero);
	}
}
