/*
 * Carries the inputs for one mesh build and a callback that receives the finished Shape.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;

using Scaffolding;

public class MeshBuilderVO
{
    public List<Vector2> Points;
    public Action<Shape> CompletedHandler;

    public bool Filter = false;
    public bool Thread;
    public Color Col;
}
