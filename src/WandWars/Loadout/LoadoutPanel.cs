/*
 * Grid menu for picking items into a character's loadout. Awake builds one entry for each unlocked
 * item marked for loadouts, then appends a remove entry and a cinematic-mode entry. Show activates
 * the panel and runs ShowAsync. ShowAsync binds every entry to the character and pre-adds the
 * starting items. It then scales in the backdrop, reveals the entries in turn, and polls
 * navigation, Back and Accept each frame. Both exits hide the entries and the backdrop and
 * deactivate the panel. Only Back calls onBackPressed, while Accept turns off the given actions
 * until the outro ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Staple;

namespace WandWars
{
  public class LoadoutPanel : MonoBehaviour
  {
    public string CharacterName = "referee";
    public RectTransform Container;
    public LoadoutItem ItemPrefab;
    public LoadoutItem RemoveItemPrefab;
    public LoadoutItemCinematicMode SpellCinematicModePrefab;
    public Transform CharacterPosition;
    public Text ItemNameTextField;
    public RectTransform Backdrop;
    public EaseType BackdropEaseType;
    public AudioClip ShowSound;
    public float ShowItemInterval = 0.05f;
    public float BackdropScaleTime = 0.15f;
    private Transform realItemContainer;
    private CanvasGroup canvasGroup;
    private List<LoadoutItem> loadoutItems = new List<LoadoutItem>();

    void Awake()
    {
      canvasGroup = GetComponent<CanvasGroup>();
      // Passed to each Prepare call and deactivated at the end of Awake, so objects placed under
      // it stay inactive.
      realItemContainer = new GameObject("real_item_container").transform;
      realItemContainer.SetParent(Staple.Scene.CurrentScene);
      realItemContainer.localPosition = Vector3.zero;
      // Starts at zero so ShowAsync can grow it.
      Backdrop.localScale = Vector3.zero;

      foreach (KeyValuePair<string, WeightedItem> item in Game.GlobalResources.Items)
      {
        if (item.Value.Locked || !item.Value.AppearsInLoadout) continue;
        LoadoutItem loadoutItem = Instantiate(ItemPrefab) as LoadoutItem;
        loadoutItem.transform.SetParent(Container, false);
        loadoutItem.Prepare(item.Value.Name, item.Value.Prefab, realItemContainer);
        this.loadoutItems.Add(loadoutItem);
        loadoutItem.DisplayNameTextField = this.ItemNameTextField;
        loadoutItem.DisplayName = item.Value.DisplayName;
      }
      // The remove and cinematic entries are always the last two in the list and the grid, so the
      // list is never empty. They start hidden like the others.
      LoadoutItem remove = Instantiate(RemoveItemPrefab) as LoadoutItem;
      remove.transform.SetParent(Container, false);
      remove.DisplayNameTextField = ItemNameTextField;
      remove.Hide();
      this.loadoutItems.Add(remove);

      LoadoutItemCinematicMode cinemode = Instantiate(SpellCinematicModePrefab) as LoadoutItemCinematicMode;
      cinemode.transform.SetParent(Container, false);
      cinemode.DisplayNameTextField = ItemNameTextField;
      cinemode.Hide();
      this.loadoutItems.Add(cinemode);

      realItemContainer.gameObject.SetActive(false);
      ItemNameTextField.text = string.Empty;
    }

    public Coroutine Show(MenuActions actions, LoadoutCharacter loadoutCharacter, Action onBackPressed = null)
    {
      gameObject.SetActive(true);
      return StartCoroutine(ShowAsync(actions, loadoutCharacter, onBackPressed));
    }

    private IEnumerator ShowAsync(MenuActions actions, LoadoutCharacter loadoutCharacter, Action onBackPressed)
    {
      // Every Show rebinds all entries to this character's controller and loadout and clears their
      // highlight. Entries that match a starting item ID are added at once.
      for (int i = 0; i < loadoutItems.Count; i++)
      {
        LoadoutItem item = loadoutItems[i];
        item.PlayerController = loadoutCharacter.PlayerController;
        item.Loadout = loadoutCharacter.CurrentLoadout;
        item.Unhighlight();
        foreach (int itemID in loadoutCharacter.StartingItems)
        {
          if (item.Matches(itemID))
            item.AddToLoadoutInstantly();
        }
      }

      if (ShowSound != null) AudioManager.Instance.Source.PlayOneShot(ShowSound, 1f);
      yield return Ease.ScaleTo(Backdrop, Vector3.one, BackdropScaleTime, Ease.FromType(BackdropEaseType));
      // The callback indexes loadoutItems[i], so i must stay below Count. Each entry is revealed
      // ShowItemInterval after the one before.
      yield return StartCoroutine(Staple.MonoBehaviourExtensions.ExecutePeriodically(this, ShowItemInterval, loadoutItems.Count, (int i) =>
      {
        loadoutItems[i].Show();
      }));

      int currentIndex = 0;
      // Index 0 is always valid because of the two entries appended in Awake.
      loadoutItems[0].Highlight(false);
      while (true)
      {
        bool select = actions.Accept.WasPressed;
        bool back = actions.Back.WasPressed;
        Move.XAxisMenuItem(actions.MenuX, loadoutItems, ref currentIndex);
        // The grid's constraintCount is passed as the stride for vertical moves between rows.
        Move.YAxisMenuItem(actions.MenuY, loadoutItems, ref currentIndex, Container.GetComponent<GridLayoutGroup>().constraintCount);
        if (back)
        {
          yield return StartCoroutine(Staple.MonoBehaviourExtensions.ExecutePeriodically(this, ShowItemInterval, loadoutItems.Count, (int i) =>
          {
            loadoutItems[i].Hide();
          }));
          yield return Ease.ScaleTo(Backdrop, Vector3.zero, BackdropScaleTime, Ease.FromType(BackdropEaseType));
          // After the backdrop ease, waits one more BackdropScaleTime in unscaled time before the
          // panel is deactivated.
          float ti = 0f;
          while (ti < BackdropScaleTime)
          {
            ti += Time.unscaledDeltaTime;
            yield return null;
          }
          gameObject.SetActive(false);
          if (onBackPressed != null)
            onBackPressed();
          yield break;
        }

        if (select)
        {
          loadoutItems[currentIndex].Select();
          // Input on the entries and the actions is shut off before the outro, so no further
          // selection or Back can happen during it.
          foreach (LoadoutItem item in loadoutItems) item.DisableInput(true);
          actions.Enabled = false;

          yield return StartCoroutine(Staple.MonoBehaviourExtensions.ExecutePeriodically(this, ShowItemInterval, loadoutItems.Count, (int i) =>
          {
            loadoutItems[i].Hide();
          }));
          yield return Ease.ScaleTo(Backdrop, Vector3.zero, BackdropScaleTime, Ease.FromType(BackdropEaseType));

          float t = 0f;
          while (t < BackdropScaleTime)
          {
            t += Time.unscaledDeltaTime;
            yield return null;
          }

          gameObject.SetActive(false);
          // Only the actions are turned back on. onBackPressed is not called on this path.
          actions.Enabled = true;
          yield break;
        }

        // Exactly one entry, the current index, is highlighted each frame.
        for (int i = 0; i < loadoutItems.Count; i++)
        {
          LoadoutItem item = loadoutItems[i];
          if (i == currentIndex) item.Highlight();
          else item.Unhighlight();
        }

        yield return null;
      }
    }

  }
}
