/*
 * Serializable data: each pattern pairs an integer ID with a path of 2D points, and the patterns
 * are collected in a list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
    [System.Serializable]
    public class AIMovementPattern
    {
        public int ID;
        public Vector2[] Path;
    }

    public class AIMovementPatterns
    {
        public List<AIMovementPattern> PatternList = new List<AIMovementPattern>();
    }
}
