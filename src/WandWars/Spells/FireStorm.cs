/*
 * Casting fires NumberOfProjectiles FireStormProjectiles one after another from the owner's
 * entity. Each shot is rotated by a random angle within ±ScatterAngle of the cast direction. Each
 * shot also pushes the entity backwards and shakes the camera. The spell object destroys itself
 * once the volley ends.
 */
using UnityEngine;
using System.Collections;
using Staple;

namespace WandWars
{
    public class FireStorm : Spell
    {
        public FireStormProjectile ProjectilePrefab;
        public float ScatterAngle = 7.0f;
        public int NumberOfProjectiles = 3;
        public float ScatterTime = 0.5f;
        public float KnockBackForce = 25;

        public Transform EffectPrefab;

        void Awake()
        {
            // The cast lasts one ScatterTime per projectile. With the defaults, 0.5 × 3 = 1.5
            // seconds.
            CastDuration = ScatterTime * NumberOfProjectiles;
            EffectDuration = CastDuration;
        }

        public override void Cast()
        {
            StartCoroutine(CastAsync());
        }

        IEnumerator CastAsync()
        {
            yield return new WaitForSeconds(0.02f);
            var castDirection = MathExtensions.NormalizedDirection(Direction);
            for (int i = 0; i < NumberOfProjectiles; i++)
            {
                // Each shot rolls its own angle. With ScatterAngle 7, every projectile leaves
                // somewhere between −7 and +7 degrees off the cast direction.
                var dir = castDirection.Rotate(Random.Range(-ScatterAngle, ScatterAngle));
                if (Owner.Entity != null)
                {
                    var fireStormProjectile = Owner.Entity.InstantiateSpell(ProjectilePrefab);
                    fireStormProjectile.Direction = dir;
                    fireStormProjectile.Cast();

                    // The impulse points opposite the shot, so every projectile adds its own
                    // recoil of KnockBackForce to the owner's entity.
                    Owner.Entity.Rigidbody2D.AddForce(-dir * KnockBackForce, ForceMode2D.Impulse);
                    CameraController.Camera.Shake(0.5f, 0.2f, -dir);

                    // The pause between shots sits inside the Owner.Entity check.
                    yield return new WaitForSeconds(ScatterTime);
                }
            }

            Destroy(gameObject);
        }
    }
}
