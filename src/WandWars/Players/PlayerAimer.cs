/*
 * Draws an aim arrow for each ball the controller's CatchSpell is holding. Arrows come from a pool
 * that starts with two and grows to match the number of held balls, but never shrinks. Each frame
 * the arrows sit on the edge of each held ball, facing the catch direction, and scale in after the
 * catch; arrows not in use are hidden.
 */
using Staple;
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
	[RequireComponent(typeof(PlayerController))]
	public class PlayerAimer : MonoBehaviour
	{
		private PlayerController playerController;

		private CatchSpell catchSpell;

		/// <summary>
		/// Set by Player.AddEntity for team players. It is applied to the pool in Start and again
		/// each frame on shown arrows, so later changes still take effect.
		/// </summary>
		public Color AimerColor = Color.white;

		private List<PlayerAimerArrow> aimers = new List<PlayerAimerArrow>();

		private int initialPoolSize = 2;

		private float aimerScaleInTime = 0.15f;

		private void Awake()
		{
			playerController = GetComponent<PlayerController>();
			for (int i = 0; i < initialPoolSize; i++)
			{
				AddAimer();
			}
		}

		private void Start()
		{
			catchSpell = playerController.CatchSpell;
			foreach (PlayerAimerArrow aimer in aimers)
			{
				aimer.Graphic.color = AimerColor;
			}
		}

		private void Update()
		{
			int aimerCount = aimers.Count;
			// While nothing is held, every pooled arrow is hidden.
			if (catchSpell.Holding)
			{
				int heldBallCount = catchSpell.HeldBalls.Count;
				if (aimerCount < heldBallCount)
				{
					int missingAimers = heldBallCount - aimerCount;
					for (int i = 0; i < missingAimers; i++)
					{
						AddAimer();
					}
				}
				for (int j = 0; j < aimers.Count; j++)
				{
					if (j < heldBallCount)
					{
						PlayerAimerArrow playerAimerArrow = aimers[j];
						CatchSpell.BallInfo ballInfo = catchSpell.HeldBalls[j];
						if (ballInfo.Ball != null)
						{
							playerAimerArrow.gameObject.SetActive(value: true);
							Vector2 direction = catchSpell.Direction;
							// Scale grows linearly to full over aimerScaleInTime: 0.075 s after
							// the catch gives 0.5, and anything past 0.15 s stays at 1.
							playerAimerArrow.transform.localScale = Vector3.one * Mathf.Min(ballInfo.TimeSinceCatch / aimerScaleInTime, 1f);
							// Places the arrow on the ball's edge by moving from its center one
							// radius along the aim direction.
							playerAimerArrow.transform.position = ballInfo.Ball.transform.position + direction.ToVector3() * ballInfo.Ball.Radius;
							playerAimerArrow.transform.rotation = direction.ToZQuaternion();
							// The inner fill becomes more opaque as LaunchDelayPercent rises.
							playerAimerArrow.InnerGraphic.color = Color.white.Alpha(ballInfo.LaunchDelayPercent);
							playerAimerArrow.Graphic.color = AimerColor;
						}
						else
						{
							aimers[j].gameObject.SetActive(value: false);
						}
					}
					else
					{
						aimers[j].gameObject.SetActive(value: false);
					}
				}
			}
			else
			{
				for (int k = 0; k < aimerCount; k++)
				{
					aimers[k].gameObject.SetActive(value: false);
				}
			}
		}

		/// <summary>
		/// New arrows start hidden and tinted; Update shows them when needed.
		/// </summary>
		private void AddAimer()
		{
			Transform aimerTransform = this.InstantiateAndParent<Transform>(Game.GlobalResources.PlayerAimerPrefab);
			PlayerAimerArrow aimer = aimerTransform.GetComponent<PlayerAimerArrow>();
			aimer.Graphic.color = AimerColor;
			aimer.gameObject.SetActive(value: false);
			aimers.Add(aimer);
		}
	}
}
