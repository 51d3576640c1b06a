using System;
using UnityEngine;

namespace Staple
{
    /// <summary>Plays named clips of frames on the SpriteRenderer beside it, on GameTime's clock ClockID; the first
    /// clip plays from the start until another is asked for. A clip that does not loop holds its last frame.</summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpriteAnimator : MonoBehaviour
    {
        [Serializable]
        public class Clip
        {
            public string ID;
            public Sprite[] Frames;
            public float FramesPerSecond = 12f;
            public bool Loop;

            public float Length
            {
                get { return Frames.Length / FramesPerSecond; }
            }
        }

        public Clip[] Clips;
        public int ClockID;

        public Clip CurrentClip { get; private set; }

        private SpriteRenderer spriteRenderer;
        private float time;

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void Start()
        {
            if (CurrentClip == null && Clips.Length > 0)
            {
                Play(Clips[0].ID);
            }
        }

        /// <summary>Plays the clip of that ID from its first frame.</summary>
        public void Play(string id)
        {
            CurrentClip = Array.Find(Clips, clip => clip.ID == id);
            time = 0f;
            ShowFrame();
        }

        private void Update()
        {
            time += GameTime.Instance != null ? GameTime.Instance.DeltaTime(ClockID) : Time.deltaTime;
            ShowFrame();
        }

        private void ShowFrame()
        {
            if (CurrentClip == null || CurrentClip.Frames.Length == 0)
            {
                return;
            }

            int frame = Mathf.FloorToInt(time * CurrentClip.FramesPerSecond);
            int count = CurrentClip.Frames.Length;
            spriteRenderer.sprite = CurrentClip.Frames[CurrentClip.Loop ? frame % count : Mathf.Min(frame, count - 1)];
        }
    }
}
