/*
 * A serializable bundle of spell prefab, chance, per-spell-proc flag and sound clip.
 */
using System;
using UnityEngine;

namespace WandWars
{
    [Serializable]
    public struct SpellProc
    {
        public Spell Prefab;
        public float Chance;
        public bool PerSpellProc;
        public AudioClip Sound;
    }
}
