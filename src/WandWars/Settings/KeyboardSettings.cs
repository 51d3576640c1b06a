/*
 * Saved keyboard bindings for the four directions and the four gamepad-style buttons. They default
 * to the arrow keys, with C, X, V and Space for A, B, X and Y, and KeyboardDevice reads them when
 * it is constructed.
 */
using System;
using FullSerializer;
using Staple;
using UnityEngine;

namespace WandWars
{
	[Serializable]
	[fsObject]
	public class KeyboardSettings : SaveFile<KeyboardSettings>
	{
		public KeyCode Left = KeyCode.LeftArrow;
		public KeyCode Right = KeyCode.RightArrow;
		public KeyCode Up = KeyCode.UpArrow;
		public KeyCode Down = KeyCode.DownArrow;
		public KeyCode A = KeyCode.C;
		public KeyCode B = KeyCode.X;
		public KeyCode X = KeyCode.V;
		public KeyCode Y = KeyCode.Space;
	}
}
