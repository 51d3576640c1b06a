/*
 * Shows the legend under the score panels. SetLegend names the two score columns from the match
 * config, Reset hides the legend and all its graphics, and Show turns on one graphic, then fades
 * and slides the legend in.
 */
using UnityEngine;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
	public class ScoreLegend : MonoBehaviour
	{
		public Text Item1;
		public Text Item2;
		public GameObject PossessionGraphic;
		public GameObject AccuracyGraphic;
		public GameObject ChompingGraphic;
		public GameObject MedleyGraphic;
		private CanvasGroup canvasGroup;
		private Vector3 initialLegendPos;

		private void Awake()
		{
			initialLegendPos = (transform as RectTransform).anchoredPosition;
			canvasGroup = GetComponent<CanvasGroup>();

			Reset();
		}

		public void SetLegend(MatchConfig config)
		{
			// Only non-medley Merlinball counts goals and hits; any medley or other match type
			// shows hits and outs.
			if (!config.IsMedleyMode && config.MatchType == MatchType.Merlinball)
			{
				Item1.text = "Goals";
				Item2.text = "Hits";
			}
			else
			{
				Item1.text = "Hits";
				Item2.text = "Outs";
			}
		}

		public void Show(MatchConfig config)
		{
			// Checks run in priority order: Eggnarok, then medley, then out-based types. Anything
			// else keeps the possession graphic.
			GameObject graphic = PossessionGraphic;
			if (config.IsEggnarok) graphic = ChompingGraphic;
			else if (config.IsMedleyMode) graphic = MedleyGraphic;
			else if (config.MatchType.IsOutBased()) graphic = AccuracyGraphic;

			graphic.SetActive(true);

			StartCoroutine(Auto.ScaleTo(graphic.transform, Vector3.one, 1, EaseType.ElasticOut));

			StartCoroutine(Auto.Float(0, 1, 0.7f, val => canvasGroup.alpha = val, EaseType.QuadOut));
			// Starts 10 units left of rest and slides back over 0.8 s while fading in over 0.7 s.
			var startPos = new Vector2(initialLegendPos.x - 10, initialLegendPos.y);
			StartCoroutine(Auto.Vector2(startPos, initialLegendPos, 0.8f, val => (transform as RectTransform).anchoredPosition = val, EaseType.QuadOut));
		}

		public void Reset()
		{
			canvasGroup.alpha = 0;
			PossessionGraphic.SetActive(false);
			AccuracyGraphic.SetActive(false);
			ChompingGraphic.SetActive(false);
			MedleyGraphic.SetActive(false);
		}
	}
}
