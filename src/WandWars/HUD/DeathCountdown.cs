/*
 * Shows a number counting from start to end in a text mesh, one step per secondLength, with a
 * pop-in scale on each step, and then shrinks away. Cancel stops any running count and shrinks the
 * text to zero scale.
 */
using UnityEngine;
using System.Collections;
using Staple.Effects;
using Staple;

namespace WandWars {
    public class DeathCountdown : MonoBehaviour {
        public TextMesh Text;
        /// <summary>
        /// Captured on enable so that Count can restore the size after an earlier shrink to zero.
        /// </summary>
        private Vector3 initialScale;

        private void OnEnable() {
            initialScale = transform.localScale;
            Text.text = string.Empty;
        }

        public void Cancel() {
            StopAllCoroutines();
            StartCoroutine(Auto.ScaleTo(transform, Vector3.zero, 0.2f, EaseType.BackIn));
        }

        /// <summary>
        /// Counts in either direction. For example, start 3 and end 1 gives diff -2 and sign -1, so
        /// 3, 2 and 1 are shown. The callback runs as soon as the last number appears, before the
        /// 0.3 s hold and the shrink-out.
        /// </summary>
        public IEnumerator Count(int start, int end, float secondLength = 1f, System.Action callback = null) {
            Text.text = string.Empty;
            transform.localScale = initialScale;
            var diff = end - start;
            var sign = (int)Mathf.Sign(diff);
            diff = Mathf.Abs(diff);
            var count = 0;

            while (count <= diff) {
                StartCoroutine(Auto.ScaleFrom(transform, new Vector3(0.4f, 0.4f, 0.4f), 0.3f, EaseType.BackOut));
                Text.text = (start + (count * sign)).ToString();
                if (count == diff) {
                    if(callback != null) { 
                        callback(); 
                    }
                    yield return new WaitForSeconds(0.3f);
                    yield return StartCoroutine(Auto.ScaleTo(transform, Vector3.zero, 0.3f, EaseType.BackIn));
                    break;
                }
                count++;
                yield return new WaitForSeconds(secondLength);
            }
        }
    }
}
