// Replacement of InControl's KeyBindingSource: an action's binding to a key, read through UnityEngine.Input
// whatever device the action set has.
using System;
using UnityEngine;

namespace InControl
{
    public class KeyBindingSource : BindingSource
    {
        private readonly KeyCode keyCode;

        /// <summary>The key is the KeyCode of the same name; one that UnityEngine.Input does not have is never down.</summary>
        public KeyBindingSource(Key key)
        {
            Enum.TryParse(key.ToString(), out keyCode);
        }

        internal override float GetValue(InputDevice inputDevice)
        {
            return keyCode != KeyCode.None && Input.GetKey(keyCode) ? 1f : 0f;
        }
    }
}
