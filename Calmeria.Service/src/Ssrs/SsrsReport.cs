/*
 * Pairs a report's name and path with a manager-ID flag.
 */
namespace Calmeria.Service.Ssrs
{
    public class SsrsReport
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public bool PassManagerId { get; set; }
    }
}
