// Replacement of InControl's InputManager: the attached devices, the one in use, and the per-frame update
// (hung on the frame runner's FrameStarted, after UnityEngine.Input's keys are set for the frame) that has
// each device take its controls' state and then each action set read its bindings.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        private static readonly List<InputDevice> devices = new List<InputDevice>();
        private static readonly List<PlayerActionSet> actionSets = new List<PlayerActionSet>();
        private static ulong updateTick;

        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;
        public static event Action<InputDevice> OnActiveDeviceChanged;

        static InputManager()
        {
            Devices = devices.AsReadOnly();
            ActiveDevice = InputDevice.Null;
            FrameRunner.FrameStarted += Update;
        }

        public static ReadOnlyCollection<InputDevice> Devices { get; private set; }

        /// <summary>The device a player used last (the first attached while none has been used; a device that
        /// is never pressed when none is attached).</summary>
        public static InputDevice ActiveDevice { get; private set; }

        public static void AttachDevice(InputDevice inputDevice)
        {
            if (devices.Contains(inputDevice))
                return;
            devices.Add(inputDevice);
            if (OnDeviceAttached != null)
                OnDeviceAttached(inputDevice);
            if (ActiveDevice == InputDevice.Null)
                SetActiveDevice(inputDevice);
        }

        public static void DetachDevice(InputDevice inputDevice)
        {
            if (!devices.Remove(inputDevice))
                return;
            if (OnDeviceDetached != null)
                OnDeviceDetached(inputDevice);
            if (ActiveDevice == inputDevice)
                SetActiveDevice(LastUsedDevice() ?? InputDevice.Null);
        }

        internal static void AddActionSet(PlayerActionSet actionSet)
        {
            actionSets.Add(actionSet);
        }

        internal static void RemoveActionSet(PlayerActionSet actionSet)
        {
            actionSets.Remove(actionSet);
        }

        private static void Update()
        {
            updateTick++;
            foreach (InputDevice device in devices.ToArray())
                device.Update(updateTick, Time.unscaledDeltaTime);
            InputDevice used = LastUsedDevice();
            if (used != null && used.LastInputTick == updateTick && used != ActiveDevice)
                SetActiveDevice(used);
            foreach (PlayerActionSet actionSet in actionSets.ToArray())
                actionSet.Update();
        }

        private static InputDevice LastUsedDevice()
        {
            InputDevice last = null;
            foreach (InputDevice device in devices)
                if (last == null || device.LastInputTick > last.LastInputTick)
                    last = device;
            return last;
        }

        private static void SetActiveDevice(InputDevice inputDevice)
        {
            ActiveDevice = inputDevice;
            if (OnActiveDeviceChanged != null)
                OnActiveDeviceChanged(inputDevice);
        }
    }
}
