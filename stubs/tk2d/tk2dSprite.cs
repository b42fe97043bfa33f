// Stand-in for the 2D Toolkit (tk2d) sprites: plain components holding their values; nothing is drawn. The MeshRenderer's
// bounds follow the sprite's size (centred on the object). Written for this project.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor
    {
        LowerLeft,
        LowerCenter,
        LowerRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        UpperLeft,
        UpperCenter,
        UpperRight
    }

    // There are no sprite collections here: one shared list plays that part, and a name gets the
    // next id the first time it is asked for.
    static readonly List<string> SpriteNames = new List<string>();

    public Color color = Color.white;
    public int spriteId;

    public string CurrentSpriteName
    {
        get { return spriteId >= 0 && spriteId < SpriteNames.Count ? SpriteNames[spriteId] : null; }
    }

    public int GetSpriteIdByName(string spriteName)
    {
        int id = SpriteNames.IndexOf(spriteName);
        if (id < 0)
        {
            SpriteNames.Add(spriteName);
            id = SpriteNames.Count - 1;
        }
        return id;
    }

    protected virtual Vector2 Size
    {
        get { return Vector2.zero; }
    }

    void Awake()
    {
        Renderer r = GetComponent<Renderer>();
        if (r != null)
        {
            r.LocalBoundsSource = () => new Bounds(Vector3.zero, new Vector3(Size.x, Size.y, 0f));
        }
    }
}

public class tk2dSprite : tk2dBaseSprite
{
    // The sprite's own size in local units (a collection would supply it).
    public Vector2 spriteSize;

    protected override Vector2 Size
    {
        get { return spriteSize; }
    }
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
    public Vector2 dimensions = new Vector2(50f, 50f);

    protected override Vector2 Size
    {
        get { return dimensions; }
    }
}
