/*
 * Asset wrapper that stores one BossSettings as a ScriptableObject.
 */
using UnityEngine;

namespace WandWars
{
	[CreateAssetMenu]
	public class BossSettingsResource : ScriptableObject
	{
		public BossSettings BossSettings;
	}
}
