using System.Collections;
using UnityEngine;

namespace Staple
{
    public static class WaitRoutines
    {
        // Waits the seconds of real time, whatever the time scale.
        public static IEnumerator WaitForSecondsRealtime(float seconds)
        {
            for (float elapsed = 0f; elapsed < seconds; elapsed += Time.unscaledDeltaTime)
                yield return null;
        }
    }
}
