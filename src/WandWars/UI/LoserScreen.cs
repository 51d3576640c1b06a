/*
 * End-of-run screen that shows the trial number, a typed-out score, a menu dialog and an optional
 * leaderboard browser. Update fades the screen toward Enabled. Show runs ShowAsync, which needs
 * SetPlayers first, because the button icons follow the first player's device. It loops until an
 * option added by AddMenuOption with exitScoreScreen is chosen. If leaderboards are available,
 * Action3 opens the browser, and the screen returns to Active when the browser disables itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;

namespace WandWars
{
  public class LoserScreen : MonoBehaviour
  {
    public Image CharacterPortrait;
    public Image CharacterPortraitFrame;
    public Text Points;
    public Text TrialNumber;
    public GameObject NewHighScoreMessage;
    public Dialog MenuDialog;
    public MenuButton LeaderboardsButton;
    public UIDeviceButton[] Buttons;
    public float AppearanceSpeed = 7f;
    public bool Enabled;
    public LoserScreenState State;

    private Player[] players;
    private CanvasGroup canvasGroup;
    private bool proceed;
    private MenuActions menuActions;
    private LeaderboardBrowser leaderboardDisplay;

    void Awake()
    {
      canvasGroup = GetComponent<CanvasGroup>();
      canvasGroup.alpha = 0f;
      menuActions = new MenuActions();
      menuActions.CreateDefaultBindings();
    }

    void OnDestroy()
    {
      // Frees the actions that Awake created.
      menuActions.Destroy();
    }

    void Update()
    {
      // With AppearanceSpeed 7 a full fade takes about 1/7 second of scaled time.
      canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, Enabled ? 1f : 0f, Time.deltaTime * AppearanceSpeed);
    }

    public void SetPlayers(Player[] players)
    {
      this.players = players;
    }

    public Coroutine Show(WWRank rank, bool isNewHighScore)
    {
      return StartCoroutine(ShowAsync(rank, isNewHighScore));
    }

    private IEnumerator ShowAsync(WWRank rank, bool isNewHighScore)
    {
      // players must be set and non-empty.
      foreach (UIDeviceButton button in Buttons) button.SetInputDevice(players[0].InputDevice);
      Enabled = true;
      MenuDialog.Toggle(true, false);
      LeaderboardsButton.gameObject.SetActive(false);
      Points.text = string.Empty;
      TrialNumber.text = rank.TrialNumber.ToString();
      NewHighScoreMessage.SetActive(isNewHighScore);
      LeaderboardsButton.gameObject.SetActive(Game.LeaderboardAvailable);
      // Types 0.05s per character of scaled time, so a score of 12345 takes 0.25s.
      yield return StartCoroutine(PrintText(Points, rank.Score.ToString()));
      if (Game.LeaderboardAvailable)
      {
        leaderboardDisplay = Staple.Scene.InstantiateInScene<LeaderboardBrowser>(Game.GlobalResources.LeaderboardBrowserPrefab);
        leaderboardDisplay.Enabled = false;
        leaderboardDisplay.NewHighScoreMessage.SetActive(isNewHighScore);
        LeaderboardsButton.gameObject.SetActive(true);
      }
      // The only exit is proceed, which the menu options set.
      while (!proceed)
      {
        if (Game.LeaderboardAvailable)
        {
          if (State == LoserScreenState.Active)
          {
            if (menuActions.Action3.WasPressed)
            {
              SetState(LoserScreenState.ShowingLeaderboards);
            }
          }
          else if (State == LoserScreenState.ShowingLeaderboards)
          {
            // When the browser turns itself off, the dialog reopens and the leaderboards button is
            // selected again.
            if (!leaderboardDisplay.Enabled)
            {
              SetState(LoserScreenState.Active);
            }
          }
        }
        yield return null;
      }
      // After leaving, navigation is off and nothing is selected.
      EventSystem.current.sendNavigationEvents = false;
      EventSystem.current.SetSelectedGameObject(null);
    }

    private void SetState(LoserScreenState state)
    {
      State = state;
      if (State == LoserScreenState.Active)
      {
        MenuDialog.Toggle(true, false);
        LeaderboardsButton.gameObject.SetActive(Game.LeaderboardAvailable);
        LeaderboardsButton.Select();
      }
      else if (State == LoserScreenState.ShowingLeaderboards)
      {
        MenuDialog.Toggle(false, false);
        LeaderboardsButton.gameObject.SetActive(false);
        if (leaderboardDisplay != null)
        {
          leaderboardDisplay.Show();
        }
      }
    }

    private IEnumerator PrintText(Text text, string s)
    {
      text.text = string.Empty;
      foreach (char c in s)
      {
        text.text += c;
        yield return new WaitForSeconds(0.05f);
      }
    }

    public void AddMenuOption(string optionText, UnityAction action = null, bool exitScoreScreen = true)
    {
      MenuButton button = MenuDialog.AddOption(optionText, action);
      // The button's OnSelect sets proceed, and ShowAsync's loop ends on its next frame check.
      if (exitScoreScreen) button.OnSelect.AddListener(() => proceed = true);
    }

    public enum LoserScreenState
    {
      Active,
      ShowingLeaderboards
    }
  }
}
