/*
 * Runs the end-of-match score screen as one coroutine. It titles the winner, orders the players,
 * and sizes the banner and panel row for the player count. It then brings panels in one by one,
 * crowns the winners, shows unlock progress, opens a menu, and waits until Proceed is called.
 * Proceed comes from menu options added with exitScoreScreen or from a stage picked in the
 * stage-selection panel, which is built only for non-campaign matches. OnEnable clears the panels,
 * the proceed flag and the backdrop each time the object activates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
	[RequireComponent(typeof(CanvasGroup))]
	public class ScoreScreen : MonoBehaviour
	{
		public HorizontalLayoutGroup PanelsGroup;
		public Text WinnerText;
		public CanvasGroup MenuContainer;
		public Dialog MenuDialog;
		public Image PortraitImage;
		public Animation ShowAnimation;
		public RectTransform BannerBar;
		/// <summary>
		/// Width of one player's banner slot; each unused slot's width is subtracted from the bar
		/// and the panel row.
		/// </summary>
		public float BannerWidth;
		public float PanelEnterDelay = 1;
		public ScoreLegend ScoreLegend;
		public PlayerScorePanel[] ScorePanels;
		public ScoreScreenProgress Progress;
		public StageSelectPanel StageSelectPanelPrefab;
		public Image Backdrop;
		public Color BackdropColor;
		private CanvasGroup canvasGroup;
		private Vector2 initialBannerBarPos;
		private float bannerBarWidth;
		private float panelsGroupWidth;

		/// <summary>
		/// Set by Proceed; Run polls it every frame before finishing.
		/// </summary>
		private bool proceed;
		private bool rematch;

		private StageSelectPanel stageSelectionPanel;

		private void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.alpha = 0;
			MenuContainer.alpha = 0;

			bannerBarWidth = BannerBar.sizeDelta.x;
			initialBannerBarPos = BannerBar.anchoredPosition;
			// Full widths are saved once so each run shrinks from them rather than from the last
			// run's size.
			panelsGroupWidth = PanelsGroup.GetComponent<LayoutElement>().preferredWidth;
		}

		private void OnEnable()
		{
			foreach (var panel in ScorePanels) panel.gameObject.SetActive(false);
			proceed = false;
			canvasGroup.interactable = false;
			Backdrop.color = BackdropColor.Alpha(0);
		}

		public Coroutine Show(MatchBase match)
		{
			// A stage panel left from an earlier run is destroyed before CreateStageSelection
			// makes another.
			if (stageSelectionPanel != null) Destroy(stageSelectionPanel.gameObject);
			gameObject.SetActive(true);
			return StartCoroutine(Run(match));
		}

		private IEnumerator Run(MatchBase match)
		{
			if (match.Winner != null)
			{
				string winnerName = match.Winner.Name;
				WinnerText.text = winnerName + " Wins!";
				PortraitImage.sprite = match.Winner.BigPortrait;
				PortraitImage.SetNativeSize();
			}
			else
			{
				WinnerText.text = string.Empty;
			}

			Player[] players = null;
			if (match.Config.MatchType.IsTeam())
			{
				// Teams are ordered by team score, highest first, and the players inside each team
				// by points. Members of the top team therefore come first.
				players = match.Players.GroupBy(x => x.Team).OrderByDescending(g => g.Key.Score.Value).SelectMany(p => p.OrderByDescending(pl => pl.Points)).ToArray();
			}
			else
			{
				players = match.Players.OrderByDescending(x => x.Score.Value).ToArray();
			}

			ScoreLegend.Reset();
			ScoreLegend.SetLegend(match.Config);

			IEnumerable<Player> winners = match.Winner != null ? match.Winner.PlayerList : Enumerable.Empty<Player>();
			var panelsToCrown = new List<PlayerScorePanel>();

			PanelsGroup.enabled = true;

			// Turn off unused panels and set up used ones to be invisible.
			canvasGroup.alpha = 0;
			MenuContainer.alpha = 0;
			// Panels are filled by index, so ScorePanels needs at least as many entries as there
			// are players.
			for (int i = 0; i < players.Length; i++)
			{
				var panel = ScorePanels[i];
				panel.gameObject.SetActive(true);
				panel.GetComponent<CanvasGroup>().alpha = 0;
			}

			// One frame passes with the layout group enabled before the widths change, and another
			// before it is disabled. The panels are laid out and then left alone while they
			// animate.
			yield return null;

			canvasGroup.alpha = 1;
			// Four slots is the full size. With 2 players and a BannerWidth of 200, 400 is taken
			// off both the bar width and the panel row width.
			float totalBannersWidth = ((4 - players.Length) * BannerWidth);
			BannerBar.sizeDelta = new Vector2(bannerBarWidth - totalBannersWidth, BannerBar.sizeDelta.y);
			PanelsGroup.GetComponent<LayoutElement>().preferredWidth = panelsGroupWidth - totalBannersWidth;

			yield return null;

			PanelsGroup.enabled = false;

			ShowAnimation.Play();
			GetComponent<AudioSource>().Play();

			var bannerBarStartPos = new Vector2(initialBannerBarPos.x - 30, initialBannerBarPos.y);
			StartCoroutine(Auto.Vector2(bannerBarStartPos, initialBannerBarPos, 0.8f, val => BannerBar.anchoredPosition = val, EaseType.QuadOut));

			for (int i = 0; i < players.Length; i++)
			{
				var panel = ScorePanels[i];
				var player = players[i];
				// Place is dependent on whether they're on the winning team.
				int place = i + 1;
				// In non-medley team matches every winner takes place 1 and everyone else place 2;
				// otherwise place follows the sorted order.
				if (match.Config.MatchType.IsTeam() && !match.Config.IsMedleyMode)
				{
					place = winners.Contains(player) ? 1 : 2;
				}

				panel.Setup(players, player, place, match.Config);

				if (winners.Contains(player))
				{
					panelsToCrown.Add(panel);
				}
				panel.Enter();
				yield return new WaitForSeconds(PanelEnterDelay);
			}

			// After all panels are in, the level is reset and the scene's game_area object, if
			// found, is turned off.
			Level.ResetLevel();
			var gameArea = Scene.CurrentScene.FindChild("game_area");
			if (gameArea != null)
			{
				gameArea.gameObject.SetActive(false);
			}

			yield return new WaitForSeconds(0.5f);

			this.ScoreLegend.Show(match.Config);

			// Crown the winners.
			for (int i = 0; i < panelsToCrown.Count; i++)
			{
				yield return new WaitForSeconds(0.4f);
				var panel = panelsToCrown[i];
				// Each crown waits for the previous one to finish, with 0.4 s between them.
				yield return panel.ShowCrown();
			}

			yield return new WaitForSeconds(0.8f);

			yield return StartCoroutine(Progress.Show(match));

			// The stage panel is created inactive and is only shown through EnterStageSelection.
			if (!match.Config.IsCampaign)
			{
				CreateStageSelection();
			}

			StartCoroutine(Auto.Float(0f, 1f, 0.3f, val => MenuContainer.alpha = val));

			yield return new WaitForSeconds(0.1f);

			canvasGroup.interactable = true;
			MenuDialog.Toggle(true);

			while (!proceed)
			{
				yield return null;
			}

			// Navigation is switched off and the selection cleared, so carousels and menus stop
			// reading input once the screen is done.
			UnityEngine.EventSystems.EventSystem.current.sendNavigationEvents = false;
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

			Progress.Reset();

			yield return null;
		}

		private void CreateStageSelection()
		{
			stageSelectionPanel = this.InstantiateAndParent<StageSelectPanel>(StageSelectPanelPrefab);
			stageSelectionPanel.StageSelected += Proceed;
			// Going back fades the backdrop out and reopens the menu. Stopping the "backdrop"
			// routines first keeps a fade-in and a fade-out from running at once.
			stageSelectionPanel.BackPressed += () =>
			{
				this.StopAllRoutines("backdrop");
				this.StartRoutine(Auto.ColorLerp(Backdrop.color, BackdropColor.Alpha(0), 0.3f, val => Backdrop.color = val), "backdrop");

				stageSelectionPanel.Exit();
				MenuDialog.Toggle(true);
			};
			stageSelectionPanel.gameObject.SetActive(false);
		}

		public void ClearMenuOptions()
		{
			MenuDialog.CleanUp();
		}

		public void AddMenuOption(string optionText, UnityEngine.Events.UnityAction action = null, bool exitScoreScreen = true)
		{
			var option = MenuDialog.AddOption(optionText, action);
			// With exitScoreScreen, choosing the option also ends Run's wait, alongside any given
			// action.
			if (exitScoreScreen) option.OnSelect.AddListener(Proceed);
		}

		public void Proceed()
		{
			proceed = true;
		}

		public void EnterStageSelection()
		{
			MenuDialog.Toggle(false);
			// Needs CreateStageSelection to have run, which happens only for non-campaign matches
			// after progress is shown.
			stageSelectionPanel.Enter();

			this.StopAllRoutines("backdrop");
			this.StartRoutine(Auto.ColorLerp(Backdrop.color, BackdropColor, 0.8f, val => Backdrop.color = val), "backdrop");
		}
	}
}
