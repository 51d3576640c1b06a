/*
 * Keeps a speech bubble trailing a target transform on screen, smoothing its movement and
 * optionally clamping it inside the camera viewport. SetEntity subscribes to the entity's despawn
 * event so the bubble hides and removes itself afterwards. Each frame Update also hides the speech
 * when the followed object goes inactive.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
    public class CharacterSpeechBubble : MonoBehaviour
    {
        public SpeechBubble Speech;
        public float SmoothTime = 0.3f;

        private Vector3 velocity;
        private Transform followTransform;
        private RectTransform rectTransform;
        private bool lastFollowObjectState;

        public GameEntity Entity { get; private set; }

        public bool ClampToViewport { get; set; }

        private void OnEnable()
        {
            rectTransform = Speech.transform as RectTransform;
        }

        public void SetEntity(GameEntity entity)
        {
            // Unsubscribes from the previous entity first, so a reused bubble does not react to
            // the old entity's despawn.
            if (Entity != null)
            {
                Entity.BeforeDespawned -= BeforeEntityDespawned;
            }

            Entity = entity;

            if (Entity != null)
            {
                Entity.BeforeDespawned += BeforeEntityDespawned;
            }

            Speech.Entity = entity;
            SetFollowTransform(entity.transform);
        }

        public void SetFollowTransform(Transform t)
        {
            followTransform = t;
            // Snaps to the target immediately so smoothing does not glide in from the old
            // position.
            transform.position = t.position;
        }

        public void SetLargeBubbleSize()
        {
            transform.localScale = Vector3.one * 0.05f;
        }

        void BeforeEntityDespawned(GameEntity entity)
        {
            // Unsubscribes, hides the speech, then destroys the bubble object 0.4 seconds later
            // rather than at once.
            entity.BeforeDespawned -= BeforeEntityDespawned;
            Speech.StopAllCoroutines();
            Speech.Hide();

            this.ExecuteAfter(0.4f, () =>
            {
                Destroy(gameObject);
            });
        }

        private void Update()
        {
            if (followTransform != null && Camera.main != null)
            {
                // Hides only on the frame the target changes from active to inactive, not on every
                // frame it stays inactive.
                if (lastFollowObjectState && !followTransform.gameObject.activeInHierarchy)
                {
                    Speech.StopAllCoroutines();
                    Speech.Hide();
                }

                var target = Vector3.SmoothDamp(transform.position, followTransform.position, ref velocity, SmoothTime);
                if (ClampToViewport)
                {
                    // Bubble size in world units: a sizeDelta of (200, 100) at scale 0.05 gives 10
                    // by 5, so the centre stays 5 units from the left and right edges.
                    var size = rectTransform.sizeDelta * transform.localScale.x;
                    var bottomLeft = Camera.main.ViewportToWorldPoint(Vector3.zero);
                    var topRight = Camera.main.ViewportToWorldPoint(Vector3.one);
                    target.x = Mathf.Clamp(target.x, bottomLeft.x + size.x / 2f, topRight.x - size.x / 2f);
                    // The top limit subtracts the full height plus the speech's scaled vertical
                    // offset, since the bubble is drawn above its anchor.
                    target.y = Mathf.Clamp(target.y, bottomLeft.y + size.y / 2f, topRight.y - (size.y + Speech.transform.localPosition.y * transform.localScale.y));
                }
                transform.position = target;

                lastFollowObjectState = followTransform.gameObject.activeInHierarchy;
            }
        }
    }
}
