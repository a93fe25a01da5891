// Stand-in for the Ibex PDF renderer's licensing class (namespace xmlpdf.licensing), written from this code's
// callers (RapportGenerator.Convert2Pdf). The stand-in has no licensing: it checks and accepts no key.
namespace xmlpdf.licensing
{
    public static class Generator
    {
        /// <summary>Does nothing: the stand-in renderer needs no licence, and no key is made valid here.</summary>
        public static void setRuntimeKey(string key)
        {
        }
    }
}
