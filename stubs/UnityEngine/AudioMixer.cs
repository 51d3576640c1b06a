// Plain stand-ins for Unity's UnityEngine.Audio mixer assets: a mixer keeps its exposed parameters and the
// snapshot weights it was last sent to; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [SerializeField] private Dictionary<string, float> parameters = new Dictionary<string, float>();
        private AudioMixerSnapshot[] _snapshots;
        private float[] _weights;

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            _snapshots = snapshots;
            _weights = weights;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }

    public class AudioMixerSnapshot : Object
    {
    }
}
