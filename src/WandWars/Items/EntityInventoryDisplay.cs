/*
 * Shows floating HUD sprites above an entity for its Ultimate and Other items. Setup subscribes to
 * the inventory's pickup and removal events, which create or destroy one sprite per item. Each
 * frame Update lays them out in a centred row that SmoothDamp moves toward. When there are more
 * than MaxVisibleItems, the earliest entries in the dictionary's enumeration are hidden.
 */
using System;
using System.Collections.Generic;
using Staple;
using UnityEngine;

namespace WandWars
{
	public class EntityInventoryDisplay : MonoBehaviour
	{
		public float ItemCellSize = 0.5f;
		public float SmoothDamp = 0.15f;
		public float YOffsetFromEntityCenter = 1.2f;

		// the max amount of items we want to display/recycle
		public int MaxVisibleItems = 4;

		private EntityInventory inventory;
		private Vector3 wobble;

		private Dictionary<PowerupItem,HUDSpriteData> itemHUDSpritePairs = new Dictionary<PowerupItem,HUDSpriteData>();

		public void Setup(EntityInventory inventory)
		{
			this.inventory = inventory;
			
			this.transform.localPosition = new Vector3(0f, YOffsetFromEntityCenter, 0f);
			// Paired with the unsubscription in OnDestroy so the inventory does not keep calling a
			// destroyed display.
			inventory.ItemPickedUp += ItemPickedUp;
			inventory.ItemRemoved += ItemRemoved;
		}

		void OnDestroy()
		{
			if (this.inventory != null)
			{
				this.inventory.ItemPickedUp -= ItemPickedUp;
				this.inventory.ItemRemoved -= ItemRemoved;
			}
		}

		void ItemPickedUp(PowerupItem item)
		{
			if (item.PowerupType == PowerupType.Ultimate || item.PowerupType == PowerupType.Other)
			{
				//display it
				var go = new GameObject("item_" + itemHUDSpritePairs.Count);
				go.layer = UnitySettings.Layers.Items;
				var spriteRenderer = go.AddComponent<SpriteRenderer>();
				spriteRenderer.material = Game.GlobalResources.DefaultSpriteMaterial;
				spriteRenderer.sprite = item.HUDSprite;
				// New sprites start fully transparent.
				spriteRenderer.color = Color.white.Alpha(0);
				spriteRenderer.sortingLayerName = "HUD";
				spriteRenderer.sortingOrder = -100;
				go.transform.SetParent(this.transform, false);

				HUDSpriteData hudSpriteData = new HUDSpriteData {Transform = go.transform};

				itemHUDSpritePairs.Add(item, hudSpriteData);
			}
		}

		void ItemRemoved(PowerupItem item)
		{
			if (item.PowerupType == PowerupType.Ultimate || item.PowerupType == PowerupType.Other)
			{
				//destroy display
				UnityEngine.Object.Destroy(itemHUDSpritePairs [item].Transform.gameObject);
				itemHUDSpritePairs.Remove(item);
			}
		}

		void Update()
		{
			int index = 0;

			int visibleItemCount = Mathf.Min(itemHUDSpritePairs.Count, MaxVisibleItems);
			// With 6 items and MaxVisibleItems 4, 2 are hidden and 4 are shown.
			int numberOfItemsToStartCycling = Mathf.Max(0, itemHUDSpritePairs.Count - MaxVisibleItems);

			foreach(var hudSpritePair in itemHUDSpritePairs)
			{
				var hudSpriteData = hudSpritePair.Value;

				// disable if not part of vis
				hudSpriteData.Transform.gameObject.SetActive(index >= numberOfItemsToStartCycling);

				// Centres the visible row on this object. With 4 visible and a cell size of 0.5,
				// slot 0 targets x = 0.5 × (0 + 0.5 − 2) = −0.75 and slot 3 targets 0.75. Hidden
				// entries get negative slots but are inactive.
				Vector2 target = new Vector2(ItemCellSize * ((index - numberOfItemsToStartCycling) + 0.5f - visibleItemCount * 0.5f), 0);

				hudSpriteData.Transform.localPosition = Vector3.SmoothDamp(hudSpriteData.Transform.localPosition, target.ToVector3(), ref hudSpriteData.Velocity, SmoothDamp);

				index++;
			}

		}		

		private class HUDSpriteData
		{
			public Transform Transform;
			/// <summary>
			/// Per-sprite SmoothDamp velocity, carried between frames by ref.
			/// </summary>
			public Vector3 Velocity = Vector3.one;
		}
	}
}
