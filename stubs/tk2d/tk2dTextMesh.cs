// Stand-in for the 2D Toolkit (tk2d) text mesh: holds its text and settings; the "mesh" is the text it would show
// (at most maxChars characters), rebuilt by Commit() or at the end of a frame after a change. Written for this project.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
    string _text = "";
    int _maxChars = 16;
    bool _dirty = true;

    public Color color = Color.white;
    public int wordWrapWidth;

    public string DisplayedText { get; private set; }

    public string text
    {
        get { return _text; }
        set { _text = value ?? ""; _dirty = true; }
    }

    public int maxChars
    {
        get { return _maxChars; }
        set { _maxChars = value; _dirty = true; }
    }

    public void Commit()
    {
        DisplayedText = _text.Length > _maxChars ? _text.Substring(0, Mathf.Max(_maxChars, 0)) : _text;
        _dirty = false;
    }

    void LateUpdate()
    {
        if (_dirty)
        {
            Commit();
        }
    }
}
