/*
 * Converts between Unity RGB colors and HSV triples packed in a Vector3 as hue in degrees (x),
 * saturation (y) and value (z). HSVToRGB reads the same layout that RGBtoHSV writes.
 */
using UnityEngine;

public static class ColorUtilities
{
    public static Vector3 RGBtoHSV(Color rgb)
    {
        float delta, min;
        float h = 0, s, v;
        min = rgb.minColorComponent();
        float max = rgb.maxColorComponent;
        v = max;				// v
        delta = max - min;
        // Black has max 0, so saturation is set to 0 instead of dividing by zero.
        if (max != 0)
            s = delta / max;		// s
        else
        {
            // r = g = b = 0		// s = 0, v is undefined
            s = 0;
        }
        // Grey (all channels equal) gives delta 0, so hue is fixed at 0 and no division by delta
        // happens.
        if (max == min)
            h = 0;					// if max == min, then there is no hue
        else
        {
            // Adding 6 when g < b keeps this sector non-negative. For (1, 0, 0.5): delta 1, h =
            // -0.5 + 6 = 5.5, then 5.5 / 6 * 360 = 330 degrees.
            if (max == rgb.r)
                h = (rgb.g - rgb.b) / delta + (rgb.g < rgb.b ? 6 : 0);	// between yellow & magenta
            else if (max == rgb.g)
                h = (rgb.b - rgb.r) / delta + 2;	// between cyan & yellow
            else
                h = (rgb.r - rgb.g) / delta + 4;	// between magenta & cyan
            h /= 6;				// bring it in the range 0-1f
        }
        return new Vector3(h * 360, s, v);
    }

    public static Color HSVToRGB(Vector3 hsv)
    {
        float r, g, b;
        float h = hsv.x / 360;
        float s = hsv.y;
        float v = hsv.z;

        // i picks one of six 60-degree sectors and f is the position inside it. For (120, 1, 1):
        // h*6 = 2, i = 2, f = 0, p = 0, t = 0, which gives pure green.
        int i = Mathf.FloorToInt(h * 6.0f) % 6;
        float f = h * 6.0f - i;
        float p = v * (1.0f - s);
        float q = v * (1.0f - f * s);
        float t = v * (1.0f - (1.0f - f) * s);

        switch (i)
        {
            case 0:
            default:
                r = v; g = t; b = p;
                break;
            case 1:
                r = q; g = v; b = p;
                break;
            case 2:
                r = p; g = v; b = t;
                break;

            case 3:
                r = p; g = q; b = v;
                break;
            case 4:
                r = t; g = p; b = v;
                break;
            case 5:
                r = v; g = p; b = q;
                break;
        }
        return new Color(r, g, b);
    }

    public static float minColorComponent(this Color c)
    {
        return Mathf.Min(Mathf.Min(c.r, c.g), c.b);
    }

}
