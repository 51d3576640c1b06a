/*
 * Settings menu that builds one carousel control per option once, in Awake. Each control reads and
 * writes a Game.Settings field through getter and setter lambdas, and some add a change listener
 * that applies the effect at once: audio volume, screen size, scaling, or a sample screen shake.
 * Changing full screen saves and restarts the lobby state two seconds later. Exit always saves. It
 * also restarts the lobby when the content mode differs from its value at Enter.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using Staple;

namespace WandWars
{
    public class SettingsPanel : Panel 
    {
        public SimpleCarousel ControlPrefab;
        public RectTransform SettingsContainer;

        /// <summary>
        /// Every control made by CreateControl, in creation order.
        /// </summary>
        private List<SimpleCarousel> Controls = new List<SimpleCarousel>();
        /// <summary>
        /// DisableXP as it stood on Enter; Exit compares against it to decide whether to restart
        /// the lobby.
        /// </summary>
        private bool initialXPModeValue;

        protected override void Awake()
        {
            base.Awake();
            // Controls are built once per component lifetime, not on each Enter.
            CreateControls();
        }

        public override void Enter()
        {
            base.Enter();
            initialXPModeValue = Game.Settings.DisableXP;
        }
        
        void CreateControls()
        {
            Controls = new List<SimpleCarousel>();

            var control = CreateControl("Game Volume");
            // 0..100 in steps of 10 gives 11 items whose values run 0.0 to 1.0, so the setting is
            // stored as a fraction.
            control.Items = GenerateNumberItems(0, 100, 10);
            control.ValueBindingGetter = () => Game.Settings.GameVolume;
            control.ValueBindingSetter = (val) =>
            {
                Game.Settings.GameVolume = (float)val;
                // Volume is pushed to the audio manager at once, so the change is heard before
                // saving.
                SingletonBehaviour<AudioManager>.Instance.UpdateVolume();
            };

            var volumeControl = CreateControl("Music Volume");
            volumeControl.Items = GenerateNumberItems(0, 100, 10);
            volumeControl.ValueBindingGetter = () => Game.Settings.MusicVolume;
            volumeControl.ValueBindingSetter = (val) =>
            {
                Game.Settings.MusicVolume = (float)val;
                SingletonBehaviour<AudioManager>.Instance.UpdateVolume();
            };

            var fullScreenControl = CreateControl("Full Screen");
            fullScreenControl.Items = new List<SimpleCarousel.ListItem>
            {
                new SimpleCarousel.ListItem { Label = "On", Value = true },
                new SimpleCarousel.ListItem { Label = "Off", Value = false },
            };
            fullScreenControl.ValueBindingGetter = () => Game.Settings.FullScreen;
            fullScreenControl.ValueBindingSetter = (val) =>
            {
                Game.Settings.FullScreen = (bool)val;
            };
            // A full screen change resizes the screen now; two seconds later settings are saved
            // and the lobby state is restarted.
            fullScreenControl.OnValueChanged.AddListener(() => {
                SingletonBehaviour<GameRenderer>.Instance.UpdateScreenSize();
                this.ExecuteAfter(2f, () => {
                    Game.Settings.Save();
                    Game.GameStateMachine.Start(new GameLobby(Game.Instance.GameLobbySceneName));
                });
            });

            var scalingMode = CreateControl("Video Scaling Mode");
            scalingMode.Items = new List<SimpleCarousel.ListItem>
            {
                new SimpleCarousel.ListItem { Label = "Aspect Stretch", Value = VideoScalingMode.AspectStretch },
                new SimpleCarousel.ListItem { Label = "Stretch", Value = VideoScalingMode.Stretch },
                new SimpleCarousel.ListItem { Label = "Pixel Perfect", Value = VideoScalingMode.PixelPrecise },
            };
            scalingMode.ValueBindingGetter = () => Game.Settings.ScalingMode;
            scalingMode.ValueBindingSetter = (val) =>
            {
                // The boxed item value is unboxed as int and then converted to the enum.
                Game.Settings.ScalingMode = (VideoScalingMode)(int)val;
            };
            scalingMode.OnValueChanged.AddListener(() => {
                SingletonBehaviour<GameRenderer>.Instance.UpdateGameScreenScaling();
            });

            var screenShake = CreateControl("Screen Shake");
            screenShake.Items = GenerateNumberItems(0, 100, 10);
            screenShake.ValueBindingGetter = () => Game.Settings.ScreenShakeAmount;
            screenShake.ValueBindingSetter = (val) => {
                Game.Settings.ScreenShakeAmount = (float)val;
            };
            screenShake.OnValueChanged.AddListener(() => {
                // Any running shake is stopped, then a short sample shake plays at the newly
                // chosen amount.
                CameraController.Camera.StopShake(snapToPreShake: true);
                CameraController.Camera.Shake(0.5f, time: 0.3f, direction: default(Vector2?), snapToPreShakePos: true, speed: 25);
            });

            var vibration = CreateControl("Controller Vibration");
            vibration.Items = new List<SimpleCarousel.ListItem>
            {
                new SimpleCarousel.ListItem { Label = "On", Value = true },
                new SimpleCarousel.ListItem { Label = "Off", Value = false },
            };
            vibration.ValueBindingGetter = () => Game.Settings.ControllerVibration;
            vibration.ValueBindingSetter = (val) => {
                Game.Settings.ControllerVibration = (bool)val;
            };

            var xp = CreateControl("Content Mode");
            xp.Items = new List<SimpleCarousel.ListItem>
            {
                new SimpleCarousel.ListItem { Label = "Unlock with XP", Value = false },
                new SimpleCarousel.ListItem { Label = "Unlocked", Value = true },
            };
            xp.ValueBindingGetter = () => Game.Settings.DisableXP;
            xp.ValueBindingSetter = (val) => {
                Game.Settings.DisableXP = (bool)val;
            };

            // This extra control exists only in the Windows or macOS editor or in debug builds.
            if (Application.platform == RuntimePlatform.WindowsEditor ||
                Application.platform == RuntimePlatform.OSXEditor ||
                Debug.isDebugBuild)
            {
                var gabe = CreateControl("Gabe");
                gabe.Items = new List<SimpleCarousel.ListItem>
                {
                    new SimpleCarousel.ListItem { Label = "Start Gabe", Value = false },
                };
                // The getter is always false and the setter does nothing; only pressing acts,
                // restarting the lobby state and ensuring a Gabe component on Game.Instance.
                gabe.ValueBindingGetter = () => false;
                gabe.ValueBindingSetter = (val) => { };
                gabe.OnPressed += () => {
                    Game.GameStateMachine.Start(new GameLobby(Game.Instance.GameLobbySceneName));
                    Game.Instance.GetOrAddComponent<Gabe>();
                }; 
            }
        }

        SimpleCarousel CreateControl(string controlLabel)
        {
            // Each control is parented under SettingsContainer, so the layout order follows
            // creation order.
            var control = SettingsContainer.InstantiateAndParent(ControlPrefab);
            control.Label.text = controlLabel;
            Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Values are i/max, e.g. (0, 100, 10) gives labels 0,10,...,100 with values 0, 0.1,...,1;
        /// if the step misses max, max is left out, as in (0, 100, 30) giving 0, 30, 60, 90.
        /// </summary>
        List<SimpleCarousel.ListItem> GenerateNumberItems(int min, int max, int increment)
        {
            var items = new List<SimpleCarousel.ListItem>();
            for(int i = min; i <= max; i+= increment)
            {
                items.Add(new SimpleCarousel.ListItem {
                    Label = i.ToString(),
                    Value = (float)i / (float)max
                });
            }
            return items;
        }

        public override void Exit()
        {
            base.Exit();
            // Saving happens on every exit; the lobby restart only happens when the content mode
            // was toggled, e.g. DisableXP false at Enter and true now.
            Game.Settings.Save();

            if (Game.Settings.DisableXP != initialXPModeValue)
            {
                Game.GameStateMachine.Start(new GameLobby(Game.Instance.GameLobbySceneName));
            }
        }
    }
}
