// Plain stand-ins for Unity's audio (AudioClip, AudioSource, AudioListener): no sound is played. A source keeps its
// settings and its playback clock: it is playing from Play until Stop, or until its clip's length has run out unless it loops,
// and while a one-shot's clip (its length over the pitch, on the same real-time clock) has not run out.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum FFTWindow
    {
        Rectangular
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public bool ignoreListenerPause;
        public float dopplerLevel = 1f;
        public float minDistance = 1f;
        public float spatialBlend;
        [NonSerialized] private bool _playing;
        [NonSerialized] private float _offset, _startedAt, _oneShotEnd;

        /// <summary>The playback position in seconds: the position at Play plus the real time since, times the pitch.</summary>
        public float time
        {
            get
            {
                if (!_playing || clip == null)
                    return _offset;
                float t = _offset + (Time.unscaledTime - _startedAt) * pitch;
                return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set
            {
                _offset = value;
                _startedAt = Time.unscaledTime;
            }
        }

        public bool isPlaying
        {
            get
            {
                return Time.unscaledTime < _oneShotEnd
                    || _playing && clip != null && (loop || _offset + (Time.unscaledTime - _startedAt) * pitch < clip.length);
            }
        }

        public void Play()
        {
            _playing = true;
            _startedAt = Time.unscaledTime;
        }

        public void Stop()
        {
            _playing = false;
            _offset = 0f;
            _oneShotEnd = 0f;
        }

        /// <summary>Plays a clip once over whatever the source plays: the source is playing until that clip's end.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
                _oneShotEnd = Mathf.Max(_oneShotEnd, Time.unscaledTime + clip.length / Mathf.Abs(pitch));
        }

        /// <summary>Nothing sounds, so the spectrum is silent: all zeros.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
        }
    }
}
