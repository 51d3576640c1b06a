/*
 * Activates exactly one randomly chosen object from Objects, once on Awake and again on each
 * EnableRandomObject call, after deactivating all of them.
 */
using System.Collections;using System.Collections.Generic;using System.Linq;using UnityEngine;using Staple;

namespace WandWars
{
    public class RandomObjectEnabler : MonoBehaviour 
    {
        public bool NoRepetition;

        public GameObject[] Objects;

        private GameObject lastObject;
        
        private void Awake()
        {
            EnableRandomObject();
        }

        public void EnableRandomObject()
        {
            foreach (GameObject obj in Objects)
            {
                obj.SetActive(false);
            }

            GameObject[] candidates = null;

            // NoRepetition excludes the previous pick only when there are more than two objects;
            // with two or fewer the same object can come up again.
            if (Objects.Length > 2 && NoRepetition)
            {
                candidates = Objects.Where(x => x != lastObject).ToArray();
            }
            else
            {
                candidates = Objects;
            }
            
            GameObject candidate = Staple.RandomUtility.PickRandom(candidates);

            candidate.SetActive(true);

            lastObject = candidate;
        }
    }
}   
