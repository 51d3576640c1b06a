/*
 * Key logic that opens a TreasureChest when its trigger touches a collider on TreasureColliderMask
 * that has one, then expires and destroys itself.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	[RequireComponent(typeof(Rigidbody2D))]
	public class TreasureKey : PowerupLogic
	{
		public LayerMask TreasureColliderMask;

		public override void Activate()
		{
			Entity.SpellOwner.AddIgnoreCollider(GetComponentsInChildren<Collider2D>());
		}

		private void OnTriggerEnter2D(Collider2D col2D)
		{
			if (TreasureColliderMask.Contains(col2D.gameObject.layer))
			{
				// Colliders on the mask layers that have no TreasureChest are ignored, and the key
				// stays.
				var chest = col2D.GetComponent<TreasureChest>();
				if (chest != null)
				{
					chest.Open();
					Use();
				}
			}
		}

		public override void Use()
		{
			NotifyExpired();
			Destroy(gameObject);
		}
	}
}
