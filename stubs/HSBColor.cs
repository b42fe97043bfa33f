// Stand-in for the HSBColor helper used with Unity: a colour as hue, saturation, brightness and alpha
// (each 0..1), converted to and from UnityEngine.Color. Written for this project.
using System;
using UnityEngine;

public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    public static HSBColor FromColor(Color color)
    {
        float max = Math.Max(color.r, Math.Max(color.g, color.b));
        float min = Math.Min(color.r, Math.Min(color.g, color.b));
        float range = max - min;
        float hue = 0;
        if (range > 0)
        {
            if (max == color.r)
            {
                hue = (color.g - color.b) / range;
            }
            else if (max == color.g)
            {
                hue = 2 + (color.b - color.r) / range;
            }
            else
            {
                hue = 4 + (color.r - color.g) / range;
            }
            hue /= 6;
            if (hue < 0)
            {
                hue += 1;
            }
        }
        return new HSBColor { h = hue, s = max > 0 ? range / max : 0, b = max, a = color.a };
    }

    public static Color ToColor(HSBColor hsb)
    {
        float sector = (hsb.h - MathF.Floor(hsb.h)) * 6;
        int i = (int)sector;
        float f = sector - i;
        float v = hsb.b;
        float p = v * (1 - hsb.s);
        float q = v * (1 - hsb.s * f);
        float t = v * (1 - hsb.s * (1 - f));
        switch (i)
        {
            case 0: return new Color(v, t, p, hsb.a);
            case 1: return new Color(q, v, p, hsb.a);
            case 2: return new Color(p, v, t, hsb.a);
            case 3: return new Color(p, q, v, hsb.a);
            case 4: return new Color(t, p, v, hsb.a);
            default: return new Color(v, p, q, hsb.a);
        }
    }
}
