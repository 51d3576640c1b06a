/*
 * Acts as a goal that reacts to balls entering its 2D trigger, tints its sprites and particles on
 * request, and lists itself in Level.MerlinBallTargets while enabled. A ball that is not floating
 * scores when it has no owner or when its owner's SpellTag differs from this target's TeamTag. A
 * score spawns a tinted effect, implodes the ball, shakes the camera, plays a sound, and raises
 * both the C# event and the UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

namespace WandWars
{
	public class MerlinBallTarget : MonoBehaviour
	{
		[Range(0, 1)]
		public int TeamIndex;
		public event Action<int, Player> ReceivedBall;
		public Transform[] DefensePoints;
		public GameObject GoalEffect;
		public AudioClip GoalSound;
		public int TeamTag { get; set; }
		public SpriteRenderer[] SpritesToColor;
		public ParticleSystem[] ParticleSystemsToColor;
		public UnityEvent OnReceivedBall;
		
		public void SetColor(Color color)
		{
			foreach (var sprite in SpritesToColor)
			{
				sprite.color = color;
			}
			foreach (var ps in ParticleSystemsToColor)
			{
				ps.startColor = color;
			}
		}
		void OnTriggerEnter2D(Collider2D col)
		{
			if (col.gameObject.CompareTag("Ball"))
			{
				var ball = col.gameObject.GetComponent<Ball>();
				if (ball != null && ball.State != Ball.BallState.Floating)
				{
					bool validGoal = false;
					// The scorer stays null for a ball with no owner, so ReceivedBall subscribers
					// can receive a null Player.
					Player scorer = null;
					if (ball.Owner != null)
					{
						scorer = ball.Owner.Player;
						//only give a goal if we were scored on
						if (ball.Owner.SpellTag != TeamTag)
						{
							validGoal = true;
						}
					}
					else
					{
						validGoal = true;
					}

					if (validGoal)
					{
						// The effect is rotated to face against the ball's direction of travel.
						var rot = (-ball.Direction).ToZQuaternion();
						var effect = Staple.Scene.InstantiateInScene(GoalEffect, ball.transform.position, rot) as GameObject;
						effect.GetComponentInChildren<ParticleSystem>().startColor = ball.SpellColor;
						ball.Implode();
						CameraController.Camera.Shake(0.6f, 0.4f);
						AudioSourcePool.Instance.PlayAtPoint(GoalSound, effect.transform.position);
						// The delegate is null when there are no subscribers, so it is checked
						// before the call.
						if (ReceivedBall != null)
						{
							ReceivedBall(TeamIndex, scorer);
						}
						OnReceivedBall.Invoke();
					}
				}
			}
		}

		void OnEnable()
		{
			Level.MerlinBallTargets.Add(this);
		}

		void OnDisable()
		{
			Level.MerlinBallTargets.Remove(this);
		}
	}
}
