/*
 * Serializable stage description set in the inspector. Locked combines the Hidden flag with unlock
 * progress looked up by the lowercased scene name.
 */
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace WandWars
{
	[System.Serializable]
	public class Stage
	{
		public string DisplayName;
		public string SceneName;
		public bool Hidden;
		public bool ExcludeFromRandom;
		public Sprite Image;
		public Sprite Border;
		public Color Color = Color.blue;
		public int Order;

		public bool Locked
		{
			get
			{
				return Hidden || !Game.Progress.IsUnlocked(SceneName.ToLower());
			}
		}
	}
}
