/*
 * Nothing plays until Play is called; after that, Update advances scaled time and clamps the index
 * to the last frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Staple
{
    /// <summary>Shows its frames once, one after another, on the Image beside it when played.</summary>
    [RequireComponent(typeof(Image))]
    public class SimpleImageAnimation : MonoBehaviour
    {
        public Sprite[] Frames;
        public float FramesPerSecond = 12f;

        private Image image;
        private float time;
        private bool playing;

        private void Awake()
        {
            image = GetComponent<Image>();
        }

        public void Play()
        {
            time = 0f;
            // An empty Frames array leaves it stopped, so Update never indexes it.
            playing = Frames.Length > 0;
            if (playing)
            {
                image.sprite = Frames[0];
            }
        }

        private void Update()
        {
            if (!playing)
            {
                return;
            }

            time += Time.deltaTime;
            int frame = Mathf.FloorToInt(time * FramesPerSecond);
            // With 3 frames at 12 per second, frame is 3 at 0.3 seconds, so playing turns false
            // while the clamp still shows Frames[2].
            playing = frame < Frames.Length;
            image.sprite = Frames[Mathf.Min(frame, Frames.Length - 1)];
        }
    }
}
