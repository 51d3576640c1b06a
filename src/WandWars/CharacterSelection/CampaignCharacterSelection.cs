/*
 * Runs the single-player campaign setup: choose a character, then a difficulty, then continue or
 * reset a saved session, then start. SetState applies the UI for each step once. The Run coroutine
 * polls Back every frame and smoothly scales the controls of the current step. Enter finds the
 * CharacterSelectionBox and subscribes to its events and to InControl device changes, and Exit
 * removes them, so Enter must come before any other call. When DisableDifficultySelection is set,
 * the difficulty step is skipped and Normal is used.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Staple;

namespace WandWars
{
  public class CampaignCharacterSelection : CharacterSelection
  {

    public enum SelectionState
    {
      SelectingCharacter,
      SelectingDifficulty,
      SelectingSession,
      Ready
    }

    public float StageLoadDelay = 0.5f;
    public float ControlTransitionSpeed = 10f;
    public GameObject Thumbs;
    public RectTransformCarousel DifficultyCarousel;
    public Dialog SessionDialog;
    public MenuButton ContinueSessionButton;
    public UnityEvent OnBackWasPressed;
    public bool DisableDifficultySelection;

    [Header("Badges")]
    public GameObject NormalBadge;
    public GameObject LegendaryBadge;

    private bool started;
    private CharacterSelectionBox box;
    private CampaignDifficulty selectedDifficulty;
    private CampaignSession campaignSession;

    public SelectionState State { get; private set; }
    public CharacterSelectionBox CharacterBox { get { return box; } }

    public override void Enter()
    {
      base.Enter();
      // Cached after the first Enter. Each Enter adds handlers that only the matching Exit
      // removes.
      box = box ?? GetComponentInChildren<CharacterSelectionBox>();
      box.SetInputDevice(InControl.InputManager.ActiveDevice);
      box.PressedConfirm += OnPressedConfirm;
      box.OnCharacterChange.AddListener(OnCharacterChange);
      // Keeps the box bound to whichever device gave input most recently.
      InControl.InputManager.OnActiveDeviceChanged += OnActiveDeviceChanged;
      SetState(SelectionState.SelectingCharacter);
      SetCharacterProgressDisplay();
    }

    public override void Exit()
    {
      box.PressedConfirm -= OnPressedConfirm;
      box.OnCharacterChange.RemoveListener(OnCharacterChange);
      InControl.InputManager.OnActiveDeviceChanged -= OnActiveDeviceChanged;
      base.Exit();
    }

    private void OnActiveDeviceChanged(InControl.InputDevice device)
    {
      box.SetInputDevice(device);
    }

    /// <summary>
    /// The character step is handled by the box's PressedConfirm event, so Run only handles Back in
    /// later steps. Back from the session step skips the difficulty step when that step is
    /// disabled. Ready has no branch, and only the control scaling continues.
    /// </summary>
    protected override IEnumerator Run()
    {
      while (true)
      {
        if (State == SelectionState.SelectingCharacter)
        {
          // nothing to do here
        }
        else if (State == SelectionState.SelectingDifficulty)
        {
          if (menuActions.Back.WasPressed)
          {
            OnBackWasPressed.Invoke();
            yield return null; // tiny hack required to ignore menu input when switching states
            SetState(SelectionState.SelectingCharacter);
          }
        }
        else if (State == SelectionState.SelectingSession)
        {
          if (menuActions.Back.WasPressed)
          {
            OnBackWasPressed.Invoke();
            yield return null; // tiny hack required to ignore menu input when switching states
            if (DisableDifficultySelection)
              SetState(SelectionState.SelectingCharacter);
            else
              SetState(SelectionState.SelectingDifficulty);
          }
        }
        UpdateControlsScale();
        yield return null;
      }
    }

    /// <summary>
    /// SetState makes one-off changes. The per-frame scaling in UpdateControlsScale works alongside
    /// it.
    /// </summary>
    public void SetState(SelectionState state)
    {
      State = state;
      if (State == SelectionState.SelectingCharacter)
      {
        // The box accepts input only in this step and is frozen in the difficulty and session
        // steps.
        box.SetState(CharacterSelectionBox.SelectionState.Active);
        DifficultyCarousel.gameObject.SetActive(false);
        SessionDialog.Toggle(false, false);
      }
      else if (State == SelectionState.SelectingDifficulty)
      {
        box.SetState(CharacterSelectionBox.SelectionState.Frozen);
        DifficultyCarousel.gameObject.SetActive(true);
        SessionDialog.Toggle(false, false);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(DifficultyCarousel.gameObject);
      }
      else if (State == SelectionState.SelectingSession)
      {
        // Programmatically selecting the dialog below would otherwise play a button's enter sound.
        MenuButton.DisableNextEnterSound = true;
        box.SetState(CharacterSelectionBox.SelectionState.Frozen);
        DifficultyCarousel.gameObject.SetActive(false);
        // campaignSession must already be set by OnPressedConfirm or SetDifficulty. Continue
        // appears only if the session reached a level past index 0.
        ContinueSessionButton.gameObject.SetActive(campaignSession.LevelIndex > 0);
        SessionDialog.Toggle(true, false);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(SessionDialog.gameObject);
      }
      else if (State == SelectionState.Ready)
      {
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        // Selection is cleared and navigation turned off, so menu input no longer moves focus
        // while the stage loads.
        UnityEngine.EventSystems.EventSystem.current.sendNavigationEvents = false;
      }
    }

    private void OnPressedConfirm(CharacterSelectionBox charBox)
    {
      // Without a difficulty step, Normal is chosen and the session is fetched here, going
      // straight to the session step.
      if (DisableDifficultySelection)
      {
        selectedDifficulty = CampaignDifficulty.Normal;
        campaignSession = Game.Progress.GetCampaignSession(box.SelectedCharacter.ShortName, selectedDifficulty);
        SetState(SelectionState.SelectingSession);
      }
      else
      {
        SetState(SelectionState.SelectingDifficulty);
      }
    }

    private void OnCharacterChange()
    {
      SetCharacterProgressDisplay();
    }

    public void SetDifficulty(int difficulty)
    {
      if (DisableDifficultySelection)
      {
        selectedDifficulty = CampaignDifficulty.Normal;
      }
      else
      {
        // The carousel's int is cast to the enum, so it must match a CampaignDifficulty value.
        selectedDifficulty = (CampaignDifficulty)difficulty;
      }
      campaignSession = Game.Progress.GetCampaignSession(box.SelectedCharacter.ShortName, selectedDifficulty);
      SetState(SelectionState.SelectingSession);
    }

    public void ResetSession()
    {
      campaignSession.Reset();
    }

    public void StartGame()
    {
      // Repeated calls during the delay return here, so the campaign loads only once. With
      // StageLoadDelay 0.5 it loads half a second after the first call.
      if (State == SelectionState.Ready) return;
      SetState(SelectionState.Ready);
      this.ExecuteAfter(StageLoadDelay, () =>
      {
        // A character whose campaign type is neither chapter leaves both flags false.
        GameLobby.WasCampaign = box.SelectedCharacter.CampaignType == CampaignType.ChapterOne;
        GameLobby.WasRetroCampaign = box.SelectedCharacter.CampaignType == CampaignType.ChapterTwo;
        GameLobby.Instance.SetNextState(CampaignDirector.LoadCampaign(box.SelectedCharacter.ShortName, selectedDifficulty, box.Device));
      });
    }

    private void SetCharacterProgressDisplay()
    {
      // Each badge shows if the character has completed that difficulty.
      List<CampaignDifficulty> progress = Game.Progress.CampaignCompletion[box.SelectedCharacter.ShortName].ToList();
      NormalBadge.SetActive(progress.Contains(CampaignDifficulty.Normal));
      LegendaryBadge.SetActive(progress.Contains(CampaignDifficulty.Legendary));
    }

    /// <summary>
    /// Left empty, so focus is set only by SetState.
    /// </summary>
    public override void TrySetSelectedGameObject()
    {

    }

    /// <summary>
    /// Thumbs show in the character step, the carousel in the difficulty step, and the dialog in
    /// the session and Ready steps. Every other control targets zero.
    /// </summary>
    private void UpdateControlsScale()
    {
      Vector3 thumbsScale = Vector3.one;
      Vector3 difficultyScale = Vector3.zero;
      Vector3 sessionScale = Vector3.zero;
      if (State == SelectionState.SelectingSession || State == SelectionState.Ready)
      {
        thumbsScale = Vector3.zero;
        sessionScale = Vector3.one;
      }
      else if (State == SelectionState.SelectingDifficulty)
      {
        thumbsScale = Vector3.zero;
        difficultyScale = Vector3.one;
      }
      SmoothScale(Thumbs.transform, thumbsScale);
      SmoothScale(DifficultyCarousel.transform, difficultyScale);
      SmoothScale(SessionDialog.transform, sessionScale);
    }

    private void SmoothScale(Transform t, Vector3 scale)
    {
      // MoveTowards limits the vector's length change. Going from zero to one covers √3 ≈ 1.73, so
      // at speed 10 it takes about 0.17s in scaled time.
      t.localScale = Vector3.MoveTowards(t.transform.localScale, scale, ControlTransitionSpeed * Time.deltaTime);
    }
  }
}
