/*
 * Anything with a transform and a speed buff that can be read and set.
 */
using UnityEngine;

namespace WandWars
{
    public interface ISpeedBuffable
    {
        Transform transform { get; }

        float SpeedBuff { get; set; }
    }
}
