/*
 * Keeps the powerups an entity has picked up and runs their pickup and removal. A circular sensor
 * trigger feeds overlapping item colliders into AddPowerupToInventory, which checks CanPickupItem,
 * re-parents the item and its logic under this object, records the logic and activates it. Each
 * powerup's logic is held three ways: in a per-type stack, in a pickup-ordered list, and as a bit
 * in PowerupStatus. RemovePowerup keeps those three in step, and it runs when a powerup expires,
 * when one is removed by name or when items are dropped. Awake must run before Start, because
 * Start uses the Entity and trigger that Awake sets up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Staple;
using UnityEngine;

namespace WandWars
{
	public class EntityInventory : MonoBehaviour
	{
		public const int MaxItemCount = 6;

		public bool Disabled;

		public PowerupStatus PowerupStatus;

		public System.Action<PowerupItem> ItemPickedUp;

		public System.Action<PowerupItem> ItemRemoved;
		
		public TriggerHelper ItemPickupTrigger { get; private set; }

		public float PickupRadius = 0.5f;	

		public GameEntity Entity { get; private set; }

		public int ItemCount { get; private set; }
		
		private Transform itemsContainer;
		private Transform logicContainer;
		private Dictionary<PowerupType, Stack<PowerupLogic>> powerups = new Dictionary<PowerupType, Stack<PowerupLogic>>();
		private List<PowerupLogic> pickedUpPowerups = new List<PowerupLogic>();

		public List<PowerupLogic> Powerups
		{
			get
			{	
				return this.pickedUpPowerups;
			}
		}
		
		/// <summary>
		/// Creates an empty stack for a type on first query, so a later Push in AddPowerup through
		/// the indexer finds the key; CanPickupItem always calls this before AddPowerup runs.
		/// </summary>
		public PowerupLogic GetPowerup(PowerupType type)
		{
			Stack<PowerupLogic> stack = null;
			this.powerups.TryGetValue(type, out stack);
			if (stack == null)
			{
				stack = new Stack<PowerupLogic>();
				this.powerups.Add(type, stack);
			}
			if (stack.Count > 0)
			{
				return stack.Peek();
			}
			return null;
		}

		public void SetEntity(GameEntity entity)
		{
			this.Entity = entity;
			transform.SetParent(this.Entity.transform, false);
		}

		void Awake()
		{
			this.SetEntity(GetComponentInParent<GameEntity>());

			// Sensor circle sits 0.1 units below this object's origin, with radius PickupRadius.
			this.ItemPickupTrigger = this.gameObject.AddTriggerHelperCircle<TriggerHelper>(UnitySettings.Layers.Sensors, new Vector2(0, -0.1f), PickupRadius, true, false);

			this.itemsContainer = new GameObject("items_container").transform;
			this.itemsContainer.SetParent(this.transform, false);
			this.itemsContainer.localPosition = Vector3.zero;

			this.logicContainer = new GameObject("logic_container").transform;
			this.logicContainer.SetParent(this.transform, false);
			this.logicContainer.localPosition = Vector3.zero;
		}

		void Start()
		{
			this.ItemPickupTrigger.TriggerStay += itemPickupTrigger_TriggerStay;
			this.Entity.SpellOwner.EntityColliders.Add(this.ItemPickupTrigger.TriggerCollider2D);
		}
		
		private void itemPickupTrigger_TriggerStay(Collider2D col)
		{
			// Only colliders on the Items layer count, and none count while Disabled is set.
			if (this.Disabled || col.gameObject.layer != UnitySettings.Layers.Items)
			{
				return;
			}
			PowerupItem item = col.gameObject.GetComponent<PowerupItem>();
			if (item != null)
			{
				this.AddPowerupToInventory(item, false);
			}
		}

		public void AddPowerupToInventory(PowerupItem powerupItem, bool disablePickupEffect = false)
		{
			if (!this.CanPickupItem(powerupItem))
			{
				return;
			}
			PowerupLogic newPowerup = powerupItem.Powerup;
			// The pickup only proceeds when the logic accepts this entity; otherwise the item is
			// left untouched.
			if (newPowerup.SetEntity(this.Entity))
			{
				newPowerup.Expired += this.powerup_Expired;
				
				powerupItem.DisablePickupEffect = disablePickupEffect;
				powerupItem.Pickup(this.Entity);
				
				newPowerup.Item.transform.SetParent(this.itemsContainer, false);
				newPowerup.transform.SetParent(this.logicContainer, false);

				powerupItem.gameObject.SetActive(false);

				// The logic is recorded before it is activated, so ItemCount and PowerupStatus
				// already include it during Activate.
				this.AddPowerup(newPowerup);
				newPowerup.gameObject.SetActive(true);
				newPowerup.Activate();

				this.Entity.Avatar.ItemPickup(newPowerup);

				if (this.ItemPickedUp != null)
				{
					this.ItemPickedUp(newPowerup.Item);
				}

				// An ultimate used on pickup casts its spell at once and is then used in the same
				// call.
				if (newPowerup.PowerupUseType == PowerupUseType.OnPickup && newPowerup.PowerupType == PowerupType.Ultimate)
				{
					Spell spell = this.Entity.InstantiateSpell(((UltimatePowerup)newPowerup).SpellPrefab);
					spell.Cast();
					newPowerup.Use();
				}

				// total cheater
				if (this.Entity != null && this.Entity.Player != null && !this.Entity.Player.IsBot 
					&& newPowerup.PowerupType == PowerupType.Ultimate && this.powerups[PowerupType.Ultimate].Count == MaxItemCount)
				{
					// Human players only; it fires when this pickup brings the ultimate stack to
					// exactly MaxItemCount.
					SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.MY_PRECIOUS, false);
				}
			}
		}

		private void powerup_Expired(PowerupLogic powerup)
		{
			powerup.Expired -= this.powerup_Expired;
			this.RemovePowerup(powerup);
		}

		private void AddPowerup(PowerupLogic powerup)
		{
			if (powerup.Item.IsInventoryItem())
			{
				this.ItemCount++;
			}
			// Each PowerupType value acts as a flag bit, and it is ORed in on every pickup of that
			// type.
			this.PowerupStatus = (PowerupStatus)((int)this.PowerupStatus | (int)powerup.PowerupType);
			this.powerups[powerup.PowerupType].Push(powerup);
			this.pickedUpPowerups.Add(powerup);
		}

		private void RemovePowerup(PowerupLogic powerup)
		{
			if (powerup.Item.IsInventoryItem())
			{
				this.ItemCount--;
			}
			// Rebuilds the stack without this powerup. Where enumerates from top to bottom, so the
			// list is reversed before the constructor pushes it. With A (bottom), B and C (top),
			// removing B enumerates C, A; reversing gives A, C, and A ends at the bottom and C on
			// top again.
			this.powerups[powerup.PowerupType] = new Stack<PowerupLogic>(this.powerups[powerup.PowerupType].Where(x => x != powerup).Reverse());
			// The type's flag is cleared only when no powerup of that type remains.
			if (this.powerups[powerup.PowerupType].Count == 0)
				this.PowerupStatus = (PowerupStatus)((int)this.PowerupStatus & ~(int)powerup.PowerupType);
			this.pickedUpPowerups.Remove(powerup);
			
			if (ItemRemoved != null)
				ItemRemoved(powerup.Item);

			if (powerup.Item != null)
			{
				Destroy(powerup.Item.gameObject);
			}
		}
		
		public void RemovePowerupByName (string powerupName)
		{
			// When several powerups share the name, the one picked up most recently is taken.
			var powerup = pickedUpPowerups.LastOrDefault(x => x.Item.PowerupName == powerupName);
			if (powerup != null)
			{
				if (powerupName == "shield" || powerupName == "haste")
				{
					// Shield and haste are consumed through Use instead of being removed here.
					powerup.Use();
				}
				else
				{
					RemovePowerup(powerup);
				}
			}
		}
		
		public void DropAllItems(bool removeFromInventory = true)
		{
			// Powerups is the live list that RemovePowerup shrinks, so i is stepped back after
			// each removal to reach the element that shifted into its slot.
			for (int i = 0; i < Powerups.Count; ++i)
			{
				var powerup = Powerups[i];
				if (powerup.Item.PowerupName == "shield" || powerup.Item.PowerupName == "haste")
					continue;
				
				if (Game.GlobalResources.Items.ContainsKey(powerup.Item.PowerupName))
				{
					var item = Scene.InstantiateInScene<PowerupItem>(Game.GlobalResources.Items[powerup.Item.PowerupName].Prefab, transform.position, Quaternion.identity);
					var rigidbody = item.GetOrAddComponent<Rigidbody2D>();
					if (rigidbody != null)
					{
						// The int overload of Range gives a magnitude from 10 to 49, scaling a
						// random direction inside the unit circle.
						Vector2 force = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(10, 50);
						rigidbody.AddForce(force, ForceMode2D.Impulse);
					}
				}
				
				if (removeFromInventory)
				{
					this.RemovePowerup(powerup);
					--i;
				}
			}
		}

		public bool CanPickupItem(PowerupItem item)
		{
			// hasty is special
			if (item.PowerupType == PowerupType.Haste && !(Entity.Avatar is PlayerAvatar))
			{
				return false;
			}

			// for now we don't let ppl hold spell scrolls
			if (item.PowerupType == PowerupType.SpellCard)
			{
				return false;
			}

			// check if we have room for item
			if (!(this.ItemCount >= MaxItemCount && item.IsInventoryItem()))
			{
				PowerupLogic logic = GetPowerup(item.PowerupType);
				if (logic == null || (logic != null && !item.Unique))
				{
					return true;
				}
			}
			return false;
		}
	}
}
