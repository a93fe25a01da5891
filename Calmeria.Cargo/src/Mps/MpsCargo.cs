/*
 * A mutable record of public fields, with SequenceId defaulting to -1. Copy makes a shallow
 * memberwise clone; every field is a value type or string, so changing the copy does not affect
 * the original.
 */
using System;

namespace Calmeria.Cargo.Mps
{
    [Serializable]
    public class MpsCargo
    {

        public long SequenceId = -1;
        public long PositionId;
        public string ExternalPositionId;
        public long ExternalEmployeeId;
        public string CorrelationId;
        public DateTime Date;
        public int Category;
        public long JobId;
        public DateTime Started;
        public DateTime Ended;
        public double Result;
        public double Quantity;
        public double Defects;
        public int Status;
        public bool Transferred;
        public DateTime Created;
        public bool NegativeSent;

        public MpsCargo Copy()
        {
            return (MpsCargo)this.MemberwiseClone();
        }
    }
}
