/*
 * Each frame sets the alpha of the CanvasGroup on this object to the result of Auto.Wave for
 * Duration, Min, Max and DurationOffsetPercent, or of WaveUnscaled when UseUnscaledTime is set.
 */
using UnityEngine;

namespace Staple
{
	public class CanvasGroupBlinker : MonoBehaviour
	{
		public float Min;
		public float Max = 1;
        public float Duration = 3;
        public float DurationOffsetPercent;
        public bool UseUnscaledTime;

        private CanvasGroup canvasGroup;
		
		private void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}
		
		private void Update()
		{
            if (UseUnscaledTime)
			    canvasGroup.alpha = Auto.WaveUnscaled(Duration, Min, Max, DurationOffsetPercent);
            else
                canvasGroup.alpha = Auto.Wave(Duration, Min, Max, DurationOffsetPercent);
		}
	}
}
