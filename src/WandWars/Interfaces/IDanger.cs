/*
 * Gives a danger's tag and the extent pairs it covers within a time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
    public interface IDanger
    {
        int SpellTag { get; }

        IEnumerable<Tuple<Vector2, Vector2>> GetDangerExtentsIn(float time);
    }
}
