/*
 * Sets the Animator's speed every frame from the time scale of the GameTime clock chosen by
 * ClockID. The Animator runs on unscaled time so that only this scale affects it.
 */
using Staple;
using UnityEngine;
namespace WandWars
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorTimeDriver : MonoBehaviour
    {
        public int ClockID;
        private Animator anim;

        private void Awake()
        {
            anim = GetComponent<Animator>();
            anim.updateMode = AnimatorUpdateMode.UnscaledTime;
        }

        private void Update()
        {
            anim.speed = GameTime.Instance.GetTimeScale(this.ClockID);
        }
    }
}
