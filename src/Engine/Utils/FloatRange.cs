using System;
using UnityEngine;

// A range of values set in the inspector, from Min to Max.
[Serializable]
public class FloatRange
{
    public float Min;
    public float Max;

    public FloatRange(float min, float max)
    {
        Min = min;
        Max = max;
    }

    /// <summary>A random value from Min to Max.</summary>
    public float PickRandom()
    {
        // The float overload includes both ends.
        return UnityEngine.Random.Range(Min, Max);
    }

    /// <summary>A random whole number from Min to Max, both included.</summary>
    public int PickRandomInt()
    {
        // The int overload excludes its max, hence the + 1. Min 1.4 and Max 3.6 give 1 to 4; Min
        // 2.6 and Max 3.4 always give 3.
        return UnityEngine.Random.Range(Mathf.RoundToInt(Min), Mathf.RoundToInt(Max) + 1);
    }

    /// <summary>Min at 0, Max at 1; t is held within 0 and 1.</summary>
    public float Lerp(float t)
    {
        // A reversed range (Min above Max) still gives Min at 0.
        return Mathf.Lerp(Min, Max, t);
    }
}
