/*
 * Animates a menu entry and plays its sound as it gains focus, is chosen or loses focus. Enter
 * plays the sound, pops the label and makes it blink. Select bounces the label and the optional
 * image. Exit stops those animations and resets the label. Every label animation is started under
 * the "enter" tag, so each new action first stops what the previous one left running.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Staple;
using System.Collections;

public class MenuButton : MonoBehaviour
{
  public Text ButtonText;
  public Image ButtonImage;
  public EaseType EaseType;
  /// <summary>
  /// Second colour of the blink started by Highlight; it alternates with white.
  /// </summary>
  public Color BlinkColor = Color.red;
  public Vector3 ScaleTo = new Vector3(1.2f, 1.1f, 0f);
  public float ScaleDuration = .2f;
  public UnityEvent OnSelect, OnEnter, OnExit;
  public AudioClip EnterSound;

  public object Value { get; set; }
  /// <summary>
  /// Static, so it is shared by every button. Enter clears it the next time any button with an
  /// EnterSound gains focus, and that Enter plays no sound.
  /// </summary>
  public static bool DisableNextEnterSound { get; set; }

  public void Select()
  {
    OnSelect.Invoke();
    // StartCoroutine fails on inactive objects, so the label animation runs only while the button
    // is active in the hierarchy.
    this.StopAllRoutines("enter");
    if (ButtonText != null && gameObject.activeInHierarchy)
      this.StartRoutine(SelectAsync(), "enter");
    if (ButtonImage != null)
    {
      // The image jumps to half size and springs back to full size over 0.6s.
      ButtonImage.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
      this.StartRoutine(Auto.ScaleTo(ButtonImage.transform, Vector3.one, 0.6f, Ease.ElasticOut, GetTime), "enter");
    }
  }

  /// <summary>
  /// With ScaleDuration 0.2 the label grows to ScaleTo×1.05, which is (1.26, 1.155, 0), over 0.1s.
  /// It then shakes for 0.2s under the "default" tag, so Exit does not stop the shake. After a 0.1s
  /// wait it returns to (1,1,1) in 0.1s.
  /// </summary>
  private IEnumerator SelectAsync()
  {
    transform.localScale = Vector3.one;
    yield return this.StartRoutine(Auto.ScaleTo(ButtonText.transform, ScaleTo * 1.05f, ScaleDuration * 0.5f, Ease.FromType(EaseType), GetTime), "enter");
    this.StartRoutine(Auto.Shake(ButtonText.transform, 2f, ScaleDuration), "default");
    yield return new WaitForSeconds(ScaleDuration * 0.5f);
    yield return this.StartRoutine(Auto.ScaleTo(ButtonText.transform, Vector3.one, ScaleDuration * 0.5f, Ease.BackOut, GetTime), "enter");
  }

  public void Enter()
  {
    OnEnter.Invoke();
    if (EnterSound != null)
    {
      if (DisableNextEnterSound)
      {
        DisableNextEnterSound = false;
      }
      else
      {
        GetComponent<AudioSource>().PlayOneShot(EnterSound);
      }
    }
    if (ButtonText != null && gameObject.activeInHierarchy)
    {
      this.StopAllRoutines("enter");
      this.StartRoutine(EnterAsync(), "enter");
      Highlight();
    }
  }

  public void Highlight()
  {
    if (ButtonText != null && gameObject.activeInHierarchy)
    {
      this.StartRoutine(Staple.Effects.RendererRoutines.BlinkColorRoutine(ButtonText.canvasRenderer, 0.5f, Color.white, BlinkColor), "enter");
    }
  }

  /// <summary>
  /// With ScaleDuration 0.2 the label grows to ScaleTo in 0.1s, then eases back to (1,1,1) in 0.2s.
  /// </summary>
  private IEnumerator EnterAsync()
  {
    yield return this.StartRoutine(Auto.ScaleTo(ButtonText.transform, ScaleTo, ScaleDuration * 0.5f, Ease.FromType(EaseType), GetTime), "enter");
    yield return this.StartRoutine(Auto.ScaleTo(ButtonText.transform, Vector3.one, ScaleDuration, Ease.FromType(EaseType), GetTime), "enter");
  }

  public void Exit()
  {
    OnExit.Invoke();
    this.StopAllRoutines("enter");
    // Undoes any blink colour or scale that the stopped routines left behind.
    if (ButtonText != null)
    {
      ButtonText.canvasRenderer.SetColor(Color.white);
      ButtonText.transform.localScale = Vector3.one;
    }
  }

  /// <summary>
  /// Disabling an object stops its coroutines, which can leave a tween half done. These scales are
  /// reset when the button is shown again.
  /// </summary>
  void OnEnable()
  {
    transform.localScale = Vector3.one;
    if (ButtonImage != null) ButtonImage.transform.localScale = Vector3.one;
  }

  /// <summary>
  /// The animations use this frame delta. It is unscaled, so it ignores Time.timeScale.
  /// </summary>
  private float GetTime()
  {
    return Time.unscaledDeltaTime;
  }
}
