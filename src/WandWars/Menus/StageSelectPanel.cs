/*
 * Stage picker that fills a carousel with every unlocked stage. Moving through the carousel
 * updates the preview image, border and accent colours. On selection, a "random" entry is resolved
 * to a concrete stage. In the lobby the chosen stage is stored and the next state is created after
 * StageLoadDelay; during a match it becomes the retry stage. Its Run loop ends on Back or once a
 * stage is chosen.
 */
using System.Linq;
using System.Collections;
using Staple;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    public class StageOption : MonoBehaviour
    {
        public Stage Stage;
    }

    public class StageSelectPanel : Panel
    {
        public RectTransformCarousel Carousel;
        public Image StageImage;
        public Image Border;
        public MenuButton StageSelectorPrefab;
        public System.Action StageSelected;
        public System.Action BackPressed;
        public float StageLoadDelay = 0.5f;

        bool stageSelected;
        /// <summary>
        /// Built in the same order as the carousel buttons, so Carousel.CurrentItemIndex indexes it
        /// directly.
        /// </summary>
        Stage[] stages;

        private void Start()
        {
            Carousel.Clear();
            // An unlocked "random" stage entry is kept here as a selectable option.
            stages = Game.GlobalResources.Stages.Where(x => !x.Locked).ToArray();
            for (var i = 0; i < stages.Length; ++i)
            {
                var stage = stages[i];
                var option = Instantiate(StageSelectorPrefab);
                option.ButtonText.text = stage.DisplayName;
                option.OnSelect.AddListener(OnStageSelected);
                option.OnEnter.AddListener(OnStageItemEnter);
                Carousel.Add(option);
            }
            Carousel.SetItemInstantly(Carousel.Buttons[0]);
        }

        /// <summary>
        /// Unlike the base loop, this one stops once a stage is chosen; on Back it raises
        /// BackPressed before Previous.
        /// </summary>
        protected override IEnumerator Run()
        {
            while (!stageSelected)
            {
                if (menuActions.Back.WasPressed)
                {
                    if (BackPressed != null)
                    {
                        BackPressed();
                    }
                    Previous();
                    break;
                }

                yield return null;
            }
        }

        void OnStageItemEnter()
        {
            var stage = stages[Carousel.CurrentItemIndex];
            StageImage.sprite = stage.Image;
            StageImage.SetNativeSize();
            Border.sprite = stage.Border;
            Border.SetNativeSize();
            // The stage colour is applied to the current button's blink and to both arrows.
            Carousel.Buttons[Carousel.CurrentItemIndex].BlinkColor = stage.Color;
            Carousel.ArrowLeft.FlashableImage.color = stage.Color;
            Carousel.ArrowRight.FlashableImage.color = stage.Color;
        }

        void OnStageSelected()
        {
            // A second select after the first is ignored, so the next state is not created twice.
            if (stageSelected)
            {
                return;
            }

            // Navigation is turned off and the selection cleared, so the carousel can't move after
            // the choice.
            UnityEngine.EventSystems.EventSystem.current.sendNavigationEvents = false;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            stageSelected = true;

            var random = "random";
            var stageId = stages[Carousel.CurrentItemIndex].SceneName;
            // The comparison ignores case, so any casing of "random" triggers a random pick.
            if (stageId.ToLower() == random)
            {
                stageId = Stages.GetRandomStage();
            }

            if (Game.State is GameLobby)
            {
                GameLobby.SelectedStage = stageId;
                this.ExecuteAfter(StageLoadDelay, () => GameLobby.Instance.CreateNextState());
            }
            else if (Game.State is MatchBase)
            {
                var matchState = Game.State as MatchBase;
                matchState.SetRetryState(stageId);
            }

            // Recorded so the next GetRandomStage call won't return this stage.
            Stages.LastSelectedStage = stageId;
            if (StageSelected != null)
            {
                StageSelected();
            }
        }
    }
}
