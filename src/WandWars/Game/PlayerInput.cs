/*
 * Turns each player's controller into commands for the ICharacterActor on the same object, once
 * per frame. Action sets are made once per device and kept in a static dictionary, so every
 * PlayerInput set up with one device shares its bindings. Setup must give a device before Update
 * sends anything, and the static Enabled switch gates every instance at once. A and X send both
 * press and release, B sends only press, and Y reaches AbilityFour only when the actor is a
 * PlayerController.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;

namespace WandWars
{
    public class PlayerInput : MonoBehaviour
    {
        /// <summary>
        /// False by default, so no instance acts until something sets it.
        /// </summary>
        public static bool Enabled;

        public static readonly Color IdleLightBarColor = Color.white;

        // one action set per device, shared by the player and all of its entities
        private static readonly Dictionary<InputDevice, PlayerActions> actionsByDevice = new Dictionary<InputDevice, PlayerActions>();

        private ICharacterActor actor;
        private PlayerActions actions;

        public InputDevice InputDevice { get; private set; }

        public static PlayerActions GetActionsForDevice(InputDevice device)
        {
            PlayerActions actions;
            if (!actionsByDevice.TryGetValue(device, out actions))
            {
                actions = new PlayerActions();
                actions.Device = device;
                actions.CreateDefaultBindings();
                actionsByDevice.Add(device, actions);
            }
            return actions;
        }

        public static void SetAllDevicesColor(Color color)
        {
            foreach (InputDevice device in InputManager.Devices)
            {
                device.SetDeviceColor(color);
            }
        }

        public void Setup(InputDevice device)
        {
            InputDevice = device;
            // A null device leaves no actions, so Update sends nothing.
            actions = device != null ? GetActionsForDevice(device) : null;
        }

        private void Awake()
        {
            // Looked up only once here; an actor added later is not seen.
            actor = GetComponent<ICharacterActor>();
        }

        private void Update()
        {
            if (!Enabled || actions == null || actor == null)
            {
                return;
            }

            Vector2 direction = new Vector2(actions.Move.X, actions.Move.Y);
            if (direction != Vector2.zero)
            {
                // A diagonal of (1, 1) has length 1.41 and becomes (0.71, 0.71); a half push such
                // as (0.5, 0) keeps its length.
                new MoveCommand(direction.sqrMagnitude > 1f ? direction.normalized : direction).Execute(actor);
            }

            if (actions.A.WasPressed)
            {
                new AbilityOneCommand().Execute(actor);
            }
            if (actions.A.WasReleased)
            {
                new AbilityOneReleaseCommand().Execute(actor);
            }
            if (actions.B.WasPressed)
            {
                new AbilityTwoCommand().Execute(actor);
            }
            if (actions.X.WasPressed)
            {
                new AbilityThreeCommand().Execute(actor);
            }
            if (actions.X.WasReleased)
            {
                new AbilityThreeReleaseCommand().Execute(actor);
            }

            // AbilityFour is not part of ICharacterActor, hence the cast.
            PlayerController playerController = actor as PlayerController;
            if (playerController != null && actions.Y.WasPressed)
            {
                playerController.AbilityFour();
            }
        }
    }
}
