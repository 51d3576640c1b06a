/*
 * Cycles through a list of labelled integer options set in the inspector, wrapping at both ends,
 * and exposes the current option as the ListControl value and label.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
	public class IntListControl : ListControl<int>
	{
        [System.Serializable]
        public class Option
        {
            public string Label;
            public int Value;
        }

        public List<Option> Options;
        private Option currentOption;
        /// <summary>
        /// Position of currentOption in Options; it starts at 0, so Awake shows the first option.
        /// </summary>
        private int index;

        public override int Value 
        { 
            get
            {
                return currentOption.Value;
            }
            set
            {
                // The first option whose Value matches wins; index is then re-synced and
                // NotifyValueChanged updates the text and raises ValueChanged.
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
            // Stepping past the last option wraps to 0; with 3 options, index 2 goes to 0.
            if (index > Options.Count - 1)
            {
                index = 0;
            }
            currentOption = Options[index];
        }

        protected override void Previous()
        {
            index--;
            if (index < 0)
            {
                index = Options.Count - 1;
            }
            currentOption = Options[index];
        }
    }
}
