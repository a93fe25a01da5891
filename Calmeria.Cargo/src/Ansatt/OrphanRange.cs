/*
 * Immutable record pairing a position's internal id, external id and correlation id with an
 * Itenso.TimePeriod TimeRange. All values are fixed by the constructor and exposed read-only.
 */
using Itenso.TimePeriod;

namespace Calmeria.Cargo.Ansatt
{
    public class OrphanRange
    {
        public long PositionId { get; }

        public string ExternalPositionId { get; }
        
        public string CorrelationId { get; }

        public TimeRange Interval { get; }

        public OrphanRange(long positionId, string externalPositionId, string correlationId, TimeRange interval)
        {
            PositionId = positionId;
            
            ExternalPositionId = externalPositionId;

            CorrelationId = correlationId;
            
            Interval = interval;
        }
    }
}
