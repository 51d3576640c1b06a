/*
 * Plays a one-shot distortion when enabled and then destroys its object. _BumpAmt rises from
 * StartDisplacement to MaxDisplacement over FadeInTime. It then holds for LifeTime while the
 * object starts shrinking, and finally falls to zero over FadeOutTime.
 */
using Staple;
namespace WandWars
{
    using System.Collections;
    using UnityEngine;

    public class SpellRippleEffect : MonoBehaviour
    {
        private new Renderer renderer;

        private string shaderValueName = "_BumpAmt";

        public float StartDisplacement = 10;

        public float MaxDisplacement = 30;

        public float FadeInTime = 0.1f;

        public float LifeTime = 0.3f;

        public float FadeOutTime = 0.3f;

        private void Awake()
        {
            renderer = GetComponent<Renderer>();
        }

        private void OnEnable()
        {
            StartCoroutine(HeatWave());
        }

        private IEnumerator HeatWave()
        {
            float t = 0;
            // A FadeInTime of 0.1 gives a rate of 10 per second, about six frames at 60 fps. t can
            // pass 1 on the last step, and Lerp clamps it.
            float speed = (1 / FadeInTime);
            while (t <= 1)
            {
                t += speed * Time.deltaTime;
                renderer.material.SetFloat(shaderValueName, Mathf.Lerp(StartDisplacement, MaxDisplacement, t));
                yield return null;
            }

            // Runs alongside both remaining phases, so the shrink ends together with the fade-out.
            StartCoroutine(Staple.Auto.ScaleBy(transform, new Vector3(0.7f, 0.7f), LifeTime + FadeOutTime, EaseType.CubeOut));
            yield return new WaitForSeconds(LifeTime);

            t = 0;
            speed = 1 / FadeOutTime;
            while (t <= 1)
            {
                t += speed * Time.deltaTime;
                renderer.material.SetFloat(shaderValueName, Mathf.Lerp(MaxDisplacement, 0, t));
                yield return null;
            }

            Destroy(gameObject);
        }
    }
}
