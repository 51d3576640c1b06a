/*
 * Mode selection panel with carousels for match type, match length, out-based length and ruleset,
 * wired to GameLobby.MatchConfig. Start selects carousel items from the current config and builds
 * a ruleset button for each loadout, each with its own referee character. Every match type change
 * goes through UpdateMatchLengthControls, which decides which carousels show and what the referee
 * says. The Run loop handles three actions: Back; Accept, which writes the loadout and score limit
 * and then moves to the team panel, moves to the next panel, or for some modes starts the match
 * directly; and Action3, which opens the loadout editor for custom rulesets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;
using Staple;

namespace WandWars
{
	public class ModeSelectPanel : Panel
	{
		public RectTransformCarousel ModeCarousel;
		public RectTransformCarousel MatchLengthCarousel;
		public RectTransformCarousel HexoutLengthCarousel;
        public RectTransformCarousel RulesetCarousel;

        public MenuButton RulesetButtonPrefab;
        
        public MenuButton PlayButton;
        public Panel TeamPanel;
        public LoadoutPanel LoadoutPanel;
        public MenuButton LoadoutButton;
        public MenuButton LoadoutBackButton;
        /// <summary>
        /// The NextPanel set in the inspector, kept so Accept can restore it after NextPanel has
        /// been switched to TeamPanel.
        /// </summary>
        private Panel nonTeamPanel;

        protected override void Awake()
		{
			base.Awake();
            nonTeamPanel = NextPanel;
		}

        public override void Enter()
        {
            // Suppresses the next button enter sound while this panel opens.
            MenuButton.DisableNextEnterSound = true;
            base.Enter();
            UpdateMatchLengthControls();
        }
        
		private void Start()
		{
            // Collapses every Eggnarok variant to Eggnarok, and any medley config to Medley,
            // before the carousel is matched by name below.
            if(GameLobby.MatchConfig.MatchType.IsPartOfEggnarok())
            {
                GameLobby.MatchConfig.MatchType = MatchType.Eggnarok;
            }

            if(GameLobby.MatchConfig.IsMedleyMode)
            {
                GameLobby.MatchConfig.MatchType = MatchType.Medley;
            }

            var matchTypeString = GameLobby.MatchConfig.MatchType.ToHumanName().ToLower();
            // Picks the mode button whose text equals the mode's human-readable name, with both
            // sides lowercased.
            ModeCarousel.SetItemInstantly(ModeCarousel.Buttons.FirstOrDefault(x => x.ButtonText.text.ToLower() == matchTypeString));
            // Each carousel change writes the match type parsed from the button text and refreshes
            // which controls are shown.
            ModeCarousel.ValueChanged += (string val) => 
            { 
                GameLobby.MatchConfig.MatchType = GameLobby.MatchConfig.MatchType.FromHumanName(val); 
                UpdateMatchLengthControls();
            };

            var matchLength = GameLobby.MatchConfig.ScoreLimit.ToString();
            MenuButton matchItem = null;
            matchItem = HexoutLengthCarousel.Buttons.FirstOrDefault(x => x.ButtonText.text.ToLower() == matchLength.ToLower());
            // If the current score limit has no button, the second button (index 1) is the
            // fallback; with buttons labelled 3, 5 and 10, a limit of 7 selects 5.
            if (matchItem == null) matchItem = HexoutLengthCarousel.Buttons[1];
            HexoutLengthCarousel.SetItemInstantly(matchItem);
            matchItem = MatchLengthCarousel.Buttons.FirstOrDefault(x => x.ButtonText.text.ToLower() == matchLength.ToLower());
            if (matchItem == null) matchItem = MatchLengthCarousel.Buttons[1];
            MatchLengthCarousel.SetItemInstantly(matchItem);
			UpdateMatchLengthControls();

            // The ruleset carousel is rebuilt from scratch: a fixed built-in ruleset first, then
            // each saved loadout.
            RulesetCarousel.Clear();
            var loadouts = new List<Loadout>();
            loadouts.Add(new Loadout { Name = "Merlin's Rules" });
            loadouts.AddRange(Game.UISettings.Loadouts);
            for (int i = 0; i < loadouts.Count; i++)
            {
                var loadout = loadouts[i];
                // Saved loadouts are named by position, so the entry at index 2 (the second saved
                // one) becomes "Custom Rules 2".
                if (i > 0) loadout.Name = "Custom Rules " + i;
            
                var buttonInstance = Instantiate(RulesetButtonPrefab);

                buttonInstance.ButtonText.text = loadout.Name;
                buttonInstance.OnEnter.AddListener(OnRuleEnter);
                var loadoutCharacter = buttonInstance.GetComponent<LoadoutCharacter>();
                loadoutCharacter.CharacterName = "referee";

                // Referee variants cycle every three buttons: index 0 uses "referee", 1
                // "referee1", 2 "referee2", and 3 goes back to "referee".
                var idx = i % 3;
                if (idx > 0) loadoutCharacter.CharacterName += idx; 

                RulesetCarousel.Add(buttonInstance);
                loadoutCharacter.Create(loadout);
                // The referee stays hidden until its button is entered; OnRuleEnter shows the
                // current one and hides the previous one.
                loadoutCharacter.PlayerController.gameObject.SetActive(false);

                // Value holds the LoadoutCharacter, so later code reads it back by casting
                // CurrentItem.Value.
                buttonInstance.Value = loadoutCharacter;
            }

            // Clamps the saved index to the entries that exist; a saved 5 with 3 entries becomes
            // 2.
            Game.UISettings.CurrentLoadoutIndex = Mathf.Clamp(Game.UISettings.CurrentLoadoutIndex, 0, loadouts.Count - 1);

            RulesetCarousel.SetItemInstantly(RulesetCarousel.Buttons[Game.UISettings.CurrentLoadoutIndex]);
        }

        private void OnRuleEnter()
        {
            var loadout = RulesetCarousel.CurrentItem.Value as LoadoutCharacter;
            loadout.PlayerController.gameObject.SetActive(true);

            if(RulesetCarousel.PreviousItem != null)
            {
                var prevLoadout = RulesetCarousel.PreviousItem.Value as LoadoutCharacter;
                prevLoadout.PlayerController.gameObject.SetActive(false);
            }

            Game.UISettings.CurrentLoadoutIndex = RulesetCarousel.CurrentItemIndex;

            // The loadout button appears only for custom rulesets, since index 0 is the built-in
            // one.
            LoadoutButton.gameObject.SetActive(RulesetCarousel.CurrentItemIndex != 0);
        }

        private void UpdateMatchLengthControls()
		{
            // Out-based modes show the out-length carousel and the rulesets. Eggnarok, Spellstorm
            // and Medley hide the rulesets and have the referee speak. Other modes show the normal
            // length carousel and the rulesets.
            if (GameLobby.MatchConfig.MatchType.IsOutBased())
			{
				MatchLengthCarousel.gameObject.SetActive(false);
				HexoutLengthCarousel.gameObject.SetActive(true);
                RulesetCarousel.Show();
                this.ExecuteNextFrame(RefereeHideSpeechBubble);
			}
            else if (GameLobby.MatchConfig.MatchType.IsPartOfEggnarok())
            {
                MatchLengthCarousel.gameObject.SetActive(false);
                HexoutLengthCarousel.gameObject.SetActive(false);
                RulesetCarousel.Hide();
                RefereeSay(Game.GlobalResources.RefereeModeSelectionText.PickRandom());
            }
            else if (GameLobby.MatchConfig.MatchType == MatchType.Spellstorm)
            {
                MatchLengthCarousel.gameObject.SetActive(false);
                HexoutLengthCarousel.gameObject.SetActive(false);
                RulesetCarousel.Hide();
                RefereeSay(Game.GlobalResources.RefereeModeSelectionSpellStormText.PickRandom());
            }
            else
            {
                MatchLengthCarousel.gameObject.SetActive(GameLobby.MatchConfig.MatchType != MatchType.Medley);
                HexoutLengthCarousel.gameObject.SetActive(false);
                
                if(GameLobby.MatchConfig.MatchType == MatchType.Medley)
                {
                    RulesetCarousel.Hide();
                    RefereeSay(Game.GlobalResources.RefereeModeSelectionMedleyText.PickRandom());
                }
                else
                {
                    RulesetCarousel.Show();
                    RefereeHideSpeechBubble();
                }
            }
		}

        protected override IEnumerator Run()
        {
            PlayButton.Highlight();

            while (true)
            {
                if (menuActions.Back.WasPressed)
                {
                    Previous();
                }
                else if (menuActions.Accept.WasPressed)
                {
                    // The selected ruleset's loadout goes into the config whatever the mode.
                    GameLobby.MatchConfig.Loadout = (RulesetCarousel.CurrentItem.Value as LoadoutCharacter).CurrentLoadout;

					if (GameLobby.MatchConfig.MatchType == MatchType.Medley)
					{
						// Medley always uses a score limit of 3; other modes parse the chosen
						// carousel's button text, so those labels must be integers.
						GameLobby.MatchConfig.ScoreLimit = 3;
					}
					else if (GameLobby.MatchConfig.MatchType.IsOutBased())
					{
						GameLobby.MatchConfig.ScoreLimit = int.Parse(HexoutLengthCarousel.CurrentItem.ButtonText.text);
					}
					else
					{
						GameLobby.MatchConfig.ScoreLimit = int.Parse(MatchLengthCarousel.CurrentItem.ButtonText.text);
					}

					if (GameLobby.MatchConfig.MatchType.IsTeam())
					{
						NextPanel = TeamPanel;
					}
					else
					{
                        // These modes skip the next panel: the play button is pressed, and after
                        // 0.4 s the next lobby state is created and this loop ends.
                        if(GameLobby.MatchConfig.MatchType.IsPartOfEggnarok() || GameLobby.MatchConfig.MatchType == MatchType.Medley || GameLobby.MatchConfig.MatchType == MatchType.Spellstorm)
                        {
                            PlayButton.Select();
                            yield return new WaitForSeconds(0.4f);
                            GameLobby.Instance.CreateNextState();
                            yield break;
                        }

						NextPanel = nonTeamPanel;
					}

					PlayButton.Select();
                    Next();
                }
                else if(menuActions.Action3.WasPressed && RulesetCarousel.CurrentItemIndex > 0)
                {
                    LoadoutButton.gameObject.SetActive(false);
                    LoadoutBackButton.gameObject.SetActive(true);
                    LoadoutBackButton.Select();

                    PlayButton.gameObject.SetActive(false);
                    // Remembers the focused control so focus can be restored once the editor
                    // closes.
                    var selectedCarousel = EventSystem.current.currentSelectedGameObject;
                    canvasGroup.interactable = false;
                    DeselectAll();

                    // Waits on LoadoutPanel.Show, passing OnLoadoutBackPressed to bring back the
                    // loadout and play buttons.
                    yield return LoadoutPanel.Show(menuActions, RulesetCarousel.CurrentItem.GetComponent<LoadoutCharacter>(), OnLoadoutBackPressed);
                  
                    var loadoutCharacter = RulesetCarousel.CurrentItem.Value as LoadoutCharacter;
                    // After editing, the referee's bubble is scaled to 0.05 and it says a random
                    // line from that character's list.
                    loadoutCharacter.PlayerController.SpeechBubble.transform.localScale = Vector3.one * 0.05f;
                    loadoutCharacter.PlayerController.SpeechBubble.Speech.Say(loadoutCharacter.ShitToSay.PickRandom());

                    canvasGroup.interactable = true;
                    EventSystem.current.SetSelectedGameObject(selectedCarousel);
                }
                yield return null;
            }
        }

        private void DeselectAll()
        {
            ModeCarousel.Deselect();
            MatchLengthCarousel.Deselect();
            RulesetCarousel.Deselect();
        }

        private void OnLoadoutBackPressed()
        {
            LoadoutBackButton.gameObject.SetActive(false);
            LoadoutButton.gameObject.SetActive(true);
            LoadoutButton.Select();
            PlayButton.gameObject.SetActive(true);
            PlayButton.Highlight();
        }

        private void RefereeSay(string text)
        {
            // Does nothing before any ruleset button exists, and speaks only if the current
            // referee is active in the hierarchy.
            if (RulesetCarousel.Buttons.Count <= 0) return;

            var loadoutCharacter = RulesetCarousel.CurrentItem.Value as LoadoutCharacter;
            var playerController = loadoutCharacter.PlayerController;
            if (playerController != null && playerController.gameObject.activeInHierarchy)
            {
                playerController.SpeechBubble.SetLargeBubbleSize();
                playerController.SpeechBubble.SmoothTime = 0f;
                playerController.SpeechBubble.Speech.Say(text);
            }
        }

        private void RefereeHideSpeechBubble()
        {
            if (RulesetCarousel.Buttons.Count <= 0) return;

            var loadoutCharacter = RulesetCarousel.CurrentItem.Value as LoadoutCharacter;
            var playerController = loadoutCharacter.PlayerController;
            if (playerController != null && playerController.gameObject.activeInHierarchy)
            {
                playerController.SpeechBubble.Speech.Hide();
            }
        }
    }
}
