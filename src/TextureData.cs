/*
 * Wraps a texture with a usage count and scale; equality and hashing use only the texture's name,
 * so same-named textures compare equal.
 */
using UnityEngine;

public class TextureData
{	
	public Texture texture;
	public int usageCount = 0;
	public Vector2 scale = new Vector2();

	public override bool Equals(System.Object o)
	{
		if (o is TextureData)
		{
			return texture.name == (o as TextureData).texture.name;
		}		

		return false;
	}

	public override int GetHashCode()
	{
		return texture.name.GetHashCode();
	}
}
