/*
 * Data for one trial wave. The wave counts as complete once its entity list is empty or its timer
 * reaches zero; because the timer starts at infinity, an untimed wave can only finish by emptying
 * Entities.
 */
using System.Collections.Generic;

namespace WandWars
{
    public class Wave
    {
        public int Value = 0;
        public List<WaveEntity> Entities = new List<WaveEntity>();
        public bool IsTimed = false;
        public float TimeRemaining = float.PositiveInfinity;

        public bool IsComplete
        {
            get { return Entities.Count <= 0 || TimeRemaining <= 0F; }
        }
    }
}
