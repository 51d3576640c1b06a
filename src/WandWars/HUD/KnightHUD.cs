/*
 * Displays one GameEntity's health as a bar that eases toward current over starting health, and
 * flashes an overlay on each health change. Also fades a banner in while ShowingName and
 * smooth-damps the panel toward OffscreenPosition, NamePosition or the origin. Until SetEntity is
 * called, the bar drains toward zero.
 */
using Staple.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    public class KnightHUD : MonoBehaviour
    {
        public float HealthBarMoveSpeed = 1;
        public Text Name;
        public Image Banner;
        public Image HealthBar;
        public Image HealthBarBlink;
        public bool Enabled;
        public bool ShowingName;
        public float EnabledSmoothDamp = 0.2f;
        public Vector3 OffscreenPosition;
        public Vector3 NamePosition;
        private Vector3 velocity;
        private GameEntity entity;
        private float startingHealth;
        private int previousHealthAmount;



        private void Awake()
        {
            if (!Enabled)
            {
                transform.position = OffscreenPosition;
            }

            HealthBarBlink.color = Color.white.Alpha(0);
        }

        private void Update()
        {
            float fillAmount = 0;

            if (entity != null)
            {
                // The fraction is relative to health at SetEntity. Example: 30 of a starting 40
                // gives 0.75.
                fillAmount = entity.Health/startingHealth;
                if (previousHealthAmount != entity.Health)
                {
                    // Restarting the blink on every change keeps rapid hits from stacking
                    // overlapping blinks.
                    StopAllCoroutines();
                    StartCoroutine(RendererRoutines.BlinkColorRoutine(HealthBarBlink, 0.05f,
                        Color.white.Alpha(0), Color.white, 0.2f));
                }

                previousHealthAmount = entity.Health;
            }

            // Moves at most deltaTime × speed per frame, so at speed 1 a full bar empties in one
            // second.
            HealthBar.fillAmount = Mathf.MoveTowards(HealthBar.fillAmount, fillAmount, Time.deltaTime*HealthBarMoveSpeed);
            HealthBarBlink.fillAmount = HealthBar.fillAmount;

            Banner.color = Banner.color.Alpha(Mathf.MoveTowards(Banner.color.a, ShowingName ? 1 : 0,
                Time.deltaTime*HealthBarMoveSpeed));
            
            // Enabled and not showing the name targets Vector3.zero. velocity carries between
            // frames as SmoothDamp requires.
            transform.position = Vector3.SmoothDamp(transform.position,
                Enabled ? (ShowingName ? NamePosition : Vector3.zero) : OffscreenPosition, ref velocity,
                EnabledSmoothDamp);
        }

        public void SetEntity(GameEntity entity)
        {
            Banner.color = entity.OutlineColor;
            startingHealth = entity.Health;
            this.entity = entity;
            previousHealthAmount = entity.Health;
        }
    }
}
