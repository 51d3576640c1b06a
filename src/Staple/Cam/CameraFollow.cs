/*
 * Moves, shakes, zooms and flashes the camera on this object. MoveTowards finds where the camera
 * must go for a world point to sit at screen centre, then steps there with SmoothDamp on the
 * GameTime HUD clock, keeping its velocity in a field between calls. Shake, Zoom and LookAt each
 * keep one coroutine handle and stop the previous one before starting another. Shake also uses the
 * remaining time of the running shake to decide whether a new one may replace it. Awake must run
 * first, because the movement and zoom code uses the Camera and ScalePixelCamera it caches.
 */
using UnityEngine;
using System.Collections;
using WandWars;

namespace Staple.Cam
{
    public class CameraFollow : MonoBehaviour
    {
        /// <summary>
        /// Added to the target before it is converted to viewport space; only the depth of that
        /// viewport point is used afterwards, so this sets the depth at which screen centre is
        /// measured.
        /// </summary>
        public Vector3 Offset;

        /// <summary>
        /// Scales EaseTo's duration, which is this value times 0.2 times the distance to the
        /// object.
        /// </summary>
        public float DampValue = 1f;

        public bool PixelSnap;

        public SpriteRenderer FlashSprite;
        
        /// <summary>
        /// SmoothDamp's running velocity, carried between MoveTowards calls so motion stays smooth
        /// across frames; ResetVelocity clears it.
        /// </summary>
        private Vector3 velocity;
        private Vector3 targetPosition;
        /// <summary>
        /// followPoint, destination and delta are scratch values that MoveTowards rewrites on every
        /// call.
        /// </summary>
        private Vector3 followPoint;
        private Vector3 destination;
        private Vector3 delta;
        private Vector3 previousPosition;

        private Camera camera;
        private ScalePixelCamera cameraScaler;

        private IEnumerator followRoutine;

        private Coroutine zoomRoutine;
        private Coroutine shakeRoutine;
        private Coroutine lookAtRoutine;

        /// <summary>
        /// Seconds left in the running shake. ShakeRoutine updates it every frame, StopShake zeroes
        /// it, and Shake compares new requests against it.
        /// </summary>
        private float shakeTime;
        private Vector3 preShakeCameraPos;

        /// <summary>
        /// Takes a single smoothing step, so it must be called once per frame to follow a moving
        /// target.
        /// </summary>
        public void MoveTowardsPosition(Vector3 position, float damp)
        {             
            transform.position = MoveTowards(position, damp);
        }

        public Coroutine LookAt(Vector3 pos, float time, int clockID = 1, EaseType easeType = EaseType.Linear)
        {
            StopLookAt();

            pos.z = transform.position.z;
            // The move runs on the GameTime clock chosen by clockID, which the lambda reads each
            // frame; z was set to the camera's own, so only x and y change.
            lookAtRoutine = StartCoroutine(Auto.MoveTo(transform, pos, time, Ease.FromType(easeType), () => SingletonBehaviour<GameTime>.Instance.DeltaTime(clockID)));

            return lookAtRoutine;
        }

        public void StopLookAt()
        {
            if (lookAtRoutine != null)
            {
                StopCoroutine(lookAtRoutine);
            }
        }

        /// <summary>
        /// A shake replaces the running one only if it lasts longer than the time that one has
        /// left. With 0.5 s remaining, a 0.3 s request is dropped and a 0.8 s one restarts the
        /// shake. A null direction becomes zero, which ShakeRoutine treats as undirected.
        /// </summary>
        public void Shake(float amount, float time, Vector2? direction = null, bool snapToPreShakePos = false, float speed = 25f)
        {
            // Exclude too small of shakes
            if (amount < 0.04f)
            {
                return;
            }
            if (time > shakeTime)
            {
                StopShake();

                Vector2 dir = direction.HasValue ? direction.Value : Vector2.zero;
                shakeRoutine = StartCoroutine(ShakeRoutine(amount, time, dir, speed, snapToPreShakePos));
            }
        }

        public void StopShake(bool snapToPreShake = false)
        {
            if (shakeRoutine != null)
            {
                StopCoroutine(shakeRoutine);
                // Restores the position recorded when the shake began, which removes the offset
                // the shake left behind.
                if (snapToPreShake)
                    transform.position = preShakeCameraPos;
            }

            shakeTime = 0;
        }

