/*
 * Main-menu game state that shows the current panel, waits until a panel action picks the next
 * state, then quits. Most state is static so it survives between lobby visits: the first-run
 * keyboard hint, the campaign return flags, and the stage, players and match config the menus fill
 * before CreateNextState turns them into a match. Start must run before Run, because it finds the
 * panel and detects keyboard-only input. Coroutines started through this state run on a helper
 * object that exists only between Start and End.
 */
using System.Collections;
using Staple;
using UnityEngine;
using InControl;
using System.Collections.Generic;
using System.Linq;

namespace WandWars
{
	public class GameLobby : GameState
	{
		public static string SelectedStage;
		public static MatchConfig MatchConfig { get; private set; }
		public static List<Player> Players { get; set; }
		public static Panel CurrentPanel { get; set; }
		public static bool WasCampaign { get; set; }
		public static bool WasRetroCampaign { get; set; }
		
		protected RoutineHelper routineHelper;
		
		/// <summary>
		/// Raised by SetTransitionAndReady and consumed by the Run loop, which clears it and quits
		/// the state.
		/// </summary>
		static bool ready;
		static bool firstRun = true;
		static bool keyboardsOnly;
		
		public GameLobby(string sceneToLoad) : base(sceneToLoad, true)
		{
			Instance = this;
		}

		static GameLobby()
		{
			MatchConfig = new MatchConfig();
			MatchConfig.MatchType = WandWars.MatchType.Medley;
		}
		
		public static GameLobby Instance { get; private set; }

		public override IEnumerator Run()
		{
			// The keyboard hint shows only on the first Run, since firstRun is static and is
			// cleared here.
			if(firstRun)
			{
				firstRun = false;
				
				MainMenuPanel mainMenu = CurrentPanel as MainMenuPanel;
				
				if(keyboardsOnly)
				{
					yield return mainMenu.NavigationInstructions.Show();
				}
			}
			
			// Returning from a campaign reopens its chapter panel and rebuilds the back chain from
			// chapter to campaign panel to main menu. Both flags are then cleared.
			if(WasCampaign || WasRetroCampaign)
			{
				MainMenuPanel mainMenu = CurrentPanel as MainMenuPanel;
				
				CurrentPanel = WasCampaign ? mainMenu.CampaignChapterOnePanel : mainMenu.CampaignChapterTwoPanel;
				
				CurrentPanel.PreviousPanel = mainMenu.CampaignPanel;
				mainMenu.CampaignPanel.PreviousPanel = mainMenu;
			}
			
			WasCampaign = false;
			WasRetroCampaign = false;
			
			CurrentPanel.gameObject.SetActive(true);
			
			if(CurrentPanel != null)
				CurrentPanel.Enter();
			
			while(true)
			{
				if(ready)
				{
					ready = false;
					Quit = true;
					
					yield break;
				}
				
				yield return null;
			}
		}
		
		public void SetNextState(GameState state)
		{
			NextState = state;
			
			SetTransitionAndReady();
		}

		public void CreateNextState()
		{
			GameState state = null;
			
			// Reads SelectedStage and Players before SetTransitionAndReady clears them.
			state = CreateMatch(SelectedStage, Players, MatchConfig);
			
			NextState = state;
			
			SetTransitionAndReady();
		}
		
		public void CreateTutorialState()
		{
			NextState = new Tutorial("Tutorial", new List<Player>()
			{
				new Player(Game.GlobalResources.FindCharacter("apprentice"), PlayerNumber.One, InputManager.ActiveDevice, null)
			});
			
			SetTransitionAndReady();
		}
		
		/// <summary>
		/// Shared tail of SetNextState, CreateNextState and CreateTutorialState: gives the next
		/// state the diamond transition, clears the chosen stage and players, and raises the ready
		/// flag that ends Run.
		/// </summary>
		void SetTransitionAndReady()
		{
			NextState.Transition = Transitions.GetTransitionOfType(TransitionType.Diamond);
			
			SelectedStage = null;
			Players = null;
			
			ready = true;
		}

		public override void Start()
		{
			CurrentPanel = Object.FindObjectOfType<MainMenuPanel>();
			CurrentPanel.gameObject.SetActive(false);
			
			if(firstRun)
			{
				// Keyboard-only is decided by device names starting with "keyboard"; with no
				// devices at all, All returns true.
				if(InputManager.Devices.All(x => x.Name.ToLower().StartsWith("keyboard")))
				{
					keyboardsOnly = true;
				}
			}
			
			// This object is destroyed in End()
			routineHelper = new GameObject("_SessionHelper").AddComponent<RoutineHelper>();
			
			CampaignDirector.ClearDictionaries();
		}
		
		public override void End()
		{
			Game.UISettings.Save();
			Object.Destroy(routineHelper.gameObject);
		}
		
		public static MatchBase CreateMatch(string level, List<Player> players, MatchConfig config)
		{
			MatchBase mb = null;
			
			// Medley mode is cleared here, and a match type not listed below leaves the result
			// null.
			config.IsMedleyMode = false;
			
			if(config.MatchType == MatchType.Deathmatch)
			{
				mb = new Deathmatch(level, players, config);
			}
			else if(config.MatchType == MatchType.TeamDeathmatch)
			{
				mb = new TeamDeathmatch(level, players, config);
			}
			else if(config.MatchType == MatchType.Merlinball)
			{
				// Merlinball and the three egg modes use fixed level names and ignore the level
				// argument; Eggnarok and Medley receive an empty name.
				mb = new MerlinBall("MerlinBall", players, config);
			}
			else if(config.MatchType == MatchType.Hexout)
			{
				mb = new HexOut(level, players, config);
			}
			else if(config.MatchType == MatchType.TeamHexout)
			{
				mb = new TeamHexout(level, players, config);
			}
			else if(config.MatchType == MatchType.Eggnarok)
			{
				mb = new Eggnarok(string.Empty, players, config);
			}
			else if(config.MatchType == MatchType.Medley)
			{
				mb = new Medley(string.Empty, players, config);
			}
			else if(config.MatchType == MatchType.Spellstorm)
			{
				mb = Spellstorm.New(level, players, config);
			}
			else if(config.MatchType == MatchType.KingOfTheCoop)
			{
				mb = new KingOfTheCoop("EggArena_A", players, config);
			}
			else if(config.MatchType == MatchType.LastHenStanding)
			{
				mb = new LastHenStanding("EggArena_B", players, config);
			}
			else if(config.MatchType == MatchType.HenHunt)
			{
				mb = new HenHunt("EggArena_C", players, config);
			}
			else if(config.MatchType == MatchType.ReverseSpellstorm)
			{
				mb = ReverseSpellstorm.New(level, players, config);
			}
			
			return mb;
		}
		
		/// <summary>
		/// Hides any inherited StartCoroutine so routines run on the helper object and stop when
		/// End destroys it.
		/// </summary>
		public new Coroutine StartCoroutine(IEnumerator routine)
		{
			return routineHelper.StartCoroutine(routine);
		}
		
		public void StopCoroutine(IEnumerator routine)
		{
			if(routine != null)
				routineHelper.StopCoroutine(routine);
		}
		
		public void StopCoroutine(Coroutine routine)
		{
			if(routine != null)
				routineHelper.StopCoroutine(routine);
		}
		
		public void ExecuteAfter(float time, System.Action action)
		{
			routineHelper.ExecuteAfter(time, action);
		}
	}
}
