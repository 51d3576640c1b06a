/*
 * Picks the scene name of a random stage, skipping the "random" entry itself, the last selected
 * stage, locked stages and stages excluded from random.
 */
using System.Linq;
using UnityEngine;
using Staple;

namespace WandWars
{
    public static class Stages
    {
        public static string LastSelectedStage;
        
        public static string GetRandomStage()
        {
            var stages = Game.GlobalResources.Stages
                .Where(x => x.SceneName.ToLower() != "random" && x.SceneName != LastSelectedStage && !x.Locked && !x.ExcludeFromRandom)
                .ToList();
            return stages.PickRandom().SceneName;
        }
    }
}
