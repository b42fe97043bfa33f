/*
 * Serializable Unity asset holding a level chunk's outline points, colours, physics material and
 * gravel areas.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelChunkVO : ScriptableObject
{
	public string LevelName;
	public List<Vector2> PointData;
	public Color[] LevelColor;

	public PhysicsMaterial2D PhysicsMaterial;
	
	public List<GravelAreaVO> GravelAreas;
}
