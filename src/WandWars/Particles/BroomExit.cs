/*
 * A broom that flies away along a wandering path. Setup swaps its children for a trail and rolls
 * random speed, spin and turn values, then a repeating timer randomly flips the turn direction.
 * Update turns and moves it on the Game clock, and under the Intense or SuperIntense clock it
 * changes speed, sprite spin and trail emission. Once it is over 25 units from the origin it
 * detaches the trail to expire on its own and destroys itself, while a level reset destroys both
 * at once.
 */
using System.Collections;
using UnityEngine;
using Staple;

namespace WandWars
{
	public class BroomExit : MonoBehaviour, ILevelResetHandler
	{	
		private float rolledSpeed;
		private float speed;
		private float degPerSecond;
		private float degAccel;
		private float rotationSign;
		private Vector2 direction;
		private ParticleSystem smokeTrail;
		private float originalEmissionRate;
		/// <summary>
		/// Integer bounds, so the int overload of Random.Range in Setup excludes the maximum.
		/// </summary>
		private int minSpeed = 11;
		private int maxSpeed = 13;
		private int minRotSpeed = 100;
		private int maxRotSpeed = 700;
		/// <summary>
		/// Sprite spin in degrees per second under the Intense clock; Setup scales it to 70–100%
		/// with a random sign.
		/// </summary>
		private float intenseSpriteRotation = 2000;
		/// <summary>
		/// Upper bound for the flip timer; Setup replaces it with a random value from 0.1 to this.
		/// </summary>
		private float flipInterval = 0.9f;


		private void Awake()
		{
			// All child renderers move to the Foreground sorting layer.
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			foreach(var r in renderers)
			{
				r.sortingLayerName = "Foreground";
			}
		}

		public void Setup(GameObject fireTrailPrefab)
		{
			var systems = GetComponentsInChildren<ParticleSystem>();
			// The first particle system's local position is saved as the spot for the new trail
			// before the children are destroyed.
			var fireEditorPosition = systems[0].transform.localPosition;
			// Gotta destroy the busted children right away because otherwise they start firing
			transform.DestroyChildren();
			// Random start offset within a 1.7-unit radius.
			transform.position += Random.insideUnitCircle.ToVector3() * 1.7f;
			// A null prefab falls back to the global fire trail effect.
			GameObject prefab = (fireTrailPrefab == null) ? Game.GlobalResources.FireTrailEffect : fireTrailPrefab;
			smokeTrail = this.InstantiateAndParent(prefab, fireEditorPosition).GetComponent<ParticleSystem>();
			// Saved so the intense branches in Update can restore or scale the emission rate.
			originalEmissionRate = smokeTrail.emission.rate.constantMax;
			direction = Random.insideUnitCircle.normalized;
			// Int overload with an exclusive max, so speed is 11 or 12.
			speed = Random.Range(minSpeed, maxSpeed);
			rolledSpeed = speed;
			intenseSpriteRotation *= Random.Range(0.7f, 1f) * RandomUtility.Sign();
			smokeTrail.transform.localPosition = Vector3.zero;
			rotationSign = RandomUtility.Sign();
			// Turn rate and its decay share rotationSign, each rolled from 100 to 699.
			degPerSecond = Random.Range(minRotSpeed, maxRotSpeed) * rotationSign;
			degAccel = Random.Range(minRotSpeed, maxRotSpeed) * rotationSign;
			flipInterval = Random.Range(0.1f, flipInterval);
			// FlipForce is invoked by name, so renaming it stops the flips without an error.
			InvokeRepeating("FlipForce", flipInterval, flipInterval);
			StartCoroutine(VisibilityCheck());
		}

		private void Update()
		{
			// degAccel has the same sign as the rate, so the rate's magnitude shrinks until the
			// clamp holds it at minRotSpeed; e.g. 500 with accel 300 over a 0.1s frame drops to
			// 470.
			degPerSecond -= degAccel * GameTime.Instance.DeltaTime(TimeClock.Game);
			// Reapplying rotationSign keeps the turn direction even if the subtraction crossed
			// zero.
			degPerSecond = rotationSign * Mathf.Clamp(Mathf.Abs(degPerSecond), minRotSpeed, maxRotSpeed);
			direction = direction.Rotate(degPerSecond * GameTime.Instance.DeltaTime(TimeClock.Game));
			transform.position += direction.ToVector3() * speed * GameTime.Instance.DeltaTime(TimeClock.Game);
			// A non-zero Intense delta is taken as that time mode being active.
			if(GameTime.Instance.DeltaTime(TimeClock.Intense) > 0)
			{
				// e.g. a base speed of 12 becomes 44.4.
				speed = rolledSpeed * 3.7f;
				transform.Rotate(0, 0, intenseSpriteRotation * GameTime.Instance.DeltaTime(TimeClock.Game));
				if(smokeTrail != null)
				{
					smokeTrail.EmissionRate(originalEmissionRate);
				}
			}
			else if(GameTime.Instance.DeltaTime(TimeClock.SuperIntense) > 0)
			{
				// SuperIntense restores base speed, with 40% spin and 40% emission.
				speed = rolledSpeed;
				transform.Rotate(0, 0, intenseSpriteRotation * 0.4f * GameTime.Instance.DeltaTime(TimeClock.Game));
				if(smokeTrail != null)
				{
					smokeTrail.EmissionRate(originalEmissionRate * 0.4f);
				}
			}
		}

		private void FlipForce()
		{
			// Half the time nothing happens; otherwise all three signed values flip together, so
			// the clamp in Update keeps the new sign.
			if(RandomUtility.Bool())
				return;
			rotationSign = -rotationSign;
			degPerSecond = -degPerSecond;
			degAccel = -degAccel;
		}

		private IEnumerator VisibilityCheck()
		{
			while(true)
			{
				if(transform.position.magnitude > 25f)
				{
					if(smokeTrail != null)
					{
						// The trail moves to the scene root so it outlives this object, then is
						// destroyed after its start lifetime.
						smokeTrail.transform.SetParent(Scene.CurrentScene);
						smokeTrail.DestroyAfter(smokeTrail.startLifetime);
						var timeDriver = smokeTrail.GetComponent<ParticleSystemTimeDriver>();
						if(timeDriver != null)
							timeDriver.enabled = true;
					}
					Destroy(gameObject);
				}
				yield return null;
			}
		}

		private void OnEnable()
		{
			Level.AddResetable(this);
		}

		private void OnDisable()
		{
			Level.RemoveResetable(this);
		}

		/// <summary>
		/// A reset removes the broom and its trail at once instead of letting the trail fade.
		/// </summary>
		public void OnLevelReset()
		{
			if(smokeTrail != null)
			{
				Destroy(smokeTrail.gameObject);
			}
			Destroy(gameObject);
		}
	}
}
