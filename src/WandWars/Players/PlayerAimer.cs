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
			PlayerAimerArrow[] array = aimers.ToArray();
			foreach (PlayerAimerArrow playerAimerArrow in array)
			{
				playerAimerArrow.Graphic.color = AimerColor;
			}
		}

		private void Update()
		{
			int count = aimers.Count;
			if (catchSpell.Holding)
			{
				int count2 = catchSpell.HeldBalls.Count;
				if (count < count2)
				{
					int num = count2 - count;
					for (int i = 0; i < num; i++)
					{
						AddAimer();
					}
				}
				for (int j = 0; j < aimers.Count; j++)
				{
					if (j < count2)
					{
						PlayerAimerArrow playerAimerArrow = aimers[j];
						CatchSpell.BallInfo ballInfo = catchSpell.HeldBalls[j];
						if (ballInfo.Ball != null)
						{
							playerAimerArrow.gameObject.SetActive(value: true);
							Vector2 direction = catchSpell.Direction;
							playerAimerArrow.transform.localScale = Vector3.one * Mathf.Min(ballInfo.TimeSinceCatch / aimerScaleInTime, 1f);
							playerAimerArrow.transform.position = ballInfo.Ball.transform.position + direction.ToVector3() * ballInfo.Ball.Radius;
							playerAimerArrow.transform.rotation = direction.ToZQuaternion();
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
				for (int k = 0; k < count; k++)
				{
					aimers[k].gameObject.SetActive(value: false);
				}
			}
		}

		private void AddAimer()
		{
			Transform transform = this.InstantiateAndParent<Transform>(Game.GlobalResources.PlayerAimerPrefab);
			PlayerAimerArrow component = transform.GetComponent<PlayerAimerArrow>();
			component.Graphic.color = AimerColor;
			component.gameObject.SetActive(value: false);
			aimers.Add(component);
		}
	}
}
