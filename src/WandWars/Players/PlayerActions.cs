/*
 * Defines one InControl action set per player: four face buttons, four directions, and a Move
 * two-axis action built from the directions. Default bindings are added only when
 * CreateDefaultBindings is called.
 */
using InControl;
using UnityEngine;

namespace WandWars
{
	public class PlayerActions : PlayerActionSet
	{
		public PlayerAction A;

		public PlayerAction B;

		public PlayerAction X;

		public PlayerAction Y;

		public PlayerAction Left;

		public PlayerAction Right;

		public PlayerAction Up;

		public PlayerAction Down;

		public PlayerTwoAxisAction Move;

		public PlayerActions()
		{
			A = CreatePlayerAction("A");
			B = CreatePlayerAction("B");
			X = CreatePlayerAction("X");
			Y = CreatePlayerAction("Y");
			Left = CreatePlayerAction("Left");
			Right = CreatePlayerAction("Right");
			Up = CreatePlayerAction("Up");
			Down = CreatePlayerAction("Down");
			// Move reads negative X from Left and positive from Right, and negative Y from Down
			// and positive from Up.
			Move = CreateTwoAxisPlayerAction(Left, Right, Down, Up);
		}

		public void CreateDefaultBindings()
		{
			A.AddDefaultBinding(InputControlType.Action1);
			B.AddDefaultBinding(InputControlType.Action2);
			X.AddDefaultBinding(InputControlType.Action3);
			Y.AddDefaultBinding(InputControlType.Action4);
			// Each direction is bound to both the left stick and the D-pad, so either one drives
			// Move.
			Left.AddDefaultBinding(InputControlType.LeftStickLeft);
			Right.AddDefaultBinding(InputControlType.LeftStickRight);
			Up.AddDefaultBinding(InputControlType.LeftStickUp);
			Down.AddDefaultBinding(InputControlType.LeftStickDown);
			Left.AddDefaultBinding(InputControlType.DPadLeft);
			Right.AddDefaultBinding(InputControlType.DPadRight);
			Up.AddDefaultBinding(InputControlType.DPadUp);
			Down.AddDefaultBinding(InputControlType.DPadDown);
		}
	}
}
