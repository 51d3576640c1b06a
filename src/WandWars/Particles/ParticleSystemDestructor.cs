/*
 * Each time it is enabled, waits StartDestructingAfter seconds, then stops emission, reparents the
 * object under Scene.CurrentScene and destroys it later.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSystemDestructor : MonoBehaviour
    {
        public float StartDestructingAfter;

        public void Destroy()
        {
            transform.SetParent(Scene.CurrentScene);
            var ps = GetComponent<ParticleSystem>();
            Utils.EnableEmission(ps, false);
            // Waiting for startLifetime gives the particles already emitted time to expire before
            // the object goes.
            this.ExecuteAfter(ps.startLifetime, () => Destroy(gameObject));
        }

        private void OnEnable()
        {
            this.ExecuteAfter(StartDestructingAfter, Destroy);
        }
    }
}
