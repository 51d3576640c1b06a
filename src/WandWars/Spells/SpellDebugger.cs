/*
 * Holds a list of spells, a selected index and a spell owner.
 */
using UnityEngine;

namespace WandWars
{
    public class SpellDebugger : MonoBehaviour
    {
        public Spell[] Spells;

        public int CurrentSpellIndex;

        private SpellOwner owner = new SpellOwner();
    }
}
