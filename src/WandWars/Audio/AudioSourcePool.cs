/*
 * Recycles a pool of AudioSource objects for one-shot sounds at world positions. OnStart creates
 * PoolSize inactive sources under a container parented to the AudioManager. PlayAtPoint takes a
 * source from the available queue, or creates a new one when the queue is empty, so the pool can
 * grow beyond PoolSize. It activates the source, plays the clip and lists the source as in use.
 * Each frame, Update returns sources that have finished to the queue and deactivates them.
 */
using Staple;

using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Audio;

namespace WandWars
{
    public class AudioSourcePool : SingletonBehaviour<AudioSourcePool>, IGameComponent
    {
        private GameObject containerObject;
        public int PoolSize = 30;

        private Queue<AudioSource> available = new Queue<AudioSource>();
        private List<AudioSource> inUse = new List<AudioSource>();

        protected override void Awake()
        {
            base.Awake();
            Game.IGameComponents.Add(this);
        }

        /// <summary>
        /// Needs containerObject, so it is only usable after OnStart.
        /// </summary>
        private AudioSource AddAudioSource()
        {
            GameObject sourceObject = new GameObject("audio_source");
            sourceObject.transform.SetParent(containerObject.transform);

            var source = sourceObject.SetupAudioSource();

            sourceObject.SetActive(false);

            return source;
        }

        private void Update()
        {
            // Removing an item shifts the later items down one place, so i is stepped back to look
            // at the same index again.
            for (int i = 0; i < inUse.Count; i++)
            {
                var source = inUse[i];

                if (!source.isPlaying)
                {
                    available.Enqueue(source);
                    inUse.Remove(source);
                    source.gameObject.SetActive(false);

                    i--;
                }
            }
        }

        public void PlayAtPoint(AudioClip clip,
                                Vector3 position,
                                float pitch = 1F,
                                float volume = 1F,
                                bool randomizePitch = false,
                                AudioMixerGroup mixerGroup = null,
                                float spatialBlend = 1F)
        {
            if (clip == null)
                return;

            // Sounds are flattened onto the z = 0 plane whatever depth the caller passed.
            position.z = 0F;

            AudioSource source = null;

            // When the queue is empty a fresh source is created; it enters the queue after it
            // finishes, which makes the pool permanently larger.
            if (available.Count > 0)
                source = available.Dequeue();
            else
                source = AddAudioSource();

            source.gameObject.SetActive(true);
            source.transform.position = position;
            source.outputAudioMixerGroup = mixerGroup ?? AudioManager.Instance.DefaultMixerGroup;
            source.spatialBlend = spatialBlend;

            // When randomizing, the pitch argument is ignored and the pitch is drawn from 0.95 to
            // 1.07.
            if (randomizePitch)
                source.pitch = Random.Range(0.95F, 1.07F);
            else
                source.pitch = pitch;

            // volume is the one-shot scale; the source's own volume is left unchanged.
            source.PlayOneShot(clip, volume);

            inUse.Add(source);
        }

        #region IGameComponent
        public void OnStart() //game start event
        {
            containerObject = new GameObject("audio_source_pool");
            containerObject.transform.SetParent(AudioManager.Instance.transform);

            for (int i = 0; i < PoolSize; i++)
            {
                available.Enqueue(AddAudioSource());
            }
        }
        public void OnGameStateChanged(GameState state) { }
        public void OnBeforeSceneChanged() {
            // Stopping the sources makes Update return them to the queue on the next frame.
            foreach (var inUseSource in inUse)
            {
                inUseSource.Stop();
            }
        }
        public void OnSceneChanged() { }
        public virtual void OnNextStateTransitionStarted(GameState state) { }
        #endregion

        GameObject IGameComponent.gameObject
        {
            get { return gameObject; }
        }
    }

}
