/*
 * Shows the child object that matches the MatchTypeControl's current value, hides the rest, and
 * plays a short scale pop on the shown one. Children are mapped to match types by sibling order:
 * the first child is MatchType 0, the second is 1, and so on. The hierarchy order must therefore
 * follow the enum's numeric values.
 */
using System.Collections.Generic;
using UnityEngine;
using Staple;

namespace WandWars
{
    public class ModeSelectCarousel : MonoBehaviour
    {
        public MatchTypeControl Control;

        private Dictionary<MatchType, GameObject> modes;
        private float effectScale = 1.25f;

        private void Awake()
        {
            modes = new Dictionary<MatchType, GameObject>();
            int i = 0;
            foreach (Transform child in transform)
            {
                modes.Add((MatchType)i, child.gameObject);
                child.gameObject.SetActive(false);
                i++;
            }

            Control.ValueChanged += SetValue;
            // Shows the starting mode right away; later changes arrive through ValueChanged.
            SetValue(Control.Value);
        }

        private void SetValue(MatchType matchType)
        {
            GameObject mode = null;
            foreach (var kvp in modes)
            {
                if (matchType == kvp.Key)
                {
                    kvp.Value.SetActive(true);
                    mode = kvp.Value;
                }
                else
                {
                    kvp.Value.SetActive(false);
                }
            }
            // Cancels any earlier pop; each pop first resets its target to scale 1.
            StopAllCoroutines();
            StartCoroutine(Pop(mode.transform));
        }

        private System.Collections.IEnumerator Pop(Transform t)
        {
            t.localScale = Vector3.one;
            // Grows to 1.25 in 0.1 s, then settles back to 1 with a back-out ease over another 0.1
            // s.
            yield return StartCoroutine(Auto.ScaleTo(t, new Vector3(effectScale, effectScale, effectScale), 0.1f));
            yield return StartCoroutine(Auto.ScaleTo(t, Vector3.one, 0.1f, EaseType.BackOut));
        }
    }
}
