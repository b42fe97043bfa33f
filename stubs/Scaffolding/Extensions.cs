// Stand-in for the studio's Scaffolding framework: extension methods the game calls without a using line (global namespace). Written for this project.
using System;
using UnityEngine;

public static class ScaffoldingExtensions
{
    public static T FindChild<T>(this Transform transform, string path) where T : Component
    {
        Transform child = transform.Find(path);
        return child != null ? child.GetComponent<T>() : null;
    }

    // The scene's instance of a manager-like type (InputManager, ViewManager, SSIDProxy).
    public static UnityEngine.Object GetReference(this GameObject gameObject, Type type)
    {
        return UnityEngine.Object.FindObjectOfType(type);
    }
}

public static class TransformExtensions
{
    public static void SetLayer(this Transform transform, int layer)
    {
        transform.gameObject.layer = layer;
        foreach (Transform child in transform)
        {
            SetLayer(child, layer);
        }
    }
}
