/*
 * Selector that cycles through a list of labelled MatchType options set in the inspector, wrapping
 * at both ends, and exposes the current option as the ListControl value and label.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
    public class MatchTypeControl : ListControl<MatchType>
    {
        [System.Serializable]
        public class Option
        {
            public string Label;
            public MatchType Value;
        }

        public List<Option> Options;
        private Option currentOption;
        /// <summary>
        /// Starts at 0, so Awake shows the first option until Value is set.
        /// </summary>
        private int index;

        public override MatchType Value
        {
            get
            {
                return currentOption.Value;
            }
            set
            {
                // The first option with the given match type wins; index is re-synced so later
                // Next and Previous steps start from it.
                currentOption = Options.FirstOrDefault(x => x.Value == value);
                index = Options.IndexOf(currentOption);
                NotifyValueChanged();
            }
        }

        public override string Label
        {
            get
            {
                return currentOption.Label;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Options needs at least one entry, or this indexing throws.
            currentOption = Options[index];
            Text.text = Label;
        }

        protected override void Next()
        {
            index++;
            if (index > Options.Count - 1)
            {
                index = 0;
            }
            currentOption = Options[index];
        }

        protected override void Previous()
        {
            index--;
            // Stepping back from 0 wraps to the last option; with 4 options, 0 goes to 3.
            if (index < 0)
            {
                index = Options.Count - 1;
            }
            currentOption = Options[index];
        }
    }
}
