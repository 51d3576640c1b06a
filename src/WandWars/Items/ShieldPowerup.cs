/*
 * Shield logic. On Activate it builds a shield animation, particles and sparks in the owner's
 * colour, and adds the colliders under this logic to the owner's ignore list. While the shield is
 * up, a collider on SparkReactionLayers entering its trigger makes sparks, but only when the
 * carrier is moving faster than 6. Use ends the shield with a flash and a particle burst, raises
 * Expired and destroys the logic object.
 */
using UnityEngine;
using Staple;
using Staple.Effects;

namespace WandWars
{
	[RequireComponent(typeof(Rigidbody2D))]
	public class ShieldPowerup : PowerupLogic
	{
		public SimpleAnimation ShieldPrefab;
		public ParticleSystem SparksPrefab;
		public float UseupImmunityTime = 0.7f;
		public LayerMask SparkReactionLayers;

		private SimpleAnimation shield;
		private ParticleSystem particles;
		private ParticleSystem sparks;
		private float shieldRadius;

		public override void Activate()
		{
			shield = this.InstantiateAndParent<SimpleAnimation>(ShieldPrefab);
			shield.SpriteRenderer.color = Entity.SpellOwner.Color;
			// The radius is read here so that sparks can later be placed on the shield's rim.
			shieldRadius = shield.GetComponentInChildren<CircleCollider2D>().radius;

			particles = shield.GetComponentInChildren<ParticleSystem>();
			particles.startColor = Entity.SpellOwner.Color.Alpha(0.8f);

			sparks = shield.InstantiateAndParent<ParticleSystem>(SparksPrefab);
			sparks.startColor = Entity.SpellOwner.Color.Alpha(0.8f);

			Entity.SpellOwner.AddIgnoreCollider(GetComponentsInChildren<Collider2D>());
		}

		private void OnTriggerEnter2D(Collider2D col2D)
		{
			if (SparkReactionLayers.Contains(col2D.gameObject.layer) &&
				Entity != null)
			{
				if (Entity.Rigidbody2D.velocity.magnitude > 6.0f)
				{
					// Places the sparks on the rim, facing the collider that came in, and emits 2
					// to 5 particles, since the integer Random.Range excludes 6.
					sparks.transform.position = transform.position + shield.transform.GetDirection2D(col2D.transform).ToVector3() * shieldRadius;
					sparks.Emit(UnityEngine.Random.Range(2, 6));
				}
			}
		}

		public override void Use()
		{
			// The shield is moved to the scene root before this object is destroyed, so the flash
			// and particles can finish. The shield is then destroyed after the particle duration.
			transform.SetParent(Scene.CurrentScene);
			shield.transform.SetParent(Scene.CurrentScene);

			shield.Stop();
			shield.NullFrame();

			var energyFlash = shield.transform.GetChild(0).GetComponent<SimpleAnimation>();
			energyFlash.Play();
			energyFlash.SpriteRenderer.color = Entity.SpellOwner.Color;

			var aSource = energyFlash.GetComponent<AudioSource>();
			aSource.Play();

			particles.Emit(30);
			shield.DestroyAfter(particles.duration);

			NotifyExpired();
			Destroy(gameObject);
		}
	}
}
