/*
 * Relays EventSystem events to the MenuButton on the same object: gaining selection calls Enter,
 * submit calls Select, and losing selection calls Exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(MenuButton), typeof(Selectable))]
public class MenuButtonUIHelper : MonoBehaviour, ISubmitHandler, ISelectHandler, IDeselectHandler
{
  private MenuButton menuButton;

  void Awake()
  {
    // RequireComponent makes sure this MenuButton exists.
    menuButton = GetComponent<MenuButton>();
  }

  public void OnSelect(BaseEventData eventData)
  {
    menuButton.Enter();
  }

  public void OnSubmit(BaseEventData eventData)
  {
    menuButton.Select();
  }

  public void OnDeselect(BaseEventData eventData)
  {
    menuButton.Exit();
  }
}
