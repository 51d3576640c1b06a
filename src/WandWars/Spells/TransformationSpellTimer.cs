/*
 * Shows a countdown above the transformed entity. SetTimeLeft sets the remaining seconds, and
 * Update decreases that value each frame. Whenever the rounded-up whole second drops to
 * CountdownStart or lower, Update shows that number and pulses the scale from PulseScale back down
 * to NormalScale.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
    public class TransformationSpellTimer : MonoBehaviour
    {
        public float CountdownStart = 3;
        public float PulseScale = 1;
        public float NormalScale = 0.5f;
        public float PulseTime = 0.25f;
        public EaseType PuleEaseType = EaseType.CubeOut;

        public float TimeLeft { get; private set; }

        int currentCount;

        TextMesh textMesh;

        public void SetTimeLeft(float time)
        {
            TimeLeft = time;
            // currentCount starts at the rounded-up time, so a number appears only once the count
            // falls below it; with 7 s and CountdownStart 3, the first number shown is 3.
            currentCount = Mathf.CeilToInt(time);
            textMesh.text = string.Empty;
        }

        void Awake()
        {
            textMesh = GetComponentInChildren<TextMesh>();
            textMesh.text = string.Empty;
            // Point filtering keeps the text texture from blurring when scaled.
            GetComponent<MeshRenderer>().material.mainTexture.filterMode = FilterMode.Point;
        }

        void Update()
        {
            if (TimeLeft > 0)
            {
                TimeLeft -= Time.deltaTime;

                var c = Mathf.CeilToInt(TimeLeft);

                // When TimeLeft goes from 3.01 to 2.99, c changes from 4 to 3 and "3" is shown;
                // once TimeLeft passes zero, c becomes 0 and "0" is shown.
                if (c < currentCount && c <= CountdownStart)
                {
                    textMesh.text = c.ToString();
                    transform.localScale = Vector3.one * PulseScale;
                    StartCoroutine(transform.ScaleTo(NormalScale * Vector3.one, PulseTime, PuleEaseType));
                }

                currentCount = c;
            }
        }
    }
}
