using System.Globalization;
using UnityEngine;

public static class StringExtensions
{
    /// <summary>The text in a rich text color tag.</summary>
    public static string WrapInColor(this string text, Color color)
    {
        return "<color=" + color.ToHex() + ">" + text + "</color>";
    }

    /// <summary>Reads "x,y,z" or "(x, y, z)"; missing components are 0.</summary>
    public static Vector3 ParseToVector3(this string text)
    {
        // Brackets and spaces are trimmed only at the ends. More than three parts are ignored.
        string[] parts = text.Trim('(', ')', ' ').Split(',');
        float[] components = new float[3];
        for (int i = 0; i < parts.Length && i < 3; i++)
        {
            // Invariant culture reads "1.5" the same on any locale. Empty or non-numeric parts
            // throw.
            components[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
        }
        return new Vector3(components[0], components[1], components[2]);
    }
}
