/*
 * Has the same fields as MpsCargo plus five free-form strings, PField1 to PField5, in a separate
 * class with no inheritance between the two. SequenceId again starts at -1.
 */
using System;

namespace Calmeria.Cargo.Mps
{
    [Serializable]
    public class MpsCargoWithPfields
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
        public string PField1;
        public string PField2;
        public string PField3;
        public string PField4;
        public string PField5;
        /// <summary>
        /// Shallow clone; since all fields are value types or strings, edits to the copy do not
        /// reach the original.
        /// </summary>
        public MpsCargoWithPfields Copy()
        {
            return (MpsCargoWithPfields)this.MemberwiseClone();
        }
    }
}
