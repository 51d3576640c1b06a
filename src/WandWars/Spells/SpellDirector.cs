/*
 * Queues cinematic events and plays them one at a time in a coroutine. Each event freezes GameTime
 * and its listed clocks, runs its callback, then waits out its duration in unscaled time while the
 * game is not paused, and finally restores time. Cutscene events also show a rotated or radial
 * background, tint it, move and zoom the camera, and hide layers from the culling mask. The camera
 * is reset only when the next queued event is not another cutscene. OnBeforeSceneChanged aborts
 * everything and restores time, clocks, culling mask and backgrounds.
 */
namespace WandWars {
  using Staple;
  using Staple.Effects;
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.UI;

  public enum CinematicEventType {
    Cutscene,
    Normal,
    Death,
    Explosion,
    NonCinematicSpell,
    TrialSpellScreenMoment
  }

  public class CinematicEvent {
    public CinematicEventType EventType;
    public Vector3 Location;
    public float Duration;
    public float LookAtDuration;
    public float ZoomAmount;
    public float ZoomInDuration;
    public float ZoomOutDuration;
    public int[] ClockIDsToPause;
    public string SpellName;
    public Color PrimaryColor;
    public Color SecondaryColor;
    public Vector2 Direction;
    public System.Action Callback;
  }

  public class SpellDirector : Singleton<SpellDirector>, IGameComponent {
    public GameObject UltimateBackground;
    public GameObject RadialBackground;
    public SpriteScroller BackgroundScroller;
    public Text SpellNameText;
    public LayerMask LayersToHide;

    public bool IsCinematicEventActive { get { return processEventCoroutine != null; } }
    public CinematicEvent CurrentCinematicEvent { get { return cinematicEvent; } }

    private Queue<CinematicEvent> cinematicEvents = new Queue<CinematicEvent>();
    private Coroutine processEventCoroutine;
    private CinematicEvent cinematicEvent;
    /// <summary>
    /// Culling mask from before the current event hid layers; it is restored when the event ends
    /// and on scene change.
    /// </summary>
    private int savedCameraMask;
    private Vector2 textInitialPos;

    /*
     * 
     *  Unity Functions
     * 
     */

    void Awake() {
      // Remembers the layout position of the name text, then parks the text 1000 units to the left
      // of it.
      textInitialPos = SpellNameText.rectTransform.anchoredPosition;
      SpellNameText.rectTransform.anchoredPosition = new Vector2(textInitialPos.x - 1000, textInitialPos.y);
      UltimateBackground.SetActive(false);
      RadialBackground.SetActive(false);
      SpellNameText.text = string.Empty;
      // Registers for the IGameComponent callbacks, including OnBeforeSceneChanged.
      Game.IGameComponents.Add(this);
    }

    /*
     * 
     *  Public methods
     * 
     */

    public void QueueCinematicEvent(CinematicEvent spellCinematicEvent) {
      cinematicEvents.Enqueue(spellCinematicEvent);
      // A runner is started only if none is active; otherwise the running loop takes the new event
      // from the queue.
      if (processEventCoroutine == null) {
        Coroutine coroutine = StartCoroutine(ProcessEvents());
        // StartCoroutine runs ProcessEvents synchronously up to its first yield. If every queued
        // event finished without yielding, the coroutine has already cleared cinematicEvent, so
        // the handle is stored only while the run is still going.
        if (cinematicEvent != null) {
          processEventCoroutine = coroutine;
        }
      }
    }

