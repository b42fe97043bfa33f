/*
 * Component holding a built shape's object, bounds, area, outline points, Poly2Tri polygon and
 * radius.
 */
using UnityEngine;

using Poly2Tri;

public class Shape : MonoBehaviour
{
    public GameObject BuiltGameObject;
    
    public Vector2 BoundingBox;
    public Vector2 UVBounds;

    public float Area;

    public Vector2[] Points;
    public Polygon Polygon;

    public float Radius;
}
