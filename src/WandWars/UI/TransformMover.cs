/*
 * Tweens its transform to one of several inspector-defined positions chosen by index. Each call
 * stops any running tween first, and an index at or beyond the array length is ignored.
 * UseUnscaledTime drives the tween with unscaled delta time, so it keeps running while time is
 * paused.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
	public class TransformMover : MonoBehaviour
	{
		[System.Serializable]
		public class MoveCommand
		{
			public Vector3 Position;
			public float Duration;
			public EaseType EaseType;
		}

		public bool UseUnscaledTime;
		public MoveCommand[] MoveCommands;

		public void Move(int moveCommandIndex)
		{
			if (moveCommandIndex < MoveCommands.Length)
			{
				var moveCommand = MoveCommands[moveCommandIndex];
				StopAllCoroutines();
				if (UseUnscaledTime)
				{
					StartCoroutine(transform.MoveTo(moveCommand.Position, moveCommand.Duration, Ease.FromType(moveCommand.EaseType), GetTime));
				}
				else
				{
					StartCoroutine(transform.MoveTo(moveCommand.Position, moveCommand.Duration, moveCommand.EaseType));
				}
			}

		}

		private float GetTime()
		{
			return Time.unscaledDeltaTime;
		}
	}
}
