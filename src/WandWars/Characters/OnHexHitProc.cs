/*
 * Serializable named effect with a Chance value; the base Apply does nothing.
 */
using UnityEngine;

namespace WandWars
{
	[System.Serializable]
	public class OnHexHitProc
	{
		public string Name;

		public float Chance;

		public virtual void Apply(GameEntity entity, SpellOwner casterSpellOwner)
		{
			
		}
	}
}
