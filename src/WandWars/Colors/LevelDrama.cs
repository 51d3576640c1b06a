/*
 * Per-level drama colors; enabling it makes it the static config that DramaDirector reads.
 */
using UnityEngine;

namespace WandWars
{
	public class LevelDrama : MonoBehaviour
	{
		public DramaColorConfig DramaColorConfig;
		public bool UseSuperLuminalConfig;
		public DramaColorConfig SuperLuminalConfig;

		private void OnEnable()
		{
			DramaDirector.LevelConfig = this;
		}
	}
}
