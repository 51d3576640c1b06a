/*
 * Rumbles a controller for a set time and tracks one timer coroutine per device. It stops all
 * rumble when the component is disabled.
 */
using InControl;
using Staple;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
	public class InputVibrator : Singleton<InputVibrator>
	{
		private Dictionary<InputDevice, Coroutine> currentVibrations = new Dictionary<InputDevice, Coroutine>();

		public void Vibrate(InputDevice device, float intensity, float time)
		{
			// Skipped entirely when vibration is turned off in Game.Settings or when no device is
			// given.
			if (!Game.Settings.ControllerVibration || device == null) return;
			
			Coroutine currentVibration = null;

			// Stopping the earlier coroutine keeps its end step from zeroing the motor partway
			// through this newer vibration. The new intensity and time replace the old ones.
			if (currentVibrations.TryGetValue(device, out currentVibration))
			{
				StopCoroutine(currentVibration);
			}

			currentVibrations[device] = StartCoroutine(VibrateAsync(device, intensity, time));
		}

		private IEnumerator VibrateAsync(InputDevice device, float intensity, float time)
		{
			device.Vibrate(intensity);

			while (time > 0f)
			{
				// Unscaled time lets the rumble end even while the game is paused at scale 0.
				time -= Time.unscaledDeltaTime;
				yield return null;
			}

			if (device != null)
			{
				device.Vibrate(0);
			}
		}

		private void OnDisable()
		{
			foreach (var device in InputManager.Devices)
			{
				device.Vibrate(0);
			}
		}
	}
}
