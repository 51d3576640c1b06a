/*
 * Boots with saved volumes and checks the mixer levels they produce, then runs the lobby and a
 * deathmatch to follow the music source from the menu track to the level's track. After that it
 * checks that a released hex plays from a pooled source that turns itself off when done. A second
 * test plays more sounds at once than the pool holds. FrameRunner steps every frame, and the frame
 * time is swapped to coarse steps only around the long waits.
 */
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class AudioJobTests
    {
        [Fact]
        public void MusicFollowsTheStateOneShotsPlayFromThePoolAndTheSavedVolumesReachTheMixer()
        {
            TestScene.BootWithSettings(settings =>
            {
                settings.GameVolume = 0.5f;
                settings.MusicVolume = 0.25f;
            });
            AudioManager audio = AudioManager.Instance;
            audio.GameMixerGroup.audioMixer.GetFloat("game_volume", out float gameVolume);
            audio.MusicMixerGroup.audioMixer.GetFloat("music_volume", out float musicVolume);
            Assert.Equal(-40f, gameVolume); // -80 dB to the mixer's 0 dB, at half
            // The same linear mapping as the game volume: -80 + 0.25 × 80 = -60 dB.
            Assert.Equal(-60f, musicVolume);

            // the lobby fades the menu track in
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            AudioSource music = audio.Source;
            // Waits for the fade to pass the halfway volume rather than reach exactly 1, so the
            // check does not depend on how long the fade takes to finish.
            Assert.True(FrameRunner.RunUntil(() => music.clip == audio.MenuTrack && music.isPlaying && music.volume > 0.5f, 400));

            // leaving it fades the menu track out; the match plays its level's track
            Deathmatch match = TestScene.StartMatch<Deathmatch>(MatchType.Deathmatch, 2, TestScene.Duel(one, two));
            // Right after the match is requested, the menu track still owns the source. It keeps
            // it even at zero volume, so the swap to the level's track only happens once the
            // fade-out has silenced it.
            Assert.Same(audio.MenuTrack, music.clip);
            Assert.True(FrameRunner.RunUntil(() => music.volume == 0f, 200));
            Assert.Same(audio.MenuTrack, music.clip);
            // The null guard keeps a level with no track from matching a source whose clip is
            // already empty.
            Assert.True(FrameRunner.RunUntil(() => music.clip == Level.Instance.Track && music.clip != null, 600));
            // Exact equality with 1 relies on the fade-in clamping at full volume.
            Assert.True(FrameRunner.RunUntil(() => music.volume == 1f, 60));

            // a released hex plays its sound once at its point, from a pooled source that goes back when it ends
            FrameRunner.FrameTime = 1f / 20f; // coarse frames through the announcements
            // The result is held so the frame time is back at 1/60 before the assertion, even when
            // the wait times out.
            bool fight = FrameRunner.RunUntil(() => PlayerInput.Enabled, 200);
            FrameRunner.FrameTime = 1f / 60f;
            Assert.True(fight);
            // Enumerating a Transform yields its direct children, one per pooled source. No extra
            // source exists yet, so the count must equal PoolSize.
            Transform[] pool = audio.transform.FindChild("audio_source_pool").Cast<Transform>().ToArray();
            Assert.Equal(AudioSourcePool.Instance.PoolSize, pool.Length);
            var caster = (PlayerController)match.Players[0].PrimaryEntity;
            // Holding Action3 for 20 frames charges a shot, and releasing it fires the shot.
            one.SetControlValue(InputControlType.Action3, 1f);
            FrameRunner.Run(20);
            ArcaneShot shot = caster.CurrentArcaneShot;
            shot.ReleaseSound.length = 0.5f; // the blank placeholder given a real clip's length
            one.SetControlValue(InputControlType.Action3, 0f);
            Assert.True(FrameRunner.RunUntil(() => shot.State != ArcaneShot.ArcaneShotState.Charging, 5));
            // Single fails if no active source, or more than one, sits at the shot's position, so
            // this pins the sound to exactly one pooled source.
            AudioSource source = pool.Select(t => t.GetComponent<AudioSource>()).Single(s => s.gameObject.activeSelf && s.transform.position == shot.transform.position);
            Assert.True(source.isPlaying);
            // 15 frames at 1/60 s is 0.25 s, still inside the 0.5 s clip. The next 30 frames take
            // the total to 0.75 s, by which point the source must have gone inactive.
            FrameRunner.Run(15);
            Assert.True(source.gameObject.activeSelf);
            Assert.True(FrameRunner.RunUntil(() => !source.gameObject.activeSelf, 30));
            Assert.False(source.isPlaying);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void WhenEveryPooledSourceIsPlayingEachNewSoundGetsASourceOfItsOwn()
        {
            TestScene.Boot();
            AudioSourcePool pool = AudioSourcePool.Instance;
            // No frames run between the plays, so none of the 1-second clips can end. After the
            // pool is used up, each further play must add a source: with PoolSize N, the parent
            // holds N + 2 children, all of them playing.
            var clip = new AudioClip { length = 1f };
            for (int i = 0; i < pool.PoolSize + 2; i++)
                pool.PlayAtPoint(clip, Vector3.zero);
            AudioSource[] sources = AudioManager.Instance.transform.FindChild("audio_source_pool").Cast<Transform>().Select(t => t.GetComponent<AudioSource>()).ToArray();
            Assert.Equal(pool.PoolSize + 2, sources.Length);
            Assert.All(sources, source => Assert.True(source.isPlaying));
            Assert.Empty(FrameRunner.Errors);
        }
    }
}
