/*
 * Shows a score provider's score as a row of pip images, with optional number text, a portrait and
 * tinted sprites, and slides the panel on and off screen. SetScoreProvider must run first. It
 * caches the current score and builds one pip per point of Score.Max. When LiveUpdate is set, it
 * also subscribes to score changes, and OnDestroy unsubscribes under the same condition.
 * IncrementScore compares the provider's value with the cached currentScore and grows or shrinks
 * pips one at a time, timed by the HUD clock. SavePositionAndSetOffscreen must be called before
 * Show or Hide, because both slide between the saved on-screen position and a point one
 * parent-height below it.
 */
using System.Collections;
using System.Collections.Generic;
using Staple;
using Staple.Effects;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace WandWars
{
    public class HUDModule : MonoBehaviour
    {
        /// <summary>
        /// When true, SetScoreProvider hooks PropertyChanged so every score change animates by
        /// itself; otherwise callers must call IncrementScore.
        /// </summary>
        public bool LiveUpdate = false;
        public Image Portrait;
        public GameObject LivesIcon;
        public GameObject KillsIcon;
        public Text ScoreText;
        public RectTransform ScoreContainer;
        public Image ScoreItemPrefab;
        public Image ScoreItemPrefabCoin;
        [Space(10)]
        public Graphic[] SpritesToColor;
        public AudioClip ShowSound;
        public AudioClip HideSound;
        public AudioMixerGroup MixerGroup;

        private IScoreProvider scoreProvider;
        /// <summary>
        /// The score value last drawn; IncrementScore animates only the difference between this and
        /// the provider's value.
        /// </summary>
        private int currentScore;
        private AudioSource audioSource;
        private RectTransform rectTransform;
        /// <summary>
        /// Captured once in Awake, so the team offset is applied to the original position and does
        /// not build up over repeated SetScoreProvider calls.
        /// </summary>
        private Vector2 portraitPos;
        /// <summary>
        /// On-screen anchored position saved by SavePositionAndSetOffscreen; Show and Hide slide to
        /// and from it.
        /// </summary>
        private Vector2 startingPos;
        private Vector3 soundPos;

        /// <summary>
        /// Pip i stands for point i+1. Each pip's first child is the part that gets scaled.
        /// </summary>
        private readonly List<Image> scoreItems = new List<Image>();

        private void Awake()
        {
            audioSource = GetComponent<AudioSource>();

            if (Portrait != null)
                portraitPos = Portrait.rectTransform.anchoredPosition;
            rectTransform = transform as RectTransform;

            if (ScoreText != null)
            {
                // Moving the text to the parent means it no longer follows this panel's
                // anchored-position slides.
                ScoreText.transform.SetParent(transform.parent);
                ScoreText.text = string.Empty;
            }
        }

        private void OnDestroy()
        {
            if (LiveUpdate && scoreProvider != null)
            {
                scoreProvider.Score.PropertyChanged -= Score_PropertyChanged;
            }
        }

        public void SetScoreProvider(IScoreProvider scoreProvider, Image scoreItemPrefab = null,
                                     bool useScoreProviderColor = true)
        {
            // Cached before subscribing, so the first change animates from this value.
            currentScore = scoreProvider.Score.Value;
            this.scoreProvider = scoreProvider;
            if (LiveUpdate)
                scoreProvider.Score.PropertyChanged += Score_PropertyChanged;

            if (Portrait != null)
            {
                Portrait.sprite = scoreProvider.HUDPortrait;
                Portrait.SetNativeSize();
                // Team portraits sit 5 left and 12 down from the position saved in Awake.
                if (scoreProvider is Team)
                    Portrait.rectTransform.anchoredPosition = portraitPos + new Vector2(-5, -12);
                else
                    Portrait.rectTransform.anchoredPosition = portraitPos;
            }

            scoreItems.Clear();
            // Old pips are destroyed, so calling this again rebuilds the row for the new provider.
            ScoreContainer.DestroyChildren();

            for (int i = 0; i < scoreProvider.Score.Max; i++)
            {
                var prefab = scoreItemPrefab != null ? scoreItemPrefab : ScoreItemPrefab;
                var scoreItem = ScoreContainer.InstantiateAndParent(prefab);
                if (useScoreProviderColor)
                {
                    scoreItem.transform.GetChild(0).GetComponent<Image>().color = scoreProvider.Color;
                }

                // Points not yet scored start hidden. Example: Max 5, Value 2 shows pips 0 and 1
                // and zero-scales 2 to 4.
                if (i > scoreProvider.Score.Value - 1)
                    scoreItem.transform.GetChild(0).localScale = Vector3.zero;
                else
                    scoreItem.transform.GetChild(0).localScale = Vector3.one;

                scoreItems.Add(scoreItem);
            }

            foreach (var sprite in SpritesToColor)
            {
                sprite.color = scoreProvider.Color;
            }

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Both arguments are ignored; the new value is read from the provider itself.
        /// </summary>
        private void Score_PropertyChanged(string arg1, int arg2)
        {
            IncrementScore();
        }

        /// <summary>
        /// Returns the Coroutine so a caller can yield until the pips and the final pause finish.
        /// </summary>
        public Coroutine IncrementScore()
        {
            return StartCoroutine(IncrementScoreAsync());
        }

        private IEnumerator IncrementScoreAsync()
        {
            // diff must be taken before currentScore is overwritten below.
            var diff = scoreProvider.Score.Value - currentScore;
            var previousCurrentScore = currentScore;

            if (ScoreText != null)
            {
                ScoreText.text = scoreProvider.Score.Value.ToString();
            }

            currentScore = scoreProvider.Score.Value;
            // Animation
            if (diff > 0)
            {
                // Grows pips from the old score up to the new one, capped at the pip count.
                // Example: 1 to 3 grows pips 1 and 2. The i < 0 skip covers a negative old score.
                for (int i = previousCurrentScore; i < Mathf.Min(currentScore, scoreItems.Count); i++)
                {
                    if (i < 0) continue;
                    var item = scoreItems[i];
                    var t = item.transform.GetChild(0);
                    t.transform.localScale = Vector3.zero;

                    if (audioSource != null)
                    {
                        // Pitch comes from the old score, so every pip in one run shares it.
                        // Example: Max 4 and old score 2 gives t 0.5, so pitch 1.05.
                        audioSource.pitch = Mathf.Lerp(.8f, 1.3f, (float)previousCurrentScore / scoreProvider.Score.Max);
                        audioSource.Play();
                    }

                    item.GetComponentInChildren<SimpleImageAnimation>().Play();

                    // Stops any shrink still running on this pip so two scale routines don't
                    // fight.
                    t.StopAllRoutines("scale");
                    // Yielding on the elastic grow, then 0.3 s, makes the pips appear one after
                    // another.
                    yield return t.StartRoutine("scale",
                        Auto.ScaleTo(t, Vector3.one, 0.6f, Ease.ElasticOut, GetTime)
                    );

                    yield return new WaitForSeconds(0.3f);
                }

                yield return new WaitForSeconds(0.6f);
            }
            else if (diff < 0)
            {
                // Counts down from the old top pip to the new score, floored at 0. Example: 3 to 1
                // shrinks pips 2 and then 1.
                for (int i = previousCurrentScore - 1; i >= Mathf.Max(currentScore, 0); i--)
                {
                    var item = scoreItems[i];
                    var t = item.transform.GetChild(0);

                    t.StopAllRoutines("scale");
                    if (Mathf.Abs(diff) < 1)
                    {
                        t.StopAllRoutines("scale");
                        yield return t.StartRoutine("scale",
                            Auto.ScaleTo(t, Vector3.zero, 0.4f, Ease.BackIn, GetTime)
                        );
                        yield return new WaitForSeconds(0.3f);
                    }
                    else
                    {
                        // Here the shrink is started without waiting, so all affected pips shrink
                        // together.
                        t.StartRoutine("scale",
                            Auto.ScaleTo(t, Vector3.zero, 0.4f, Ease.BackIn, GetTime)
                        );
                    }
                }

                // Final pause so a caller yielding the Coroutine waits until the pips settle.
                yield return new WaitForSeconds(0.6f);
            }
        }

        public void SavePositionAndSetOffscreen()
        {
            soundPos = transform.position;
            startingPos = rectTransform.anchoredPosition;
            // Drops the panel by its parent's full height, which places it just below the parent's
            // bounds.
            rectTransform.anchoredPosition = startingPos - new Vector2(0,
                ((RectTransform)rectTransform.parent).rect.height);
        }

        public IEnumerator Show()
        {

            SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(ShowSound, this.soundPos, 1f, 1f, true, MixerGroup);
            // Scale is reset in case something else shrank the panel.
            transform.localScale = Vector3.one;

            var start = startingPos - new Vector2(0,
                            ((RectTransform)rectTransform.parent).rect.height);

            // Slides up over 0.25 s with SineOut. Hide reverses the path with QuadIn.
            yield return StartCoroutine(Auto.Vector2(start, startingPos, 0.25f,
                val => rectTransform.anchoredPosition = val,
                EaseType.SineOut));
        }

        public IEnumerator Hide()
        {
            SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(HideSound, soundPos, 1f, 1f, true, MixerGroup);

            var end = startingPos - new Vector2(0,
                          ((RectTransform)rectTransform.parent).rect.height);

            yield return StartCoroutine(Auto.Vector2(startingPos, end, 0.25f,
                val => rectTransform.anchoredPosition = val,
                EaseType.QuadIn));
        }

        /// <summary>
        /// Pip tweens advance by the HUD clock's delta from GameTime rather than Time.deltaTime.
        /// </summary>
        private float GetTime()
        {
            return SingletonBehaviour<GameTime>.Instance.DeltaTime(TimeClock.HUD);
        }
    }
}
