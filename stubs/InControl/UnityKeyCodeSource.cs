// Replacement of InControl's UnityKeyCodeSource: a control source read from a key, through UnityEngine.Input.
using UnityEngine;

namespace InControl
{
    public class UnityKeyCodeSource : InputControlSource
    {
        private readonly KeyCode keyCode;

        public UnityKeyCodeSource(KeyCode keyCode)
        {
            this.keyCode = keyCode;
        }

        public bool GetState(InputDevice inputDevice)
        {
            return Input.GetKey(keyCode);
        }
    }
}
