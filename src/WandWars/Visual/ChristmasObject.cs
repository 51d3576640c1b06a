/*
 * Deactivates its game object on wake unless the game reports Christmas.
 */
using UnityEngine;

namespace WandWars
{
	public class ChristmasObject : MonoBehaviour
	{
		private void Awake()
		{
			if(!Game.Instance.IsChristmas())
			{
				gameObject.SetActive(false);
			}
		}
	}
}
