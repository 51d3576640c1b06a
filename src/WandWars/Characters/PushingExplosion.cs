/*
 * Short-lived trigger that pushes whatever enters it away from its centre, ignoring "Ultimate"
 * colliders. Entities on the player layer get ApplyForce; other non-kinematic bodies have their
 * velocity redirected. The collider is scheduled to turn off two fixed frames after enabling, and
 * the object is destroyed after lifeTime.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
	[RequireComponent(typeof(CircleCollider2D))]
	public class PushingExplosion : MonoBehaviour
	{
		CircleCollider2D circleCollider2D;

		float pushForce = 54;
		float lifeTime = .7f;

		void Awake()
		{
			circleCollider2D = GetComponent<CircleCollider2D>();
		}

		void OnEnable()
		{
			this.ExecuteAfterFixedFrames(2, () => { circleCollider2D.enabled = false; });
			this.ExecuteAfter(lifeTime, () => { Destroy(gameObject); });
		}

		void OnTriggerEnter2D(Collider2D col)
		{
			if(col.gameObject.CompareTag("Ultimate"))
			{
				return;
			}

			// is player
			var isEntity = col.gameObject.layer == UnitySettings.Layers.Player;

			// Calculate direction
			var dir = transform.GetDirection2D(col.transform.position);
			// Something exactly at the centre gets a random direction instead of none.
			if (dir == Vector2.zero)
				dir = Random.insideUnitCircle.normalized;

			if (col.attachedRigidbody != null)
			{
				if (isEntity)
				{
					var entity = col.gameObject.GetComponent<GameEntity>();

					var force = dir * pushForce;

					// Entity force becomes 54 * 2.5 = 135.
					if (isEntity)
						force *= 2.5f;

					if (entity != null)
					{
						entity.ApplyForce(force);
					}
				}
				else
				{
					if (col.attachedRigidbody.isKinematic)
						return;

					// Speed is kept, with a floor of 5, but the direction is replaced: a body at 3
					// leaves at 5, and one at 12 leaves at 12.
					var magnitude = col.attachedRigidbody.velocity.magnitude;
					if (magnitude < 5)
						magnitude = 5;
					col.attachedRigidbody.velocity = dir * magnitude;
				}
			}
		}
	}
}
