/*
 * Shows a flipbook of sprites on the sibling SpriteRenderer and advances it by scaled frame time
 * in Update. Awake caches the renderer before Start may call Play. Play, Pause and Stop only set
 * the flags that Update reads. A run that does not loop stops on its last frame and raises
 * AnimationComplete once.
 */
using System;
using UnityEngine;

namespace Staple
{
    /// <summary>Shows its frames one after another on the SpriteRenderer beside it, at FramesPerSecond (scaled time).</summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public class SimpleAnimation : MonoBehaviour
    {
        public Sprite[] Frames;
        public float FramesPerSecond = 12f;
        public bool Loop;
        public bool PlayAutomatically = true;

        /// <summary>Raised when a run that does not loop has shown its last frame.</summary>
        public event Action AnimationComplete;

        public SpriteRenderer SpriteRenderer { get; private set; }

        public float Length
        {
            // Seconds for one pass: 24 frames at 12 per second give 2.
            get { return Frames.Length / FramesPerSecond; }
        }

        private float time;
        private bool playing;
        private bool paused;

        private void Awake()
        {
            SpriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void Start()
        {
            if (PlayAutomatically)
            {
                Play();
            }
        }

        /// <summary>Plays on from where Pause left off; otherwise plays from the first frame.</summary>
        public void Play()
        {
            // Stop clears paused, so a Play after Stop starts again from the first frame instead
            // of resuming.
            if (!paused)
            {
                time = 0f;
                SetFrame(0);
            }
            playing = true;
            paused = false;
        }

        public void Pause()
        {
            // Pausing while stopped does nothing, so a later Play still starts from the first
            // frame.
            if (playing)
            {
                playing = false;
                paused = true;
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void SetFrame(int frame)
        {
            SpriteRenderer.sprite = Frames[frame];
        }

        /// <summary>Shows no frame.</summary>
        public void NullFrame()
        {
            SpriteRenderer.sprite = null;
        }

        private void Update()
        {
            if (!playing)
            {
                return;
            }

            time += Time.deltaTime;
            // At 12 frames per second and 0.26 seconds gone this gives frame 3.
            int frame = Mathf.FloorToInt(time * FramesPerSecond);
            if (frame < Frames.Length || Loop)
            {
                // With Loop the index wraps: frame 5 of 4 frames shows index 1.
                SetFrame(frame % Frames.Length);
                return;
            }

            // Past the end of a run that does not loop, such as frame 4 of 4, it holds the last
            // frame and stops playing, so the event fires only once.
            SetFrame(Frames.Length - 1);
            playing = false;
            if (AnimationComplete != null)
            {
                AnimationComplete();
            }
        }
    }
}
