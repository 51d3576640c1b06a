/*
 * Shows a player's score as text on an image and animates a pop each time the score changes.
 * Assigning Score moves the change handler from the old score object to the new one and redraws at
 * once. OnDestroy assigns null, so the handler is unhooked from an object that may outlive this
 * component. A zero-or-less score can be shown as a separate sprite with no text when ShowXAt0 is
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    public class PlayerScoreDisplay : MonoBehaviour
    {
        public Text Text;
        public Sprite ZeroScoreSprite;
        public ImageUVAnimator ShineComponent;
        private FractionInt _score;
        /// <summary>
        /// Setting null only unsubscribes and leaves the current display as it is. UpdateScore uses
        /// the image and sprite cached in Awake, so Awake must have run first.
        /// </summary>
        public FractionInt Score
        {
            get
            {
                return _score;
            }
            set
            {
                if (_score != null)
                {
                    _score.PropertyChanged -= _score_PropertyChanged;
                }
                _score = value;
                if (_score != null)
                {
                    _score.PropertyChanged += _score_PropertyChanged;
                    UpdateScore();
                }
            }
        }
        private bool _showXAt0;
        Vector3 startingScale;
        float effectScale = 1.4f;
        float textEffectScale = 3.5f;
        public bool ShowXAt0
        {
            get;set;
        }
        RoutineSequence popEffect;
        RoutineSequence textPopEffect;
        Routine shine;
        Image image;
        Sprite startingSprite;
        
        public void SetColor(Color color)
        {

        }

        void Awake()
        {
            image = GetComponent<Image>();
            startingSprite = image.sprite;
            startingScale = transform.localScale;
        }

        void OnDestroy()
        {
            Score = null;
        }

        void _score_PropertyChanged(string valName, int val)
        {
            UpdateScore();
        }

        /// <summary>
        /// With ShowXAt0 set, a score of 0 or less swaps in ZeroScoreSprite and blanks the text,
        /// with no text pop. Any other score restores the sprite recorded in Awake.
        /// </summary>
        void UpdateScore()
        {
            Text.text = this.Score.Value.ToString();
            if (this.ShowXAt0 && Score.Value <= 0)
            {
                image.sprite = ZeroScoreSprite;
                Text.text = string.Empty;
            }
            else
            {
                image.sprite = startingSprite;

                // A running pop is stopped before a new one starts, so fast score changes don't
                // leave two sequences pulling the scale in different directions.
                if (textPopEffect != null)
                {
                    textPopEffect.Stop();
                }
                // The text jumps to 3.5 times size over 0.1 s, then eases back over 0.5 s to the
                // scale recorded from this object's own transform in Awake.
                textPopEffect = new RoutineSequence(this, new IEnumerator[] { Auto.ScaleTo(Text.transform, new Vector3(textEffectScale, textEffectScale, textEffectScale), 0.1f),
                    Auto.ScaleTo(Text.transform, startingScale, 0.5f, EaseType.BackOut) });
                textPopEffect.Start();
            }



            // The whole display pops to 1.4 times over 0.2 s and settles back over 0.3 s,
            // including when the zero sprite is shown.
            if (popEffect != null)
            {
                popEffect.Stop();
            }
            popEffect = new RoutineSequence(this, new IEnumerator[] { Auto.ScaleTo(transform, new Vector3(effectScale, effectScale, effectScale), 0.2f),
                Auto.ScaleTo(transform, startingScale, 0.3f, EaseType.BackOut) });
            popEffect.Start();
        }
    }
}
