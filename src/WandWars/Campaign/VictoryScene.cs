/*
 * Game state for the campaign victory screen. Start finds the scene's VictorySceneHelper and fills
 * it with the winning player's medal, portrait, particle colour and completion text. Run then
 * waits for a confirm press and hands control to the game lobby. Start must run before Run,
 * because Run uses the helper that Start looks up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    public class VictoryScene : GameState
    {
        private CampaignSession campaignSession;
        private VictorySceneHelper sceneHelper;
        private Player player;

        public VictoryScene(string sceneToLoad, CampaignSession session, Player player) : base(sceneToLoad, true)
        {
            this.campaignSession = session;
            this.player = player;
        }

        public override void Start()
        {
            // Expects a VictorySceneHelper in the loaded scene, since every line below
            // dereferences it.
            sceneHelper = UnityEngine.Object.FindObjectOfType<VictorySceneHelper>();
            sceneHelper.DeviceButton.SetInputDevice(player.InputDevice);

            // Every difficulty other than Normal gets the legendary medal.
            if (campaignSession.CampaignDifficulty == CampaignDifficulty.Normal)
            {
                sceneHelper.MedalImage.sprite = sceneHelper.NormalMedalSprite;
            }
            else
            {
                sceneHelper.MedalImage.sprite = sceneHelper.LegendaryMedalSprite;
            }

            sceneHelper.MedalImage.SetNativeSize();

            sceneHelper.Portrait.sprite = player.Character.Portrait;
            sceneHelper.Portrait.SetNativeSize();

            // Takes the character's colour but keeps the particles' existing alpha.
            sceneHelper.BackgroundParticles.startColor = player.Character.Color.Alpha(sceneHelper.BackgroundParticles.startColor.a);

            sceneHelper.VictoryText.text = player.Character.CampaignCompletionText;

            // A character with no completion text shows the smiley object. The empty text is still
            // assigned above.
            if (string.IsNullOrEmpty(player.Character.CampaignCompletionText))
            {
                sceneHelper.ChallengerSmiley.SetActive(true);
            }
        }

        public override void End()
        {
        }

        public override IEnumerator Run()
        {
            // Presses during the first two seconds are not seen, because WasPressed is only
            // checked after this wait.
            yield return new WaitForSeconds(2f);

            while (!InputManager.ActiveDevice.Action1.WasPressed)
            {
                yield return null;
            }

            sceneHelper.EndButton.Select();

            // Setting NextState and then Quit ends this state, and the lobby runs next.
            NextState = new GameLobby("GameLobby");
            Quit = true;
        }
    }
}
