// Stand-in for Steamworks.NET's CallResult: holds its callback and the call it waits on; without Steam no result arrives
// unless a test hands one over with Dispatch.
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private static readonly List<CallResult<T>> waiting = new List<CallResult<T>>();

        private readonly APIDispatchDelegate callback;
        private SteamAPICall_t call;

        private CallResult(APIDispatchDelegate func)
        {
            callback = func;
        }

        public static CallResult<T> Create(APIDispatchDelegate func)
        {
            return new CallResult<T>(func);
        }

        public void Set(SteamAPICall_t hAPICall)
        {
            call = hAPICall;
            if (!waiting.Contains(this))
                waiting.Add(this);
        }

        /// <summary>What Steam does when a call of this kind completes: each CallResult set on one gets the result once.</summary>
        public static void Dispatch(T param, bool bIOFailure = false)
        {
            // Reaches every waiting result, whatever its call; Steam delivers by call handle.
            CallResult<T>[] results = waiting.ToArray();
            waiting.Clear();
            foreach (CallResult<T> result in results)
                result.callback(param, bIOFailure);
        }
    }
}
