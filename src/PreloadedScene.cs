/*
 * Plain data describing a scene as a width and height plus named objects, each built from layered
 * items with position, scale and optional text settings.
 */
using System;

public class PreloadedScene
{
	public enum LayerType
	{
		standard,
		text
	}

	public class Item
	{
		public float Layer;
		public string Name;
		public LayerType Type = LayerType.standard;
		public float x;
		public float y;
		public float sx;
		public float sy;

		public string text;
		public string font;
		public string fontSize;
		public string parent;

		public bool nineSlice;
	}

	public class Obj
	{
		public Item[] Items;
		public string Name;
	}

	public Obj[] Objs;
	public int Width;
	public int Height;
}
