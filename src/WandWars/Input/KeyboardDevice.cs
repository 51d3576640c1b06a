/*
 * Presents the keyboard to InControl as a gamepad. The constructor registers four left-stick
 * directions and four action buttons, binding each to a key read from Game.KeyboardSettings at
 * that moment, plus Return as an extra key for Action1. Each Update polls every key, pushes its
 * on/off state into the matching control and then commits the tick. Because the bindings are read
 * only in the constructor, changing KeyboardSettings later does not affect an existing instance.
 */
using InControl;
using UnityEngine;

namespace WandWars
{
	public class KeyboardDevice : InputDevice
	{
		InputControlSource left;
		InputControlSource right;
		InputControlSource up;
		InputControlSource down;

		InputControlSource x;
		InputControlSource a;
		InputControlSource b;

		InputControlSource y;
		InputControlSource returnKey;

		/// <summary>
		/// The display names follow the gamepad layout. Action1 to Action4 are A, B, X and Y, bound
		/// from the settings fields of the same letters.
		/// </summary>
		public KeyboardDevice() : base("Keyboard")
		{
			AddControl(InputControlType.LeftStickLeft, "Left Stick Left");
			AddControl(InputControlType.LeftStickRight, "Left Stick Right");
			AddControl(InputControlType.LeftStickUp, "Left Stick Up");
			AddControl(InputControlType.LeftStickDown, "Left Stick Down");
			AddControl(InputControlType.Action1, "A");
			AddControl(InputControlType.Action2, "B");
			AddControl(InputControlType.Action3, "X");
			AddControl(InputControlType.Action4, "Y");

			left = new UnityKeyCodeSource(Game.KeyboardSettings.Left);
			right = new UnityKeyCodeSource(Game.KeyboardSettings.Right);
			up = new UnityKeyCodeSource(Game.KeyboardSettings.Up);
			down = new UnityKeyCodeSource(Game.KeyboardSettings.Down);

			x = new UnityKeyCodeSource(Game.KeyboardSettings.X);
			a = new UnityKeyCodeSource(Game.KeyboardSettings.A);
			b = new UnityKeyCodeSource(Game.KeyboardSettings.B);
			y = new UnityKeyCodeSource(Game.KeyboardSettings.Y);
			returnKey = new UnityKeyCodeSource(KeyCode.Return);
		}

		/// <summary>
		/// Each stick direction is a separate digital control, so diagonals come from pressing two
		/// keys at once and there are no analog values.
		/// </summary>
		public override void Update(ulong updateTick, float deltaTime)
		{
			UpdateWithState(InputControlType.LeftStickLeft, left.GetState(null), updateTick, deltaTime);
			UpdateWithState(InputControlType.LeftStickRight, right.GetState(null), updateTick, deltaTime);
			UpdateWithState(InputControlType.LeftStickUp, up.GetState(null), updateTick, deltaTime);
			UpdateWithState(InputControlType.LeftStickDown, down.GetState(null), updateTick, deltaTime);
			// Action1 reads as pressed when either the bound A key or Return is down.
			UpdateWithState(InputControlType.Action1, a.GetState(null) || returnKey.GetState(null), updateTick, deltaTime);
			UpdateWithState(InputControlType.Action2, b.GetState(null), updateTick, deltaTime);
			UpdateWithState(InputControlType.Action3, x.GetState(null), updateTick, deltaTime);
			UpdateWithState(InputControlType.Action4, y.GetState(null), updateTick, deltaTime);

			// Commit finalizes this tick's control states after all eight have been set.
			Commit(updateTick, deltaTime);
		}
	}
}
