// Replacement of InControl's InputDevice: a named device with its controls by InputControlType. Each frame
// InputManager has it take its controls' state (Update) and commit it; a custom device overrides Update to
// read its own sources. There is no hardware: a plain device is held by the players' hands (SetControlValue).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InControl
{
    public class InputDevice
    {
        internal static readonly InputDevice Null = new InputDevice("None");

        private static readonly InputControlType[] buttons =
        {
            InputControlType.Action1, InputControlType.Action2, InputControlType.Action3, InputControlType.Action4,
            InputControlType.RightBumper, InputControlType.Start, InputControlType.Menu
        };

        private readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();
        private readonly Dictionary<InputControlType, float> held = new Dictionary<InputControlType, float>();

        /// <summary>The update in which a player last moved one of its controls.</summary>
        internal ulong LastInputTick;

        public InputDevice(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>The motors' strength as last set by Vibrate (0 when still); the stand-in has no motors to run.</summary>
        public float Vibration { get; private set; }

        /// <summary>The light bar's colour as last set by SetLightColor; the stand-in has no light to show it.</summary>
        public Color LightColor { get; private set; }

        public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
        public InputControl Action2 { get { return GetControl(InputControlType.Action2); } }
        public InputControl Action3 { get { return GetControl(InputControlType.Action3); } }
        public InputControl Action4 { get { return GetControl(InputControlType.Action4); } }
        public InputControl RightBumper { get { return GetControl(InputControlType.RightBumper); } }
        public InputControl LeftTrigger { get { return GetControl(InputControlType.LeftTrigger); } }

        /// <summary>The way the player points: the left stick or the d-pad, whichever is pushed further.</summary>
        public TwoAxisInputControl Direction { get; } = new TwoAxisInputControl();

        public bool CommandWasPressed
        {
            get { return GetControl(InputControlType.Start).WasPressed || GetControl(InputControlType.Menu).WasPressed; }
        }

        public bool AnyButton
        {
            get { return controls.Values.Any(c => c.IsPressed && buttons.Contains(c.Target)); }
        }

        /// <summary>The device's control of that type; one it has not named reads as never pressed.</summary>
        public InputControl GetControl(InputControlType controlType)
        {
            InputControl control;
            if (!controls.TryGetValue(controlType, out control))
                control = AddControl(controlType, controlType.ToString());
            return control;
        }

        public void SetLightColor(Color color)
        {
            LightColor = color;
        }

        public void Vibrate(float intensity)
        {
            Vibration = intensity;
        }

        /// <summary>Stand-in only, the player's hand on a plain device: holds a control at a value (1 pressed, 0 let go,
        /// between for a stick pushed part way); the device takes it on its next update.</summary>
        public void SetControlValue(InputControlType controlType, float value)
        {
            held[controlType] = value;
        }

        /// <summary>Takes this frame's state of the controls; a plain device takes what the players hold.</summary>
        public virtual void Update(ulong updateTick, float deltaTime)
        {
            foreach (KeyValuePair<InputControlType, float> pair in held)
                GetControl(pair.Key).UpdateWithValue(pair.Value);
            Commit(updateTick, deltaTime);
        }

        protected InputControl AddControl(InputControlType controlType, string handle)
        {
            InputControl control = new InputControl(handle, controlType);
            controls[controlType] = control;
            return control;
        }

        protected void UpdateWithState(InputControlType controlType, bool state, ulong updateTick, float deltaTime)
        {
            GetControl(controlType).UpdateWithValue(state ? 1f : 0f);
        }

        /// <summary>Makes this frame's state the one the game reads, and notes whether a player used the device.</summary>
        protected void Commit(ulong updateTick, float deltaTime)
        {
            foreach (InputControl control in controls.Values)
            {
                float before = control.Value;
                control.Commit();
                if (control.Value > 0f && control.Value != before)
                    LastInputTick = updateTick;
            }
            float stickX = Axis(InputControlType.LeftStickLeft, InputControlType.LeftStickRight);
            float stickY = Axis(InputControlType.LeftStickDown, InputControlType.LeftStickUp);
            float padX = Axis(InputControlType.DPadLeft, InputControlType.DPadRight);
            float padY = Axis(InputControlType.DPadDown, InputControlType.DPadUp);
            bool pad = padX * padX + padY * padY > stickX * stickX + stickY * stickY;
            Direction.CommitWithAxes(pad ? padX : stickX, pad ? padY : stickY);
        }

        private float Axis(InputControlType negative, InputControlType positive)
        {
            return GetControl(positive).Value - GetControl(negative).Value;
        }
    }
}
