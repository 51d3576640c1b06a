/*
 * A level that holds several layout objects, enables one at a time, and moves to the next after
 * each reset, wrapping around. Awake can shuffle the order and then selects the first layout. Each
 * selection rebuilds the pathfinding graph when a Pathfinding instance exists.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
    public class MultipleLayoutLevel : Level
    {
        public bool ShuffleLayouts = true;
        public GameObject[] LevelLayouts;
        GameObject[] layouts;
        int layoutIndex = 0;    

        protected override void Awake()
        {
            base.Awake();
            if (ShuffleLayouts)
            {
                layouts = LevelLayouts.Shuffle();
            }
            else
            {
                layouts = LevelLayouts;
            }
            SelectLayout(layoutIndex);
        }

        public void SelectLayout(int index)
        {
            GameObject activeLayout = null;
            // Every other layout is deactivated, and the chosen one is activated only after the
            // loop.
            for (int i = 0; i < layouts.Length; i++)
            {
                if (i == index)
                {
                    activeLayout = layouts[i];
                }
                else
                {
                    layouts[i].SetActive(false);
                }
            }
            activeLayout.SetActive(true);
            if (Pathfinding.Instance != null)
            {
                Pathfinding.Instance.BuildGraph();
            }
        }

        public override void OnLevelReset()
        {
            base.OnLevelReset();
            // The index advances with wraparound; with 3 layouts, index 2 becomes 3 % 3 = 0.
            layoutIndex = ++layoutIndex % layouts.Length;
            SelectLayout(layoutIndex);
        }
    }
}
