/*
 * A powerup pickup in the level, paired with a PowerupLogic component that does what the powerup
 * actually does. Awake gives the item a solid circle collider and a damped rigidbody, then creates
 * the logic from PowerupLogicPrefab as a child, links it back through Item and leaves it inactive.
 * OnEnable and OnDisable keep a static list of enabled items, which DestroyAll walks. Pickup marks
 * the item as held, raises PickedUp, stops the appear blink and plays a floating copy of the
 * sprite as a pickup effect. Logic subclasses get their carrier through SetEntity, can refuse it
 * by returning false, and report that they are used up through NotifyExpired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Staple;
using Staple.Effects;

namespace WandWars
{
	public abstract class PowerupLogic : MonoBehaviour
	{
		public PowerupItem Item { get; set; }
		/// <summary>
		/// These properties read through Item, so Item must be set before they are used;
		/// PowerupItem.Awake sets it right after creating the logic.
		/// </summary>
		public PowerupType PowerupType => Item.PowerupType;
		public PowerupUseType PowerupUseType => Item.PowerupUseType;
		public GameEntity Entity { get; protected set; }

		public event Action<PowerupLogic> Expired;

		/// <summary>
		/// The base version stores the entity and accepts it. Overrides return false to reject an
		/// entity without storing it.
		/// </summary>
		public virtual bool SetEntity(GameEntity entity)
		{
			Entity = entity;
			return true;
		}

		public virtual void Activate() { }

		public virtual void Use() { }

		public virtual void Drop() { }

		/// <summary>
		/// Raises Expired with this logic as the argument. Nothing happens when there are no
		/// subscribers.
		/// </summary>
		protected void NotifyExpired()
		{
			if (Expired != null)
			{
				Expired(this);
			}
		}
	}

	public class PowerupItem : MonoBehaviour, IDamagable
	{
		public event Action<PowerupItem> PickedUp;

		public const float RigidbodyDrag = 5.0f;
		/// <summary>
		/// Offset from the item's pivot up to its collider centre. It is used for the collider
		/// offset, for ColliderPosition and for where the smoke appears when the item is destroyed.
		/// </summary>
		public static Vector3 OffsetY = new Vector3(0.0f, 0.65f, 0.0f);
		private const float pickupRadius = 0.3f;
		private const float onEnableScaleAnimationTime = 0.3f;

		public string PowerupName;
		public PowerupLogic PowerupLogicPrefab;
		public bool Unique;

		public PowerupType PowerupType;
		public PowerupUseType PowerupUseType;

		public Transform Ground;
		public SpriteRenderer Sprite;
		public Sprite HUDSprite;
		public bool DisablePickupEffect;
		public AudioClip PickupSound;

		public PowerupLogic Powerup { get; private set; }

		public bool DisableOnStartGrowth { get; set; }
		public bool DisableOnEnableBlink { get; set; }

		protected Rigidbody2D rigidbody2D;
		protected CircleCollider2D pickupCollider;
		private IEnumerator blinkRoutine;
		private Vector3 initialScale;

		public Rigidbody2D Rigidbody2D => rigidbody2D;

		public bool IsInInventory { get; protected set; }
		public Vector3 ColliderPosition => transform.position + OffsetY;

		public bool IsInBubble { get; set; }
		public bool IsInCrystal { get; set; }

		public static List<PowerupItem> Items => allItems;
		/// <summary>
		/// Holds only enabled items: OnEnable adds each item and OnDisable removes it.
		/// </summary>
		private static List<PowerupItem> allItems = new List<PowerupItem>();

		public static void DestroyAll()
		{
			// Loops over a copy, because each destroyed item's OnDisable removes it from allItems.
			foreach (PowerupItem item in allItems.ToArray())
			{
				Destroy(item.gameObject);
			}
		}

		protected virtual void Awake()
		{
			gameObject.layer = UnitySettings.Layers.Items;

			// The collider is not a trigger, so the item collides physically, and a drag of 5
			// makes pushed items slow down quickly.
			pickupCollider = this.GetOrAddComponent<CircleCollider2D>();
			pickupCollider.isTrigger = false;
			pickupCollider.radius = pickupRadius;
			pickupCollider.offset = OffsetY;

			rigidbody2D = this.GetOrAddComponent<Rigidbody2D>();
			rigidbody2D.WakeUp();
			rigidbody2D.freezeRotation = true;
			rigidbody2D.mass = 1.0f;
			rigidbody2D.drag = RigidbodyDrag;

			// The scale is read here, before Start's growth animation starts from zero, so that
			// OnEnable can restore the real size every time the item is enabled again.
			initialScale = transform.localScale;

			// The logic object is made a child of the item and switched off right away, so none of
			// its behaviour runs while the item sits in the level.
			Powerup = this.InstantiateAndParent<PowerupLogic>(PowerupLogicPrefab);
			Powerup.Item = this;

			Powerup.gameObject.SetActive(false);
		}

		protected virtual void OnEnable()
		{
			// Registering here, and not in Awake, means an item hidden with SetActive(false) (as
			// the spawner does during its spawn effect) drops out of Items until it is shown
			// again.
			allItems.Add(this);

			transform.localScale = initialScale;

			if (!DisableOnEnableBlink)
			{
				if (Sprite != null)
				{
					var initialColor = Color.white;
					initialColor.a = 0.0f;

					var targetColor = Color.white;
					targetColor.a = 1.0f;

					// The routine is kept in a field so that Pickup can stop it if the item is
					// picked up in the middle of a blink.
					blinkRoutine = RendererRoutines.BlinkColorRoutine(Sprite, 0.05f, initialColor, targetColor, 0.5f);
					StartCoroutine(blinkRoutine);
				}
			}
			else
			{
				// When the blink is turned off, the sprite is made fully transparent.
				Sprite.color = Color.clear;
			}
		}

		/// <summary>
		/// Start runs only once per object, so the grow-from-zero animation plays on the first
		/// enable only, while the blink in OnEnable replays on every enable.
		/// </summary>
		private void Start()
		{
			if (!DisableOnStartGrowth)
			{
				StartCoroutine(Auto.ScaleFrom(transform, Vector3.zero, onEnableScaleAnimationTime, EaseType.BackOut));
			}
		}

		protected virtual void OnDisable()
		{
			allItems.Remove(this);
		}

		/// <summary>
		/// PickedUp is raised before the effect runs, so a spawner subscribed to it has already
		/// freed this item's spawn point.
		/// </summary>
		public virtual void Pickup(GameEntity entity)
		{
			IsInInventory = true;

			if (PickedUp != null)
			{
				PickedUp(this);
			}

			if (blinkRoutine != null)
			{
				StopCoroutine(blinkRoutine);
			}

			if (!DisablePickupEffect)
			{
				// The effect is a separate copy of the sprite object, tinted with the picking
				// entity's DefaultColor, so the item itself is free to go into the inventory.
				var FX = Scene.InstantiateInScene(Sprite.gameObject, transform.position, Quaternion.identity) as GameObject;
				PickupEffect(FX.transform, entity.DefaultColor);
			}
		}

		/// <summary>
		/// Only clears the inventory flag; the physics state and the registry are left as they are.
		/// </summary>
		public virtual void Drop()
		{
			IsInInventory = false;
		}

		/// <summary>
		/// Any amount of damage destroys the item: it puffs smoke at the collider centre and always
		/// reports that the damage was taken.
		/// </summary>
		public bool TakeDamage(int amount, GameObject damageSource)
		{
			Game.GlobalResources.ItemSmokeEffect.Spawn(transform.position + OffsetY, Quaternion.identity);
			Destroy(gameObject);

			return true;
		}

		/// <summary>
		/// Schedules the effect's timeline on the copied sprite. First it plays the sound and moves
		/// the sprite up 1 unit, then glides a further unit up (2 units above where it started in
		/// total) while growing to double size. It fades out, blinks in the given colour from 0.1
		/// s, shrinks to zero from 0.4 s and is destroyed at 0.6 s.
		/// </summary>
		private void PickupEffect(Transform t, Color color)
		{
			SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(PickupSound, t.position);

			t.position += new Vector3(0.0f, 1.0f, 0.0f);
			new Routine(t, t.MoveTo(t.position + new Vector3(0.0f, 1.0f, 0.0f), 0.5f, EaseType.QuadOut));
			new Routine(t, t.ScaleTo(new Vector3(2.0f, 2.0f, 2.0f), 0.4f, EaseType.BackOut));

			SpriteRenderer sr = t.GetComponentInChildren<SpriteRenderer>();
			// The copy is put on the Foreground sorting layer so the effect draws above the level.
			sr.sortingLayerName = "Foreground";

			var invisible = Color.white;
			invisible.a = 0.0f;
			RendererRoutines.ColorLerp(sr, invisible, 0.2f);

			sr.ExecuteAfter(0.1f, () =>
			{
				var initialColor = color;
				initialColor.a = 0.0f;
				RendererRoutines.BlinkColor(sr, 0.08f, initialColor, color, 0.48f);
			});

			sr.ExecuteAfter(0.4f, () =>
			{
			   new Routine(t, t.ScaleTo(Vector3.zero, 0.15f));
			});

			sr.ExecuteAfter(0.6f, () =>
			{
				Destroy(t.gameObject);
			});
		}

		/// <summary>
		/// Returns true only for the PlayerActivated and PlayerAimed use types.
		/// </summary>
		public bool IsInventoryItem()
		{
			return PowerupUseType == PowerupUseType.PlayerActivated || PowerupUseType == PowerupUseType.PlayerAimed;
		}

		GameObject IDamagable.gameObject => gameObject;
	}
}
