/*
 * Main menu panel that picks the carousel's starting button and drives entering, leaving and the
 * menu actions. The static firstLoad and startingItemIndex outlive any single instance of the
 * panel, so the carousel reopens on the last button used. Until the tutorial has been played, the
 * tutorial button is forced as the start. Navigation events stay off from Awake until a delay
 * after Enter, which is longer on the very first entry, and only then does the Run loop start
 * watching Back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Staple;

namespace WandWars
{
	public class MainMenuPanel : Panel
	{
        public NavigationInstructions NavigationInstructions;

        [Header("Panels")]
        public Panel VersusPanel;
        public Panel SinglePlayerPanel;
        public Panel CampaignPanel;
        public Panel CampaignChapterOnePanel;
        public Panel CampaignChapterTwoPanel;
    
        [Header("Other")]
        public GameObject MenuContainer;

        public RectTransformCarousel MainMenuCarousel;
        public MenuButton TutorialButton;
        public MenuButton QuitButton;
        public float FirstLoadDelay = 1.5f;
        public UnityEvent OnFirstLoad;

        /// <summary>
        /// True until the first Enter; being static, it carries over to later instances of this
        /// panel.
        /// </summary>
        static bool firstLoad = true;
        static int startingItemIndex;

        protected override void Awake()
        {
            base.Awake();
            
            // Blocks UI navigation until the delayed callback in Enter turns it back on.
            EventSystem.current.sendNavigationEvents = false;
            
            if(!Game.UISettings.TutorialPlayed)
            {
                MainMenuCarousel.StartingItem = TutorialButton;
                TutorialButton.ButtonText.text = "play tutorial";
            }
            else if(!firstLoad)
            {
                // Restores the button that was current at the last Exit or Tutorial call; inactive
                // buttons are counted too, so the saved index lines up.
                MainMenuCarousel.StartingItem = MainMenuCarousel.Container.GetComponentsInChildren<MenuButton>(true)[startingItemIndex];
            }

        }

        private void Start()
        {
        }


        public override void Enter()
        {
            gameObject.SetActive(true);
            canvasGroup.interactable = true;

            GameLobby.CurrentPanel = this;

            TrySetSelectedGameObject();

            // The first entry waits FirstLoadDelay (1.5 s by default), later ones
            // InputActiveDelay, before navigation and Run start.
            float delay = firstLoad ? FirstLoadDelay : InputActiveDelay;

            if (firstLoad)
            {
                // The first entry fires OnFirstLoad instead of activating MenuContainer and
                // raising OnEnter.
                OnFirstLoad.Invoke();
                firstLoad = false;
            }
            else
            {
                MenuContainer.SetActive(true);
                OnEnter.Invoke();
            }

            disable = false;
            this.ExecuteAfter(delay, () => { EventSystem.current.sendNavigationEvents = true; StartCoroutine("Run"); });
            PlayerInput.SetAllDevicesColor(PlayerInput.IdleLightBarColor);
        }

        public override void Exit()
        {
            // Saved for the next Awake so the carousel reopens where it was left.
            startingItemIndex = MainMenuCarousel.CurrentItemIndex;
            base.Exit();
        }

        public void Quit()
        {
            EventSystem.current.sendNavigationEvents = false;
            // Navigation is turned off first, so no button reacts during the half second before
            // the application quits.
            this.ExecuteAfter(0.5f, () => Application.Quit());
        }

        public void PlayerVersus()
        {
            NextPanel = VersusPanel;
        }

        public void Tutorial()
        {
            startingItemIndex = MainMenuCarousel.CurrentItemIndex;
            // Clearing the selection leaves no button focused during the 0.4 s before the tutorial
            // state is created.
            EventSystem.current.SetSelectedGameObject(null);
            this.ExecuteAfter(0.4f, () =>
            {
                // Marked as played before the state is created, so the next main menu no longer
                // forces the tutorial button.
                Game.UISettings.TutorialPlayed = true;
                GameLobby.Instance.CreateTutorialState();
            });
        }

        protected override IEnumerator Run()
        {
            while (true)
            {

                if (menuActions.Back.WasPressed)
                {
                    Previous();
                }

                yield return null;
            }
        }

    }
}
