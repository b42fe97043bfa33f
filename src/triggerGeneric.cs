using System;
using UnityEngine;

public class triggerGeneric : MonoBehaviour
{
	public GameObject[] objects;
	public AnimationClip[] animations;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	void trigger(string args)
	{
		string[] indices = args.Split(' ');
		objects[Convert.ToInt32(indices[0])].animation.Play(animations[Convert.ToInt32(indices[1])].name);
		objects[Convert.ToInt32(indices[0])].animation.Rewind(animations[Convert.ToInt32(indices[1])].name);		
	}
}
