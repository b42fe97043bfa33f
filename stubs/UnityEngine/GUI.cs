// Stand-in for Unity 4's immediate-mode GUI: nothing is drawn; each frame's labels and buttons are
// listed in GUI.Drawn, and GUI.Press(label) makes that button return true once. Written for this project.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static readonly List<string> pressed = new List<string>();

        public static readonly List<string> Drawn = new List<string>();
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Press(string label) { pressed.Add(label); }

        public static bool Button(Rect position, string text)
        {
            Drawn.Add("Button: " + text);
            return pressed.Remove(text);
        }

        public static void Label(Rect position, string text) { Drawn.Add("Label: " + text); }

        internal static void BeginFrame() { Drawn.Clear(); }

        internal static void Clear()
        {
            Drawn.Clear();
            pressed.Clear();
            color = Color.white;
            matrix = Matrix4x4.identity;
        }
    }
}
