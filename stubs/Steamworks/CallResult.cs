// Stand-in for Steamworks.NET's CallResult: holds its callback and the call it waits on; without Steam no result arrives.
namespace Steamworks
{
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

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
        }
    }
}
