/*
 * Serializable pair of a tag string and a sprite, editable in the inspector.
 */
using System;
using UnityEngine;

namespace WandWars
{
    [Serializable]
    public class Emoji
    {
        public string Tag;
        public Sprite Sprite;
    }
}