        public Coroutine EaseTo(GameObject obj)
        {
            Vector3 targetPos = obj.transform.position;
            targetPos.z = transform.position.z;
            // Duration grows with distance: an object 10 units away with DampValue 1 gives 0.2 × 1
            // × 10 = 2.
            return StartCoroutine(Auto.MoveTo(transform, targetPos, DampValue*0.2f*Vector3.Distance(targetPos, transform.position), EaseType.QuadOut));
        }

        public void ZoomTowards(float pixelsPerUnitAmount, float maxInterval = 2)
        {
            // Uses Unity's frame delta, not the GameTime clock, and moves at most maxInterval per
            // second, so it must be called every frame; with the default 2 at 60 fps that is about
            // 0.033 per call.
            cameraScaler.PixelsToUnits = Mathf.MoveTowards(cameraScaler.PixelsToUnits, pixelsPerUnitAmount, maxInterval*Time.deltaTime);
        }

        public Coroutine Zoom(float pixelsPerUnitAmount, float duration)
        {
            // Only one zoom runs at a time; a new call cancels the old one, and the new zoom
            // starts from the current value.
            if (zoomRoutine != null)
            {
                StopCoroutine(zoomRoutine);
            }
            zoomRoutine = StartCoroutine(ZoomTo(pixelsPerUnitAmount, duration));
            return zoomRoutine;
        }

        public void ResetVelocity()
        {
            velocity = Vector3.zero;
        }

        private void Awake()
        {
            // Both components must be on this object, because MoveTowards, SnapToPixels and the
            // zoom methods use them.
            camera = GetComponent<Camera>();
            cameraScaler = GetComponent<ScalePixelCamera>();
        }

        private IEnumerator GoToPosition(Vector3 target, float time, float damp)
        {
            float t = 0f;
            // Stops when the camera reaches the target exactly or after time seconds on the HUD
            // clock, whichever comes first.
            while (Vector3.Distance(transform.position, target) > 0f && t < time)
            {
                transform.position = MoveTowards(target, damp);
                t += SingletonBehaviour<GameTime>.Instance.DeltaTime(TimeClock.HUD);
                yield return null;
            }
        }

        private Vector3 MoveTowards(Vector3 position, float damp)
        {
            followPoint = camera.WorldToViewportPoint(position + Offset);
            // delta is the target's distance from the world point at the centre of the view, so
            // adding it to the camera position centres the target; a target at (5,2) with the
            // centre at (3,2) gives delta (2,0).
            delta = position - camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, followPoint.z));
            destination = transform.position + delta;
            // damp is the smooth time, and the step uses the HUD clock's delta, so this movement
            // follows that clock rather than Unity's.
            position = Vector3.SmoothDamp(transform.position, destination, ref velocity, damp, Mathf.Infinity, SingletonBehaviour<GameTime>.Instance.DeltaTime(TimeClock.HUD));

            if (PixelSnap)
            {
                position = SnapToPixels(position);    
            }

