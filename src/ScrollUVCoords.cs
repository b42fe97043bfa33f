/*
 * Scrolls the material's main texture offset by Offset every frame, resetting x to 0 once it
 * reaches 1.
 */
using UnityEngine;

public class ScrollUVCoords : MonoBehaviour
{
	public Vector2 Offset;
	
	private Material _material;
	
	void Start()
	{
		_material = renderer.material;
	}
	
	void Update()
	{
		Vector2 val = _material.mainTextureOffset + Offset;
		if(val.x >= 1)
		{
			val = new Vector2(0, val.y);
		}
		
		_material.mainTextureOffset = val;
	}
}
