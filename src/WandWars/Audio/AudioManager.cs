/*
 * Plays the background music on one AudioSource and keeps a single AudioListener attached to the
 * current scene's camera, driven by the game-component callbacks and the level-start handler. When
 * a state transition starts, it fades out the registered AudioSourceFade objects and the music,
 * and raises fadingOut for the fade plus a wait. SmoothlySwitchTracks holds off until that flag
 * clears, then swaps the clip and fades the volume back up. After a scene change, a coroutine
 * watches for the clip to end: in the lobby it restarts the menu track, and in a match it waits,
 * then plays the level's track or the next shuffled game track. Settings percentages reach the
 * mixer as decibels through a curve.
 */
using Staple;
using Staple.Cam;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Audio;

using Random = UnityEngine.Random;

namespace WandWars
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioManager : SingletonBehaviour<AudioManager>, IGameComponent, ILevelStartHandler
    {
        /// <summary>
        /// Holds every AudioSourceFade while it is enabled; each one adds itself in OnEnable and
        /// removes itself in OnDisable, so OnNextStateTransitionStarted can reach them without
        /// searching the scene.
        /// </summary>
        public static List<AudioSourceFade> AudioSourceFades = new List<AudioSourceFade>();

        private AudioSource source;
        private Transform audioListener;

        public AudioClip MenuTrack;
        public AudioClip[] GameTracks;

        public AudioMixerGroup DefaultMixerGroup;
        public AudioMixerGroup GameMixerGroup, MusicMixerGroup, VoiceMixerGroup, UIMixerGroup;

        public float TrackFadeOutTime = 2F;
        public float TransitionWaitTime = 2F;
        public float TrackFadeInTime = 0.5F;

        public float LobbyFadeInWaitTime = 1F;
        public float NextSongDelay = 7F;
        public AnimationCurve VolumeChangeCurve;


        /// <summary>
        /// Ceilings in decibels, read from the mixer in Awake, so they are whatever the exposed
        /// parameters held at that moment; SetVolume never goes above them.
        /// </summary>
        private float maxGameVolume;
        private float maxMusicVolume;
        /// <summary>
        /// Playback position of the menu track, captured when leaving the lobby, so that returning
        /// to the lobby resumes the track instead of starting it over.
        /// </summary>
        float savedMenuTrackTime;
        private Coroutine currentLoop;
        private int trackIndex;
        /// <summary>
        /// True from the start of FadeOutMusic until its extra wait ends; SmoothlySwitchTracks
        /// spins on it so a new clip cannot start during a fade-out.
        /// </summary>
        private bool fadingOut = false;

        public AudioSource Source
        {
            get { return source; }
        }

        protected override void Awake()
        {
            base.Awake();
            Game.IGameComponents.Add(this);
            source = GetComponent<AudioSource>();
            // Tracks are not looped on the source; LobbyLoop and GameLoop detect the end of a clip
            // through isPlaying and choose what comes next.
            source.loop = false;

            // Starts silent; every audible level is reached through the Auto.Float fades in
            // SmoothlySwitchTracks.
            source.volume = 0F;
            // Lets the music keep playing while the AudioListener is paused.
            source.ignoreListenerPause = true;

            // Only one listener is created and it survives scene loads; OnSceneChanged parents it
            // to each new scene's camera.
            GameObject listener = new GameObject("audio_listener");
            DontDestroyOnLoad(listener);

            listener.AddComponent<AudioListener>();
            audioListener = listener.transform;

            GameMixerGroup.audioMixer.GetFloat("game_volume", out maxGameVolume);
            GameMixerGroup.audioMixer.GetFloat("music_volume", out maxMusicVolume);

            // Registers for OnLevelStart, which chooses the first track of a match.
            Level.AddStartHandler(this);
        }

        IEnumerator LobbyLoop()
        {
            while (true)
            {
                // Only acts once the clip has finished, and only while a clip is assigned; after
                // SmoothlySwitchTracks(null) this check stays false.
                if (!source.isPlaying && source.clip != null)
                {
                    var gameState = Game.GameStateMachine.CurrentState;

                    if (gameState is GameLobby)
                    {
                        // Restarts from 0, unlike SmoothlySwitchTracks, which resumes from
                        // savedMenuTrackTime.
                        source.clip = MenuTrack;
                        source.time = 0F;
                        source.Play();
                    }
                }

                yield return null;
            }
        }

        IEnumerator GameLoop()
        {
            while (true)
            {
                // With a null clip the loop idles; the branch below clears the clip when nothing
                // should follow, which ends automatic track changes until a clip is assigned
                // again.
                if (!source.isPlaying && source.clip != null)
                {
                    // Pause of NextSongDelay (7 s by default) between the end of one song and the
                    // start of the next.
                    yield return new WaitForSeconds(NextSongDelay);

                    Level level = null;

                    if (Scene.CurrentScene != null)
                        level = Scene.CurrentScene.gameObject.GetComponent<Level>();

                    // A level's own Track takes priority over the shuffled playlist; a NoMusic
                    // level falls through to the match check below.
                    if (level != null && !level.NoMusic && level.Track != null)
                    {
                        source.clip = level.Track;
                        source.Play();
                    }
                    else
                    {
                        MatchBase match = Game.State as MatchBase;

                        if (match != null && match.MatchState == MatchState.InProgress)
                        {
                            source.clip = GetNextTrack();
                            source.Play();
                        }
                        else
                        {
                            // Outside a match that is in progress, clearing the clip keeps this
                            // loop from picking another song.
                            source.clip = null;
                        }
                    }
                }

                yield return null;
            }
        }

        AudioClip GetNextTrack()
        {
            // The index is raised before it is read, so the first call returns element 1. With 3
            // tracks the order is 1, 2, 0, 1 and so on. An empty GameTracks would make the modulo
            // throw.
            trackIndex = ++trackIndex % GameTracks.Length;
            var clip = GameTracks[trackIndex];
            return clip;
        }

        #region IGameComponent

        public void OnStart() //game start event
        {
            UpdateVolume();
            // Shuffled once per game start, so the order GetNextTrack walks through differs
            // between runs.
            GameTracks = GameTracks.Shuffle();
        }

        public void OnGameStateChanged(GameState state) { }

        public void OnBeforeSceneChanged()
        {
            // Detaches the listener from the outgoing scene's camera before that scene goes away;
            // OnSceneChanged attaches it again.
            audioListener.SetParent(null);
        }

        public void OnLevelStart()
        {
            MatchBase match = Game.State as MatchBase;

            if (match != null)
            {
                // Music is only chosen for the first round, so later rounds keep the song that is
                // already playing. GameLoop is started here, and OnSceneChanged stops it.
                if (match.RoundNumber <= 1)
                {
                    Level level = Scene.CurrentScene.gameObject.GetComponent<Level>();
                    if (level != null)
                    {
                        // A level with music but no Track of its own gets the next playlist track.
                        // A NoMusic level starts no transition, so the clip stays null from
                        // OnSceneChanged.
                        if (!level.NoMusic && level.Track != null)
                            this.StartRoutine(SmoothlySwitchTracks(level.Track), "music_transition");
                        else if (!level.NoMusic)
                            this.StartRoutine(SmoothlySwitchTracks(GetNextTrack()), "music_transition");
                    }

                    currentLoop = StartCoroutine(GameLoop());
                }
            }
        }

        public void OnSceneChanged()
        {
            // Stops the previous scene's Lobby or Game loop so two loops never fight over the
            // source.
            if (currentLoop != null)
                StopCoroutine(currentLoop);

            audioListener.SetParent(SceneLoader.CurrentScene.Camera.transform);
            // Places the listener 5 units along the camera's local z axis.
            audioListener.localPosition = new Vector3(0F, 0F, 5F);

            // Cancels any track switch still waiting on fadingOut from the previous scene, so that
            // an outdated clip does not start.
            this.StopAllRoutines("music_transition");

            if (Game.GameStateMachine.CurrentState is GameLobby)
            {
                this.StartRoutine(SmoothlySwitchTracks(MenuTrack),  "music_transition");
                currentLoop = StartCoroutine(LobbyLoop());
            }
            else
            {
                // Outside the lobby the clip is cleared until OnLevelStart picks a track, but the
                // volume is still faded back up so the later track is audible.
                this.StartRoutine(SmoothlySwitchTracks(null), "music_transition");
            }
        }

        /// <summary>
        /// Starts the fade-out before the scene actually changes; FadeOutMusic's flag then delays
        /// the track switch that OnSceneChanged queues.
        /// </summary>
        public virtual void OnNextStateTransitionStarted(GameState state)
        {
            foreach (var fade in AudioSourceFades)
            {
                if (!fade.FadeOnSceneTransition)
                    continue;

                fade.FadeOut();
            }

            // The time is saved only while still in the lobby, which is the state being left.
            if (Game.GameStateMachine.CurrentState is GameLobby)
            {
                savedMenuTrackTime = source.time;
            }

            // Restarting the fade cancels a fade already running, so rapid transitions do not
            // stack.
            this.StopAllRoutines("music_fadeout");
            this.StartRoutine(FadeOutMusic(state), "music_fadeout");
        }

        IEnumerator FadeOutMusic(GameState state)
        {
            // With the defaults, going to the lobby blocks new music for 2 s fade plus 1 s wait;
            // any other target blocks it for 2 s plus 2 s.
            float waitTime = state is GameLobby ? LobbyFadeInWaitTime : TransitionWaitTime;

            fadingOut = true;
            yield return this.StartRoutine(Auto.Float(source.volume, 0F, TrackFadeOutTime, val => source.volume = val), "music_fadeout");
            yield return new WaitForSeconds(waitTime);
            fadingOut = false;
        }

        IEnumerator SmoothlySwitchTracks(AudioClip newClip)
        {
            // Waits here until FadeOutMusic has finished both its fade and its extra wait.
            while (fadingOut)
            {
                yield return null;
            }

            source.clip = newClip;
            source.time = 0F;
            float fadeTime = TrackFadeInTime;

            // Checks the state at the moment the switch happens. For the lobby it resumes the
            // saved position and uses a slower fade of twice TrackFadeOutTime (4 s by default);
            // otherwise it starts from 0 over TrackFadeInTime.
            if (Game.GameStateMachine.CurrentState is GameLobby)
            {
                fadeTime = TrackFadeOutTime * 2F;
                source.time = savedMenuTrackTime;
            }

            source.Play();

            // Fades from the current volume, which is usually 0 after FadeOutMusic, up to full
            // source volume; the mixer level is applied separately by SetVolume.
            yield return this.StartRoutine(Auto.Float(source.volume, 1F, fadeTime, val => source.volume = val), "music_transition");
        }

        private void SetVolume(float percent, AudioMixerGroup mixerGroup, string exposedParameter, float max)
        {
            percent = Mathf.Clamp01(percent);
            // Maps percent through VolumeChangeCurve onto the range from -80 dB to max. For
            // example, with max 0 dB and a curve value of 0.25 the result is -80 + 80 × 0.25 = -60
            // dB; a curve value of 0 gives -80 dB.
            float val = -80F + (max - -80F) * VolumeChangeCurve.Evaluate(percent);
            mixerGroup.audioMixer.SetFloat(exposedParameter, val);
        }

        /// <summary>
        /// Relies on the maxima read in Awake. It is called on game start and can be called again
        /// after settings change.
        /// </summary>
        public void UpdateVolume()
        {
            SetVolume(Game.Settings.GameVolume, GameMixerGroup, "game_volume", maxGameVolume);
            SetVolume(Game.Settings.MusicVolume, MusicMixerGroup, "music_volume", maxMusicVolume);
        }
        #endregion

        GameObject IGameComponent.gameObject
        {
            get { return gameObject; }
        }
    }

    public static class AudioManagerExtensions
    {
        /// <summary>
        /// Gives a GameObject a non-looping, not-play-on-awake AudioSource with the shared distance
        /// and spatial settings. A null mixerGroup falls back to DefaultMixerGroup, which needs an
        /// AudioManager instance.
        /// </summary>
        public static AudioSource SetupAudioSource(this GameObject gameObject, AudioMixerGroup mixerGroup = null)
        {
            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.outputAudioMixerGroup = mixerGroup ?? AudioManager.Instance.DefaultMixerGroup;
            audioSource.minDistance = UnitySettings.Audio.AudioSourceMinDistance;
            audioSource.spatialBlend = UnitySettings.Audio.AudioSourceSpatialBlend;
            // A level of 0 turns off Doppler pitch shifting for this source.
            audioSource.dopplerLevel = 0F;
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            return audioSource;
        }
    }
}
