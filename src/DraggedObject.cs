/*
 * Pairs a built shape with an input tracker.
 */
using UnityEngine;


using Scaffolding;

public class DraggedObject
{
    public Shape BuiltShape;
	public InputTracker Input;
}
