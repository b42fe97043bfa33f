/*
 * Bundles a car's json with a callback that takes the built GameObject and a flag for building it
 * with physics.
 */
using System;

public class CarFactoryVO
{
	public string json;
	public Action<UnityEngine.GameObject> callback;
	public bool usesPhysics;
}
