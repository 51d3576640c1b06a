/*
 * One settings walk by pad: the game volume is lowered one step, controller vibration is turned
 * off and the panel is left, then the change is checked in versus and again after a reboot from
 * the data folder. The volume is checked three ways: the carousel text, Game.Settings and the
 * audio mixer's "game_volume" parameter.
 */
using InControl;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using Xunit;

namespace WandWars.Tests
{
    public class SettingsJobTests
    {
        [Fact]
        public void TheSettingsPanelTurnsTheGameVolumeDownAndVibrationOffAndSavesThemOnLeaving()
        {
            TestScene.Boot();
            InputDevice pad = TestScene.AttachPad();
            TestScene.ToLobby();
            TestScene.Press(pad, InputControlType.DPadRight); // from the tutorial past versus to the settings
            TestScene.Press(pad, InputControlType.DPadRight);
            TestScene.Press(pad, InputControlType.Action1);
            // The first carousel under the settings panel is the game volume.
            SimpleCarousel volume = TestScene.WaitForPanel<SettingsPanel>().GetComponentInChildren<SimpleCarousel>();
            AudioMixer mixer = AudioManager.Instance.GameMixerGroup.audioMixer;

            TestScene.Press(pad, InputControlType.DPadRight); // the game volume is at 100: no further
            Assert.Equal("100", volume.TextValue.text);
            Assert.Equal(1f, Game.Settings.GameVolume);
            TestScene.Press(pad, InputControlType.DPadLeft);
            Assert.Equal("90", volume.TextValue.text);
            // Each step is a tenth: 100 down to 90 gives 0.9, compared to four decimals.
            Assert.Equal(0.9f, Game.Settings.GameVolume, 4);
            Assert.True(mixer.GetFloat("game_volume", out float level));
            // The mixer parameter follows at once and reads -8 at 90, compared to three decimals.
            Assert.Equal(-8f, level, 3);

            for (int i = 0; i < 5; i++) // down past music, full screen, scaling and shake to the vibration
                TestScene.Press(pad, InputControlType.DPadDown);
            // After five downs the selected UI object is the vibration carousel; checking its
            // label confirms the row order the presses assume.
            var vibration = EventSystem.current.currentSelectedGameObject.GetComponent<SimpleCarousel>();
            Assert.Equal("Controller Vibration", vibration.Label.text);
            TestScene.Press(pad, InputControlType.DPadRight);
            Assert.Equal("Off", vibration.TextValue.text);
            Assert.False(Game.Settings.ControllerVibration);

            // leaving saves; a character confirmed in versus no longer shakes the pad
            TestScene.Press(pad, InputControlType.Action2);
            TestScene.WaitForPanel<MainMenuPanel>();
            // From the settings entry, left goes back to versus.
            TestScene.Press(pad, InputControlType.DPadLeft);
            TestScene.Press(pad, InputControlType.Action1);
            var box = TestScene.WaitForPanel<CharacterSelection>().GetComponentsInChildren<CharacterSelectionBox>()[1];
            TestScene.Press(pad, InputControlType.Action1);
            Assert.True(FrameRunner.RunUntil(() => box.State == CharacterSelectionBox.SelectionState.Confirmed, 10));
            // With vibration off, confirming a character leaves the pad's vibration at 0.
            Assert.Equal(0f, pad.Vibration);
            Assert.Empty(FrameRunner.Errors);

            // The reboot reads the saved settings, and the mixer is set from them at boot, so it
            // reads -8 again.
            TestScene.Boot(Application.dataPath);
            Assert.Equal(0.9f, Game.Settings.GameVolume, 4);
            Assert.False(Game.Settings.ControllerVibration);
            Assert.True(AudioManager.Instance.GameMixerGroup.audioMixer.GetFloat("game_volume", out level));
            Assert.Equal(-8f, level, 3);
            Assert.Empty(FrameRunner.Errors);
        }
    }
}
