/*
 * Reads the page cancellation token stored in AsyncContext under a fixed name.
 */
using System.Threading;

namespace SupportLibrary.SupportLib
{
    public static class AsyncContextUsageHelper
    {
        public static CancellationToken GetCancellationTokenOrDefaultFromContext()
        {
            var cancellationToken = GetCancellationTokenFromContext();
            return cancellationToken ?? CancellationToken.None;
        }
        
        public static CancellationToken? GetCancellationTokenFromContext()
        {
            // Gives null only when that name was never set. In a flow where it was set elsewhere,
            // Value is default, which never cancels.
            if (AsyncContext<CancellationToken>.TryGetData(
                    "wintid_page_cancellation_token",
                    out var asyncLocal) 
                && asyncLocal != null)
            {
                return asyncLocal.Value;
            }
            return null;
        }
    }
}