    private IEnumerator ProcessEvents() {
      while (cinematicEvents.Count > 0) {
        cinematicEvent = cinematicEvents.Dequeue();
        savedCameraMask = CameraController.CurrentCamera.cullingMask;
        GameObject background = null;
        // Events with a direction use the ultimate background rotated to face that direction;
        // events without one use the radial background.
        if (cinematicEvent.Direction != Vector2.zero) {
          background = UltimateBackground;
        } else {
          background = RadialBackground;
        }

        if (cinematicEvent.EventType == CinematicEventType.Cutscene) {
          background.SetActive(true);
          background.transform.position = cinematicEvent.Location;
          if (cinematicEvent.Direction != Vector2.zero) {
            background.transform.rotation = cinematicEvent.Direction.ToZQuaternion();
          } else {
            background.transform.rotation = Quaternion.identity;
          }
          SetColor(cinematicEvent.PrimaryColor);
          CameraController.Camera.StopShake(false);
          CameraController.Camera.LookAt(cinematicEvent.Location, cinematicEvent.LookAtDuration, 1, EaseType.QuadOut);
          // Scales the base zoom of 20 by the event's amount, so ZoomAmount 0.5 gives 30; after
          // the event the zoom returns to 20.
          CameraController.Camera.Zoom(20 * (1 + cinematicEvent.ZoomAmount), cinematicEvent.ZoomInDuration);
          // Clears the LayersToHide bits from the camera's culling mask.
          CameraController.CurrentCamera.cullingMask &= ~(int)LayersToHide;
        }

        // ClockIDsToPause must not be null. Each listed clock is set to 0 here and back to 1 when
        // the event ends.
        GameTime.TimeScale = 0;
        foreach (var clockID in cinematicEvent.ClockIDsToPause) {
          GameTime.Instance.SetTimeScale(clockID, 0);
        }

        if (cinematicEvent.Callback != null) {
          cinematicEvent.Callback();
        }

        // Counts down the event's own Duration field in unscaled time, so it advances while
        // GameTime is frozen but holds while GameTime is paused. A Duration of 0 or less ends the
        // event without yielding.
        while (cinematicEvent.Duration > 0) {
          if (!GameTime.Instance.Paused) {
            cinematicEvent.Duration -= Time.unscaledDeltaTime;
          }
          yield return null;
        }

        CameraController.CurrentCamera.cullingMask = savedCameraMask;
        background.SetActive(false);
        // Only the next queued event is checked.
        bool nextEventIsUltimate = cinematicEvents.Count > 0 && cinematicEvents.Peek().EventType == CinematicEventType.Cutscene;
        // If the next cinematic event isn't an ultimate, reset the camera
        if (!nextEventIsUltimate) {
          CameraController.Camera.Zoom(20, 0);
          // Only cutscenes send the camera back to the origin and then hold for ZoomOutDuration,
          // counted the same way as the event duration.
          if (cinematicEvent.EventType == CinematicEventType.Cutscene) {
            CameraController.Camera.LookAt(Vector3.zero, 0, 1, EaseType.Linear);
            var duration = cinematicEvent.ZoomOutDuration;
            while (duration > 0) {
              if (!GameTime.Instance.Paused) {
                duration -= Time.unscaledDeltaTime;
              }
              yield return null;
            }
          }
        }

        // Time returns to 1 between events, and the next pass of the loop freezes it again in the
        // same frame because no yield comes in between.
        GameTime.TimeScale = 1;
        foreach (var clockID in cinematicEvent.ClockIDsToPause) {
          GameTime.Instance.SetTimeScale(clockID, 1);
        }
      }
      // Clearing both fields marks the director as idle, so the next QueueCinematicEvent starts a
      // new run.
      processEventCoroutine = null;
      cinematicEvent = null;
    }

    private IEnumerator TextSequence(float duration) {
      var rectTransform = SpellNameText.rectTransform;
      float offset = 120;
      float direction = RandomUtility.Sign();
      Vector2 startPosition = new Vector2(textInitialPos.x + 500 * -direction, textInitialPos.y);
      Vector2 displayPosition = textInitialPos + Vector2.right * offset * -direction;
      yield return StartCoroutine(Auto.Vector2(startPosition, displayPosition, 0.3f, (Vector2 val) => rectTransform.anchoredPosition = val, Ease.QuadOut, () => GameTime.Instance.DeltaTime(1)));
      yield return StartCoroutine(Auto.Vector2(rectTransform.anchoredPosition, new Vector2(displayPosition.x + 50 * direction, displayPosition.y), duration - 0.6f, (Vector2 val) => rectTransform.anchoredPosition = val, Ease.Linear, () => GameTime.Instance.DeltaTime(1)));
      yield return StartCoroutine(Auto.Vector2(rectTransform.anchoredPosition, new Vector2(textInitialPos.x + 1000 * direction, textInitialPos.y), 0.3f, (Vector2 val) => rectTransform.anchoredPosition = val, Ease.Linear, () => GameTime.Instance.DeltaTime(1)));
    }

    private void SetColor(Color color) {
      // The scroller is tinted only while the ultimate background is active, which in
      // ProcessEvents means the event has a direction; the radial sprite is tinted in both cases.
      if (UltimateBackground.activeInHierarchy) {
        BackgroundScroller.SetColor(color);
      }
      var spriteRenderer = RadialBackground.GetComponentInChildren<SpriteRenderer>();
      if (spriteRenderer != null) {
        spriteRenderer.color = color;
      }
    }

    /*
     * 
     *  Interface Implementations
     * 
     */

    GameObject IGameComponent.gameObject { get { return base.gameObject; } }

    public void OnStart() {

    }

    public void OnGameStateChanged(GameState state) {

    }

    public void OnNextStateTransitionStarted(GameState state) {

    }

    public void OnBeforeSceneChanged() {
      // Stops the runner mid-event, so its own restore steps never run; the resets below take
      // their place.
      StopAllCoroutines();
      processEventCoroutine = null;
      cinematicEvent = null;
      cinematicEvents.Clear();
      GameTime.TimeScale = 1;
      // Resets every clock, not only the ones the interrupted event paused.
      for (int i = 0; i < GameTime.NumberOfClocks; i++) {
        GameTime.Instance.SetTimeScale(i, 1);
      }
      if (CameraController.CurrentCamera != null) {
        CameraController.CurrentCamera.cullingMask = savedCameraMask;
      }
      UltimateBackground.SetActive(false);
      RadialBackground.SetActive(false);
    }

    public void OnSceneChanged() {

    }
  }
}
