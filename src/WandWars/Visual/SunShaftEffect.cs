/*
 * Points a sun-shaft image effect at the fastest ball above SpeedThreshold. With no target, each
 * frame turns the effect off and scans Ball.Balls, keeping the ball with the highest
 * NormalizedSpeed above the threshold and aiming the shafts at it. With a target, the shafts take
 * its spell outline colour and ease their intensity. Once its speed drops to the threshold or
 * below, the target is dropped and the effect switched off.
 */
namespace WandWars
{
    using Staple;
    using UnityEngine;
    using UnityStandardAssets.ImageEffects;

    public class SunShaftEffect : SingletonBehaviour<SunShaftEffect>
    {
        public const int SpeedThreshold = 65;
        private SunShafts sunShafts;
        private Ball target;
        
        protected override void Awake()
        {
            base.Awake();
            this.sunShafts = GetComponent<SunShafts>();
            this.sunShafts.enabled = false;
        }

        void Update()
        {
            if (target != null)
            {
                if (target.NormalizedSpeed > SpeedThreshold)
                {
                    float targetIntensity = 0;
                    // A speed of 160 gives (160 − 65) / 95 = 1. With a catch spell the intensity
                    // then aims for 1.5 + 4 = 5.5 at 3 − 1 = 2 per second; without one it aims for
                    // 0.
                    float speedFactor = (target.NormalizedSpeed - SpeedThreshold) / 95f;
                    if (target.CurrentCatchSpell != null)
                        targetIntensity = 1.5f + speedFactor * 4;
                    sunShafts.sunColor = target.SpellOutline.color;
                    sunShafts.sunShaftIntensity = Mathf.MoveTowards(sunShafts.sunShaftIntensity, targetIntensity, (3 - speedFactor) * Time.deltaTime);
                }
                else
                {
                    target = null;
                    this.sunShafts.enabled = false;
                }
            }
            else
            {
                this.sunShafts.enabled = false;
                int maxSpeed = 0;
                for (int i = 0; i < Ball.Balls.Count; i++)
                {
                    Ball ball = Ball.Balls[i];
                    if (ball.NormalizedSpeed > SpeedThreshold &&
                        ball.NormalizedSpeed > maxSpeed)
                    {
                        target = ball;
                        maxSpeed = ball.NormalizedSpeed;
                        this.sunShafts.enabled = true;
                        sunShafts.sunTransform = target.transform;
                    }
                }
            }
        }
    }
}