            return position;
        }

        public Vector3 SnapToPixels(Vector3 position)
        {
            // Only x and y are rounded; z is left untouched.
            position.x = position.x.RoundToNearestPixel(camera);
            position.y = position.y.RoundToNearestPixel(camera);

            return position;
        }

        private IEnumerator ZoomTo(float pixelPerUnitAmount, float duration)
        {
            // Interpolates from the zoom at start time. Mathf.Lerp clamps t / duration above 1 on
            // the last frame, and the final assignment lands exactly on end, also when a duration
            // of 0 skips the loop.
            float start = cameraScaler.PixelsToUnits;
            float end = pixelPerUnitAmount;
            
            float t = 0;
            while (t < duration)
            {
                t += SingletonBehaviour<GameTime>.Instance.DeltaTime(TimeClock.HUD);
                cameraScaler.PixelsToUnits = Mathf.Lerp(start, end, t / duration);
                yield return null;
            }

            cameraScaler.PixelsToUnits = end;
        }

        private IEnumerator ShakeRoutine(float amount, float duration, Vector2 dir, float speed, bool snapToPreShakePos)
        {
            // Scaled by the player setting and cut to 40% in trial mode; 0.5 with a setting of 1
            // in trial mode gives 0.2.
            amount *= WandWars.Game.Settings.ScreenShakeAmount;
            if (SingletonBehaviour<Level>.Instance != null && SingletonBehaviour<Level>.Instance.IsInTrialMode)
            {
                amount *= 0.4f;
            }
            
            var cinematicEvent = SpellDirector.Instance.CurrentCinematicEvent;
            // A zero result or a trial spell screen moment ends the shake before the camera moves
            // or its position is recorded.
            if (amount <= 0 || (cinematicEvent != null && cinematicEvent.EventType == CinematicEventType.TrialSpellScreenMoment))
            {
                yield break;
            }
            preShakeCameraPos = transform.position;
            // A random start point on the noise curve, so repeated shakes differ.
            float randomStart = Random.Range(-100f, 100f);

            bool directed = dir != Vector2.zero;
            // Normalizing makes the shake size depend only on amount, not on the length of dir.
            dir.Normalize();
            
            float x = 0;
            float y = 0;
            Vector3 previousDelta = Vector2.zero;

            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += SingletonBehaviour<GameTime>.Instance.DeltaTime(TimeClock.HUD);

                // how far along we are in this shake
                shakeTime = duration - elapsed;
                // The noise position is randomStart + speed × progress, so speed is how far the
                // shake travels along the noise curve in total, whatever its duration.
                float percentComplete = Ease.Linear.Invoke(elapsed / duration);

                // what our position in the shake curve is, based on how fast we want to move through it
                float pos = randomStart + speed * percentComplete;

                // produce different smoother, cleaner shakes than with random choices
                if (!directed)
                {
                    // Perlin noise is mapped from about 0..1 to about -1..1, so an undirected
                    // shake swings both ways around its start.
                    x = (Mathf.PerlinNoise(pos, 0.0f) * 2 - 1) * amount;
                    y = (Mathf.PerlinNoise(0.0f, pos) * 2 - 1) * amount;                   
                    // Moves by the change in offset instead of setting the position, so other
                    // motion applied in the same frames is kept; an offset of (0.1,0) followed by
                    // (0.05,0.02) moves the camera by (-0.05,0.02).
                    transform.position += new Vector3(x, y, 0) - previousDelta;
                    previousDelta = new Vector2(x, y);
                }
                else
                {
                    // Directed shakes keep the noise in about 0..1, so the camera is pushed only
                    // toward dir, and each axis is scaled by its own noise sample.
                    x = Mathf.PerlinNoise(pos, 0.0f) * amount;
                    y = Mathf.PerlinNoise(0.0f, pos) * amount;
                    Vector3 directionalDelta = new Vector3(dir.x * x, dir.y * y, 0);
                    transform.position += directionalDelta - previousDelta;
                    previousDelta = directionalDelta;
                }
                yield return null;
            }   
         
            // The last frame's offset stays on the camera unless snapToPreShakePos restores the
            // recorded position.
            shakeTime = 0;

            if (snapToPreShakePos)
            {
                transform.position = preShakeCameraPos;
            }
        }

        public void Flash(float duration)
        {
            // Started by name so that this StopCoroutine can cancel an earlier flash before the
            // new one starts.
            StopCoroutine("FlashAsync");   
            StartCoroutine("FlashAsync", duration);         
        }

        IEnumerator FlashAsync(float duration)
        {
            // Fades FlashSprite from the start colour to the end colour over duration on unscaled
            // time, then hides the sprite; with duration 0.5, the lerp factor after 0.25 s is 0.5.
            FlashSprite.gameObject.SetActive(true);
            Color startColor = Color.white.Alpha(0.45f);
            Color destinationColor = Color.white.Alpha(0);
            float startDuration = duration;
            while (duration > 0)
            {
                FlashSprite.color = Color.Lerp(startColor, destinationColor, (1f - (duration / startDuration)));
                duration -= Time.unscaledDeltaTime;
                yield return null;
            }
            FlashSprite.color = destinationColor;
            FlashSprite.gameObject.SetActive(false);
        }
    }
}
