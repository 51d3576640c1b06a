using System.Collections.Generic;
using Staple;

// The random picks of Staple.RandomUtility as extension methods, seen from every file.
public static class RandomExtensions
{
    /// <summary>
    /// These only forward, so empty input and in-place shuffling are RandomUtility's own.
    /// </summary>
    public static T PickRandom<T>(this IList<T> items)
    {
        return RandomUtility.PickRandom(items);
    }

    public static T PickWeighted<T>(this IEnumerable<T> items) where T : RandomUtility.IWeighted
    {
        return RandomUtility.PickWeighted(items);
    }

    public static T[] Shuffle<T>(this T[] items)
    {
        return RandomUtility.Shuffle(items);
    }

    public static List<T> Shuffle<T>(this List<T> items)
    {
        return RandomUtility.Shuffle(items);
    }
}
