/*
 * One player slot on the selection screen, whose carousel switches between a human player and CPU
 * difficulties. The slot has three states, Hidden, Inactive and Hovered. Each state is a coroutine
 * of the same name that SetState starts by string. EventSystem selection moves the slot to Hovered
 * and deselection moves it back to Inactive. Initialize fills the carousel and binds it to the
 * character box's difficulty setting.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Staple;
using System.Collections;
using System.Collections.Generic;

namespace WandWars
{
  public class BotSelectionModule : MonoBehaviour, ISelectHandler, IDeselectHandler
  {
    /// <summary>
    /// Static and shared by every instance. Only the first Awake creates it and binds the defaults.
    /// </summary>
    private static MenuActions menuActions;
    public CharacterSelectionBox CharacterBox;
    public Text PlayerNumberLabel;
    public Image SelectionOutline;
    public Color HoverColorFrom = Color.white, HoverColorTo = Color.blue;
    public CanvasGroup ControlsCanvasGroup;
    public SimpleCarousel PlayerTypeCarousel;

    [Space]
    public UnityEngine.Events.UnityEvent OnModuleHovered;

    private string playerType;
    private UnityEngine.UI.Selectable selectable;
    private CanvasGroup canvasGroup;

    public enum SelectionState
    {
      Hidden,
      Inactive,
      Hovered
    }

    public SelectionState State { get; private set; }
    public Coroutine SetState(SelectionState state)
    {
      State = state;
      StopAllCoroutines();
      // StartCoroutine(string) looks the method up by name, so each enum member must match a
      // coroutine below. StopAllCoroutines also ends Hovered's endless loop and its scale tween.
      return StartCoroutine(State.ToString());
    }

    void Awake()
    {
      selectable = GetComponent<Selectable>();
      canvasGroup = GetComponent<CanvasGroup>();
      if (menuActions == null)
      {
        menuActions = new MenuActions();
        menuActions.CreateDefaultBindings();
      }
      // Coroutines run at once up to their first yield, so Hidden applies here. It needs
      // selectable and canvasGroup to be fetched first.
      SetState(SelectionState.Hidden);
    }

    private IEnumerator Hidden()
    {
      SelectionOutline.color = Color.clear;
      canvasGroup.alpha = 0f;
      ControlsCanvasGroup.interactable = false;
      selectable.interactable = false;
      PlayerTypeCarousel.Deselect();
      yield break;
    }

    private IEnumerator Inactive()
    {
      SelectionOutline.color = Color.clear;
      canvasGroup.alpha = 1f;
      ControlsCanvasGroup.interactable = false;
      PlayerTypeCarousel.OnDeselect(null);
      // The slot's own selectable is enabled again one frame after the state change, not in the
      // same frame.
      yield return null;
      selectable.interactable = true;
      yield break;
    }

    private IEnumerator Hovered()
    {
      PlayerTypeCarousel.OnSelect(null);
      canvasGroup.alpha = 1f;
      // While hovered the slot itself cannot be selected, and only its inner controls take input.
      selectable.interactable = false;
      ControlsCanvasGroup.interactable = true;
      // Pops to 1.1 and returns linearly to 1 in 0.2s.
      transform.localScale = Vector3.one * 1.1f;
      StartCoroutine(Auto.ScaleTo(transform, Vector3.one, 0.2f, EaseType.Linear));
      // The loop only ends when SetState stops all coroutines. Each frame it waves the outline
      // between the two hover colours.
      while (true)
      {
        SelectionOutline.color = Auto.Wave(0.5f, HoverColorFrom, HoverColorTo);
        yield return null;
      }
    }

    public void Initialize()
    {
      PlayerTypeCarousel.Items.Add(new SimpleCarousel.ListItem() { Label = "Player", Value = -1 });
      // The loop adds difficulties 10, 20 and so on up to 100. Together with "Player" at -1 that
      // makes 11 entries. The setter unboxes to int, so every item Value must be a boxed int.
      for (int i = 1; i < 11; i++)
      {
        int difficulty = i * 10;
        PlayerTypeCarousel.Items.Add(new SimpleCarousel.ListItem() { Label = "CPU " + CharacterSelectionConfig.GetDifficultyString(difficulty), Value = difficulty });
      }

      PlayerTypeCarousel.ValueBindingGetter = () => { return CharacterBox.SelectionConfig.Difficulty; };
      PlayerTypeCarousel.ValueBindingSetter = (object val) => { CharacterBox.SelectionConfig.Difficulty = (int)val; };
    }

    public void OnSelect(BaseEventData eventData)
    {
      // The guard keeps repeated selects from restarting the hover loop or firing OnModuleHovered
      // again.
      if (State != SelectionState.Hovered)
      {
        SetState(SelectionState.Hovered);
        OnModuleHovered.Invoke();
      }
    }

    public void OnDeselect(BaseEventData eventData)
    {
      // Only Hovered falls back to Inactive, so a hidden slot stays hidden.
      if (State == SelectionState.Hovered)
      {
        SetState(SelectionState.Inactive);
      }
    }

    /// <summary>
    /// Stops the transform's routines, sets it to the given scale and eases it back to one in 0.2s.
    /// </summary>
    void RunPopAnimation(Transform t, float scale)
    {
      t.StopAllRoutines();
      t.localScale = Vector3.one * scale;
      t.StartRoutine(Auto.ScaleTo(t, Vector3.one, 0.2f, EaseType.BackOut));
    }
  }
}
