/*
 * A damageable bubble that carries an item, registered in a static list and as a level-reset
 * handler while enabled. A Ball hit deals 2 damage, and an ArcaneShot deals 1 when
 * DamagedByArcaneShot is set. When Health reaches zero, Death releases the held item into the
 * scene, but only if the bubble is over the play area. Death then plays the burst effects and
 * destroys the bubble. A level reset destroys it outright, item included.
 */
using Staple;
using Staple.Effects;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WandWars {
	public class ItemBubble : MonoBehaviour, IDamagable, ILevelResetHandler {
		// Fields
		public SpriteAnimator Animator;
		public GameObject BurstPrefab;
		public FollowingParticleSystem Trail;
		public bool DamagedByArcaneShot;
		public bool EnablePhysics;
		public bool DisableKnockback;
		public bool ShrinkBeforeDeath;
		public bool FlashOnHit;
		public bool FlashOnDeath;
		public bool HideItem;
		public bool IgnorePlayAreaColliders;
		public bool SpawnWithRandomHealth;
		public AudioClip DeathSound;
		public SpriteRenderer DamageSpriteRenderer;
		public Sprite[] DamagedSprites;

		public string BurstAnimationName = "burst";
		public float FloatingSpeed = 2f;
		public int Health = 1;

		protected Rigidbody2D bubbledRigidbody;
		protected Collider2D bubbledCollider;
		protected PowerupItem powerupItem;
		protected Rigidbody2D rigidbody2D;
		protected Collider2D[] colliders2D;
		protected bool dying;

		protected SpriteRenderer[] _flashRenderers;

		// Actions
		public System.Action<ItemBubble> DamageTaken = delegate { };

		public static List<ItemBubble> ItemBubbles = new List<ItemBubble>();

		// Public methods

		public void SetItem(GameObject obj) {
			bubbledRigidbody = obj.GetComponent<Rigidbody2D>();
			bubbledCollider = obj.GetComponent<Collider2D>();

			// The held item's physics is frozen so it rides along as a child of the bubble.
			if (bubbledRigidbody != null) {
				bubbledRigidbody.isKinematic = true;
				bubbledCollider.enabled = false;
			}

			obj.transform.SetParent(transform);
			obj.transform.localPosition = Vector3.zero;
			powerupItem = obj.GetComponent<PowerupItem>();

			if (powerupItem != null) {
				powerupItem.Ground.gameObject.SetActive(false);
				obj.transform.localPosition += new Vector3(0, -0.5f, 0);

				// Arcane-damageable bubbles mark the item as in a bubble; visible items in other
				// bubbles are marked as in a crystal, and hidden items get neither flag.
				if (DamagedByArcaneShot == true) {
					powerupItem.IsInBubble = true;
				}

				if (HideItem == false && DamagedByArcaneShot == false) {
					powerupItem.IsInCrystal = true;
				}
			}

			if (HideItem == true) {
				obj.SetActive(false);
			}
		}

		public void MoveTowards(Vector2 point, float speed, float duration, AnimationCurve curve) {
			StartCoroutine(MoveTowardsAsync(point, speed, duration, curve));
		}

		/// <summary>
		/// Colliders are off and the body is kinematic for the whole move, so nothing can hit it.
		/// For example, speed 4 and duration 0.5 give a 2-unit path scaled by curve(t / duration).
		/// Afterwards the bubble floats on along the same direction at FloatingSpeed.
		/// </summary>
		IEnumerator MoveTowardsAsync(Vector2 point, float speed, float duration, AnimationCurve curve) {
			var trail = Scene.InstantiateInScene<FollowingParticleSystem>(Trail, transform.position, Quaternion.identity);
			trail.SetTarget(gameObject);

			rigidbody2D.isKinematic = true;
			System.Array.ForEach(colliders2D, c => c.enabled = false); // temporarily disable all colliders

			float t = 0;
			Vector3 direction = MathExtensions.GetDirection(transform.position, point);
			Vector3 start = transform.position;
			Vector3 range = direction * (speed * duration);

			while (t < duration) {
				t += Time.deltaTime;
				transform.position = start + range * curve.Evaluate(t / duration);

				yield return null;
			}

			rigidbody2D.isKinematic = false;
			rigidbody2D.velocity = direction * FloatingSpeed;

			System.Array.ForEach(colliders2D, c => c.enabled = true); // re-enable temporarily disabled colliders
		}

		// MonoBehaviour messages

		protected virtual void Awake() {
			rigidbody2D = GetComponent<Rigidbody2D>();
			colliders2D = GetComponentsInChildren<Collider2D>();

			// The inspector Health becomes the maximum: Health 3 gives a random whole number from
			// 1 to 3.
			if (SpawnWithRandomHealth) {
				Health = Random.Range(1, Health + 1);
			}
		}

		void OnEnable() {
			Level.AddResetable(this);
			ItemBubbles.Add(this);
		}

		void Start() {
			if (IgnorePlayAreaColliders) {
				for (int i = 0; i < PlayArea.Instance.Colliders.Count; i++) {
					for (int j = 0; j < colliders2D.Length; j++) {
						Physics2D.IgnoreCollision(colliders2D[j], PlayArea.Instance.Colliders[i]);
					}
				}
			}
		}

		void OnDisable() {
			Level.RemoveResetable(this);
			ItemBubbles.Remove(this);
		}

		void FixedUpdate() {
			// Unless physics is enabled, a moving bubble is held at exactly FloatingSpeed; a
			// stopped bubble stays stopped because a zero vector normalizes to zero.
			if (rigidbody2D.isKinematic == false && EnablePhysics == false) {
				rigidbody2D.velocity = rigidbody2D.velocity.normalized * FloatingSpeed;
			}
		}

		protected virtual void OnCollisionEnter2D(Collision2D coll) {
			if (coll.gameObject.CompareTag("Ball")) {
				TakeDamage(2, null);
			}
			else if (DamagedByArcaneShot == true && coll.gameObject.layer == UnitySettings.Layers.Spells) {
				var arcaneShot = coll.gameObject.GetComponent<ArcaneShot>();

				if (arcaneShot != null) {
					TakeDamage(1, null);
				}
			}
		}

		protected IEnumerator Death() {
			// The dying flag keeps a second lethal hit from running the death sequence twice.
			if (dying) {
				yield break;
			}

			if (FlashOnDeath) {
				Flash();
			}

			if (DamageSpriteRenderer != null) {
				DamageSpriteRenderer.enabled = false;
			}

			dying = true;

			var rect = new Rect(0, 0, 0.5f, 0.5f);
			rect.center = transform.position;
			// A 0.5 by 0.5 square at the bubble's position decides whether the item is released;
			// if it misses the play area, the item stays a child and is destroyed with the bubble.
			var isItemInsidePlayArea = PlayArea.Instance.OverlapsPlayArea(rect);

			if (bubbledRigidbody != null && isItemInsidePlayArea) {
				bubbledRigidbody.transform.SetParent(Scene.CurrentScene);
				bubbledRigidbody.isKinematic = false;
				bubbledCollider.enabled = true;

				if (DisableKnockback == false) {
					// This copies the bubble's velocity before it is zeroed a few lines below, so
					// the order matters.
					bubbledRigidbody.velocity = rigidbody2D.velocity;
				}

				if (powerupItem != null) {
					powerupItem.Ground.gameObject.SetActive(true);
				}
			}

			if (powerupItem != null && isItemInsidePlayArea) {
				powerupItem.IsInBubble = false;
				powerupItem.IsInCrystal = false;
			}

			rigidbody2D.velocity = Vector2.zero;
			rigidbody2D.isKinematic = true;

			System.Array.ForEach(colliders2D, c => c.enabled = false);

			if (BurstPrefab != null) {
				Scene.InstantiateInScene(BurstPrefab, transform.position, Quaternion.identity);
			}

			SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(DeathSound, transform.position);
			Animator.Play(BurstAnimationName);
			// The shrink, the revealing of a hidden item and the destroy all wait for the burst
			// clip to finish.
			yield return new WaitForSeconds(Animator.CurrentClip.Length);

			if (ShrinkBeforeDeath) {
				yield return StartCoroutine(transform.ScaleTo(Vector3.zero, 0.3f, EaseType.BackIn));
			}

			if (HideItem == true && bubbledCollider != null && isItemInsidePlayArea) {
				bubbledCollider.gameObject.SetActive(true);
			}

			Destroy(gameObject);
		}

		/// <summary>
		/// Hits are ignored once Health is zero or below, and the result is always false. For
		/// example, Health 3 hit by a Ball drops to 1, which flashes, swaps the damage sprite,
		/// plays DeathSound and raises DamageTaken; a second Ball hit takes it to -1 and starts
		/// Death.
		/// </summary>
		public virtual bool TakeDamage(int amount, GameObject damageSource) {
			if (Health > 0) {
				Health -= amount;

				if (Health <= 0) {
					StartCoroutine(Death());
				}
				else {
					if (FlashOnHit) {
						Flash();
					}

					if (DamageSpriteRenderer != null && DamagedSprites.Length > 0) {
						DamageSpriteRenderer.sprite = DamagedSprites.PickRandom();
					}

					SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(DeathSound, transform.position);
					DamageTaken(this);
				}
			}

			return false;
		}

		GameObject IDamagable.gameObject {
			get {
				return gameObject;
			}
		}

		// ILevelResetHandler implementation

		public void OnLevelReset() {
			// Destroys the bubble along with any item still parented to it.
			Destroy(gameObject);
		}

		void Flash() {
			// Renderers under the animator are looked up on the first flash and then reused.
			if (_flashRenderers == null) {
				_flashRenderers = Animator.GetComponentsInChildren<SpriteRenderer>();
			}

			for (int i = 0; i < _flashRenderers.Length; i++) {
				_flashRenderers[i].BlinkColor(0.07f, MathExtensions.Clear(Color.white), Color.white, 0.28f);
			}
		}
	}
}
