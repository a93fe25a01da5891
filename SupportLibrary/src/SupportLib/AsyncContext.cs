using System.Collections.Concurrent;
using System.Threading;

namespace SupportLibrary.SupportLib
{
    /// <summary>
    /// This class provides a way to store an AsyncLocal together with a string name.
    /// </summary>
    /// <remarks>It is designed to be easily used statically from any piece of code that needs it, while supporting threadsafety in a straightforward way</remarks>
    /// <typeparam name="T">The type of the value we want to store in the async local</typeparam>
    public static class AsyncContext<T>
    {
        /// <summary>
        /// One AsyncLocal per name and per T, shared by the whole process; each async flow sees its
        /// own value in it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, AsyncLocal<T>> _state =  new ConcurrentDictionary<string, AsyncLocal<T>>();
        
        public static void ClearForTests()
        {
            // Clears the names, but values already set stay in their AsyncLocal objects; a later
            // SetData under the same name uses a new slot.
            _state.Clear();
        }

        public static void SetData(string name, T data)
        {
            // GetOrAdd keeps the slot stable, so a value set in one flow is seen by child tasks
            // and awaits started afterwards.
            var asyncLocal = _state.GetOrAdd(name, _ => new AsyncLocal<T>());
            asyncLocal.Value = data;
        }

        /// <summary>
        /// True only means the name was set somewhere before; the Value may still be default for
        /// the current flow.
        /// </summary>
        public static bool TryGetData(string name, out AsyncLocal<T> outData)
        {
            if (_state.TryGetValue(name, out var data))
            {
                outData = data;
                return true;
            }
            outData = null;
            return false;            
        }
    }
}
