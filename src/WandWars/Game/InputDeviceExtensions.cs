using InControl;
using UnityEngine;

namespace WandWars
{
    // Lights a controller in the colour of its player, its character or its team; white when idle.
    public static class InputDeviceExtensions
    {
        /// <summary>
        /// Overloads pass a plain colour, the player's colour or the character's colour; all end in
        /// InControl's SetLightColor.
        /// </summary>
        public static void SetDeviceColor(this InputDevice device, Color color)
        {
            device.SetLightColor(color);
        }

        public static void SetDeviceColor(this InputDevice device, Player player)
        {
            device.SetDeviceColor(player.Color);
        }

        public static void SetDeviceColor(this InputDevice device, Character character)
        {
            device.SetDeviceColor(character.Color);
        }

        /// <summary>
        /// Changing PlayerInput.IdleLightBarColor changes the colour every reset controller returns
        /// to.
        /// </summary>
        public static void SetDefaultDeviceColor(this InputDevice device)
        {
            device.SetDeviceColor(PlayerInput.IdleLightBarColor);
        }
    }
}
