/*
 * Each time the object is enabled, sets its z rotation to the next angle in a list, which can be
 * shuffled once in Awake, and wraps around at the end.
 */
using System.Linq;
using Staple;
using UnityEngine;

namespace WandWars
{
    public class DiscreteRotator : MonoBehaviour
    {
        public float[] AllowedZRotations = new[] {0f, 90f, 180f, 270f };

        public bool RandomizeRotationList = true;

        /// <summary>
        /// Starts at -1 so the first enable uses the first angle in the list.
        /// </summary>
        private int _currentRotationindex = -1;

        private void Awake()
        {
            if (RandomizeRotationList)
            {
                AllowedZRotations = RandomUtility.Shuffle(AllowedZRotations).ToArray();
            }
        }

        private void OnEnable()
        {
            _currentRotationindex = (_currentRotationindex + 1) % AllowedZRotations.Length;
            transform.localEulerAngles = new Vector3(0f, 0f, AllowedZRotations[_currentRotationindex]);
        }
    }
}
