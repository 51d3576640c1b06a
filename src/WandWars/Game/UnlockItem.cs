/*
 * Describes one unlockable entry. Its point cost comes from its position in the global unlock
 * list, and its display name from the item, stage or character its ID refers to.
 */
using System;
using System.Linq;
using UnityEngine;

namespace WandWars
{
    [Serializable]
    public class UnlockItem
    {
        public string ID;

        public UnlockType Type;

        public Sprite Sprite;

        public int Order;

        [TextArea]
        public string Description;

        public int PointsToUnlock
        {
            get
            {
                // The position is one-based over the list length: the 2nd of 4 gives 0.5 and the
                // last gives 1. An entry not in the list has IndexOf -1, which gives 0.
                var idx= (Array.IndexOf(Game.GlobalResources.Unlocks, this)+1f) / Game.GlobalResources.Unlocks.Length;
                // The curve value scales the whole unlock pool and is truncated to an int.
                return (int)(Game.GlobalResources.UnlockProgressCurve.Evaluate(idx) * Game.GlobalResources.UnlockPool);
            }
        }

        public string DisplayName
        {
            get
            {
                if (Type == UnlockType.Item)
                {
                    return Game.GlobalResources.Items[ID].DisplayName;
                }
                if (Type == UnlockType.Level)
                {
                    // Level IDs are compared against lower-cased scene names, and First throws if
                    // no stage matches.
                    return Game.GlobalResources.Stages.First(x => x.SceneName.ToLower() == ID).DisplayName;
                }
                if (Type == UnlockType.Character)
                {
                    return Game.GlobalResources.Characters[ID].Name;
                }

                return string.Empty;
            }
        }
    }
}
