/*
 * Keeps a wheel's hinge motor idle until the wheel first touches anything. It then applies the
 * configured speed and torque once, and afterwards only SetWheelSpeed changes the speed.
 */
using UnityEngine;

public class Wheel : MonoBehaviour 
{
	HingeJoint2D _hingeJoint;
	JointMotor2D _jointMotor;
	ConfigVO _config;
	bool _updatedMotorSettings;

	// Use this for initialization
	void Awake () 
	{
		_hingeJoint = GetComponent<HingeJoint2D>();
		// JointMotor2D is a struct, so changes to this copy take effect only when it is assigned
		// back to the joint's motor.
		_jointMotor = _hingeJoint.motor;

		ClearSettings();
		_config = CMSProxy.Instance.GetConfigVO();
	}

	void OnCollisionEnter2D (Collision2D col) 
	{
		if(!_updatedMotorSettings)
		{
			_updatedMotorSettings = true;
			UpdateMotorSettings();
		}
	}

	void UpdateMotorSettings()
	{
		_jointMotor.motorSpeed = _config.defaultMotorSpeed;
		_jointMotor.maxMotorTorque = _config.defaultMaxTorque;
		_hingeJoint.motor = _jointMotor;
	}

	void ClearSettings()
	{
		_jointMotor.motorSpeed = 0;
		_jointMotor.maxMotorTorque = 0;
		_hingeJoint.motor = _jointMotor;
	}

	public void SetWheelSpeed(int speed)
	{
		_jointMotor.motorSpeed = speed;
		_hingeJoint.motor = _jointMotor;
	}
}
