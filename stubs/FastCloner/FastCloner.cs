// Stand-in for the FastCloner package (not served by any registry), written from this code's
// callers: the deep copy is handed on to the DeepCloner package.
using Force.DeepCloner;

namespace FastCloner
{
    public static class FastCloner
    {
        /// <summary>
        /// Copies the whole object graph; a null original gives null.
        /// </summary>
        public static T DeepClone<T>(T original)
        {
            return original == null ? default : original.DeepClone();
        }
    }
}
