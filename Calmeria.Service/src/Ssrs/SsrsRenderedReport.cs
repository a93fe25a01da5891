/*
 * Carries report content bytes with its content type and file name.
 */
namespace Calmeria.Service.Ssrs
{
    public class SsrsRenderedReport
    {
        public byte[] Content { get; set; }
        public string ContentType { get; set; }
        public string FileName { get; set; }
    }
}
