/*
 * Builds and plays the pre-match versus screen. Prepare fills in the level name, mode, match
 * length, banner and medals from a match. It then creates one portrait per player, with "vs"
 * separators between sides, records each element's target scale and shrinks it to zero. Show runs
 * a coroutine that fades the canvas in, unrolls the banner, reveals the texts, grows each recorded
 * element back with a sound, and finally destroys the screen, so Prepare must come first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Staple;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace WandWars
{
    public class VersusScreen : MonoBehaviour
    {
        public Text LevelName;

        public Text ModeName;

        public Text MatchLength;

        public Image BannerImage;

        public Image DifficultyMedal;

        public Image ModeMedal;

        public RectTransform Container;

        public GameObject SpritePrefab;

        public GameObject VsPrefab;

        public EaseType BannerUnravelEaseType;

        public float BannerUnravelDuration = 0.5f;

        public EaseType EaseType;

        public float ScaleInInterval = 0.3f;

        public float ScaleInDuration = 0.9f;

        public TransformMover OutAnimation;

        public AudioMixerGroup MixerGroup;

        public Sprite[] BannerSprites;

        public AudioClip ScaleInSound;

        public AudioClip BannerSound;

        public AudioClip EndSound;

        private CanvasGroup canvasGroup;

        public float WaitTime = 0.5f;

        /// <summary>
        /// Maps each spawned portrait or separator to the scale it grows back to. Prepare fills it
        /// and ShowAsync animates every entry.
        /// </summary>
        private Dictionary<Transform, Vector3> animationTransforms = new Dictionary<Transform, Vector3>();

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            BannerImage.enabled = false;
        }

        public void Prepare(MatchBase match)
        {
            Stage stage = null;
            string levelName = string.Empty;

            // Stages are looked up by lower-cased scene name. With no match, the name stays empty
            // and stage stays null, which later sends the banner colour to a team or player.
            if (Game.GlobalResources.StagesBySceneName.TryGetValue(match.LevelName.ToLower(), out stage))
            {
                levelName = stage.DisplayName;
            }

            // Any Eggnarok mode replaces the stage's display name with a fixed label.
            if (match.Config.MatchType.IsPartOfEggnarok())
            {
                levelName = "Eggnarok";
            }


            if (stage != null)
            {
                LevelName.color = stage.Color;
                ModeName.color = stage.Color;
                MatchLength.color = stage.Color;
            }

            LevelName.text = levelName;

            // The suffix depends on the mode family, so ScoreLimit 5 in a goal mode reads "5
            // goals". A type in none of the three families leaves the text as it was.
            if (match.Config.MatchType.IsGoalBased())
            {
                MatchLength.text = match.Config.ScoreLimit + " goals";
            }
            else if (match.Config.MatchType.IsRoundBased())
            {
                MatchLength.text = match.Config.ScoreLimit + " points";
            }
            else if (match.Config.MatchType.IsOutBased())
            {
                MatchLength.text = match.Config.ScoreLimit + " hits";
            }

            ModeName.text = match.Config.MatchType.ToHumanName();

            BannerImage.sprite = BannerSprites.PickRandom();

            // The banner takes the stage colour when a stage is known. Otherwise it takes a random
            // team's colour in team modes, or a random player's colour.
            if (stage != null)
            {
                BannerImage.color = stage.Color;
            }
            else if (match.Config.MatchType.IsTeam())
            {
                BannerImage.color = match.Teams.PickRandom().Color;
            }
            else
            {
                BannerImage.color = match.Players.PickRandom().Color;
            }

            // Only campaign matches show a difficulty badge, Legendary or normal, and other
            // matches hide it.
            if (match.Config.IsCampaign)
            {
                if (CampaignDirector.Session.CampaignDifficulty == CampaignDifficulty.Legendary)
                {

                    DifficultyMedal.sprite = Game.GlobalResources.BadgeLegendary;
                }
                else
                {
                    DifficultyMedal.sprite = Game.GlobalResources.BadgeNormal;
                }
            }
            else
            {
                DifficultyMedal.gameObject.SetActive(false);
            }

            // Exact types are checked before the Eggnarok family, and any type not listed hides
            // the mode medal.
            if (match.Config.MatchType == MatchType.Deathmatch)
            {
                ModeMedal.sprite = Game.GlobalResources.BadgeArcaneArena;
            }
            else if (match.Config.MatchType == MatchType.TeamDeathmatch)
            {
                ModeMedal.sprite = Game.GlobalResources.BadgeTeamArena;
            }
            else if (match.Config.MatchType == MatchType.Merlinball)
            {
                ModeMedal.sprite = Game.GlobalResources.BadgeMerlinball;
            }
            else if (match.Config.MatchType == MatchType.Hexout)
            {
                ModeMedal.sprite = Game.GlobalResources.BadgeHexout;
            }
            else if (match.Config.MatchType == MatchType.TeamHexout)
            {
                ModeMedal.sprite = Game.GlobalResources.BadgeTeamHexout;
            }
            else if (match.Config.MatchType.IsPartOfEggnarok())
            {
                ModeMedal.sprite = Game.GlobalResources.BadgeEggnarok;
            }
            else
            {
                ModeMedal.gameObject.SetActive(false);
            }

            // Removes elements from any earlier layout before building the new one.
            Container.DestroyChildren();
            var players = match.Players.ToArray();

            if (match.Config.MatchType.IsTeam())
            {
                // Sorting by team index puts teammates next to each other, so separators fall only
                // where the team changes.
                players = players.OrderBy(x => x.Team.Index).ToArray();
            }
            for (int i = 0; i < players.Length; i++)
            {
                Player player = players[i];
                var inverse = false;

                if (i > 0)
                {
                    // A separator goes before each player after the first in free-for-all modes,
                    // and only at a team change in team modes. Teams 0, 0, 1, 1 give the layout A
                    // B vs C D.
                    var newTeam = !match.Config.MatchType.IsTeam() || players[i - 1].Team.Index != player.Team.Index;
                    if (newTeam)
                    {
                        var vs = Instantiate(VsPrefab);
                        vs.transform.SetParent(Container, false);
                        animationTransforms.Add(vs.transform, vs.transform.localScale);
                        vs.transform.localScale = Vector3.zero;
                    }

                    // A player who opens a new team in a team mode is mirrored. Everyone else is
                    // mirrored when in the second half: with 4 players indices 2 and 3, and with 3
                    // players only index 2. Index 0 is never mirrored.
                    if ((newTeam && match.Config.MatchType.IsTeam()))
                    {
                        inverse = true;
                    }
                    else
                    {
                        inverse = i >= players.Length / 2f;
                    }

                }

                var portrait = Instantiate(SpritePrefab);
                portrait.transform.SetParent(Container, false);
                portrait.transform.localScale = inverse ? new Vector3(-1f, 1f, 1f) : Vector3.one;
                portrait.GetComponentInChildren<Image>().sprite = player.HUDPortrait;
                var text = portrait.GetComponentInChildren<Text>();
                // Bot difficulty is shown only outside the campaign, and the label is empty for
                // humans.
                text.text = !match.Config.IsCampaign && player.IsBot ? player.BotDifficultyName : string.Empty;
                // Flipping the label again inside a mirrored portrait makes it read the right way
                // round.
                text.transform.localScale = inverse ? new Vector3(-1f, 1f, 1f) : Vector3.one;

                // The scale is stored after any mirroring and before it is zeroed, so the scale-in
                // restores the facing too.
                animationTransforms.Add(portrait.transform, portrait.transform.localScale);
                portrait.transform.localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// Returns the coroutine so callers can yield on the whole sequence.
        /// </summary>
        public Coroutine Show()
        {
            return StartCoroutine(ShowAsync());
        }

        private IEnumerator ShowAsync()
        {
            // The banner starts at zero width and 100 high, and the texts are sent to their hidden
            // state before the canvas fades in.
            BannerImage.rectTransform.sizeDelta = new Vector2(0f, 100f);
            LevelName.GetComponent<Animator>().SetTrigger("Hide");
            ModeName.GetComponent<Animator>().SetTrigger("Hide");
            MatchLength.GetComponent<Animator>().SetTrigger("Hide");
            // Fades the canvas alpha from 0 to 1 over BannerUnravelDuration.
            yield return StartCoroutine(MiscHelper.DoAlphaFader(0f, 1f, BannerUnravelDuration, delegate(float val)
            {
                canvasGroup.alpha = val;
            }));
            AudioManager.Instance.Source.PlayOneShot(BannerSound);
            // Widens the banner from zero to the full screen width at a fixed height of 100.
            yield return StartCoroutine(MiscHelper.DoSizeFader(new Vector2(0f, 100f), new Vector2(Screen.width, 100f), BannerUnravelDuration, delegate(Vector2 val)
            {
                BannerImage.rectTransform.sizeDelta = val;
            }));
            LevelName.GetComponent<Animator>().SetTrigger("Show");
            ModeName.GetComponent<Animator>().SetTrigger("Show");
            MatchLength.GetComponent<Animator>().SetTrigger("Show");

            yield return StartCoroutine(WaitRoutines.WaitForSecondsRealtime(WaitTime));

            foreach (var animationTransform in animationTransforms)
            {
                // Each element grows from zero back to its recorded scale over ScaleInDuration,
                // and each start plays a sound.
                StartCoroutine(animationTransform.Key.TransformToPoint(animationTransform.Value, ScaleInDuration, EaseType, Vector3.zero, true));
                AudioManager.Instance.Source.PlayOneShot(ScaleInSound);


                // The wait between elements happens only when the scale-in outlasts the interval
                // by more than 0.1 s. With 0.9 and 0.3 the difference is 0.6, so elements start
                // 0.3 s apart; otherwise all start in the same frame.
                var r = ScaleInDuration - ScaleInInterval;
                if (r > 0.1f)
                {
                    yield return StartCoroutine(WaitRoutines.WaitForSecondsRealtime(ScaleInInterval));
                }
            }

            // Takes the screen's second child as a RectTransform and centres it on its anchor with
            // a middle pivot.
            var rect = transform.GetChild(1).GetComponent<RectTransform>();
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(0f, 0f);

            // Holds the finished screen for two seconds before destroying the whole object.
            yield return StartCoroutine(WaitRoutines.WaitForSecondsRealtime(2f));

            Destroy(gameObject);
        }
    }
}
