/*
 * Holds the two sprites PlayerAimer tints: Graphic gets AimerColor, InnerGraphic gets launch-delay
 * alpha.
 */
using UnityEngine;

namespace WandWars
{
	public class PlayerAimerArrow : MonoBehaviour
	{
		public SpriteRenderer Graphic;

		public SpriteRenderer InnerGraphic;
	}
}
