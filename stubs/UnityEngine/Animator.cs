// Plain stand-ins for Unity's Animator and Animation: there is no animation data, so nothing moves. They keep what
// the code sets; a clip knows only its length.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal,
        UnscaledTime = 2
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public sealed class Animator : Behaviour
    {
        public float speed = 1f;
        public AnimatorUpdateMode updateMode;
        /// <summary>The clip of the state the animator is in; the scene or the code gives it one.</summary>
        public AnimationClip clip;
        internal readonly HashSet<string> triggers = new HashSet<string>();

        public void SetTrigger(string name) { triggers.Add(name); }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = clip } };
        }
    }

    public sealed class Animation : Behaviour
    {
        public AnimationClip clip;
        [System.NonSerialized] internal bool playing;

        public bool Play()
        {
            playing = clip != null;
            return playing;
        }

        public void Stop() { playing = false; }
    }
}
