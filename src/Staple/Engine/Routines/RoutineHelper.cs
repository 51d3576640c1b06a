using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Staple
{
    // A plain MonoBehaviour that runs routines: for objects that have none of their own (a session's helper
    // object, a Transform or a renderer), and the keeper of the tagged routines that the object's components start.
    public class RoutineHelper : MonoBehaviour
    {
        private class Entry
        {
            public Component Owner;
            public string Tag;
            public MonoBehaviour Runner;
            public Coroutine Coroutine;
        }

        private readonly List<Entry> entries = new List<Entry>();

        internal Coroutine StartTagged(Component owner, string tag, MonoBehaviour runner, IEnumerator routine)
        {
            var entry = new Entry { Owner = owner, Tag = tag, Runner = runner };
            entries.Add(entry);
            entry.Coroutine = runner.StartCoroutine(Track(entry, routine));
            return entry.Coroutine;
        }

        // Stops the routines that the owner started with the tag, or all that it started when the tag is null.
        internal void StopTagged(Component owner, string tag)
        {
            foreach (Entry entry in entries.ToArray())
            {
                if (entry.Owner == owner && (tag == null || entry.Tag == tag))
                {
                    entries.Remove(entry);
                    entry.Runner.StopCoroutine(entry.Coroutine);
                }
            }
        }

        // True while a routine that the owner started with the tag, or any that it started when the tag is null, runs.
        internal bool AnyTagged(Component owner, string tag)
        {
            return entries.Exists(entry => entry.Owner == owner && (tag == null || entry.Tag == tag));
        }

        // The object's deactivation has stopped every routine on it.
        private void OnDisable()
        {
            entries.Clear();
        }

        private IEnumerator Track(Entry entry, IEnumerator routine)
        {
            while (routine.MoveNext())
                yield return routine.Current;

            entries.Remove(entry);
        }
    }
}
