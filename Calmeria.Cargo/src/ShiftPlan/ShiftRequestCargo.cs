/*
 * A request that links a shift id to a position id, with a creation time, a status string, an
 * SMS-sent flag and schema numbers. The Is properties compare Status with the ShiftConstants
 * strings, so at most one of them is true, and all are false for an unknown or empty status.
 */
using System;
using ProtoBuf;

namespace Calmeria.Cargo.ShiftPlan
{
    [Serializable]
    public class ShiftRequestCargo
    {
        public long ShiftId { get; set; }

        public long PositionId { get; set; }

        public DateTime Created { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// String equality is ordinal and case-sensitive, so a Status of "Notified" makes this
        /// false.
        /// </summary>
        public bool IsNotified { get { return Status == ShiftConstants.ShiftRequestNotified; } }

        public bool IsPending { get { return Status == ShiftConstants.ShiftRequestPending; } }

        public bool IsApproved { get { return Status == ShiftConstants.ShiftRequestApproved; } }

        public bool IsRejected { get { return Status == ShiftConstants.ShiftRequestRejected; } }

        public bool IsCancelled { get { return Status == ShiftConstants.ShiftRequestCancelled; } }

        public bool SmsSent { get; set; }
        public int Mskjema { get; set; }
        /// <summary>
        /// Only used for worklist. Allows for not validating this value.
        /// </summary>
        public int Pskjema { get; set; }

        /// <summary>
        /// If pskjema is omitted, Pskjema is set to Int32.MinValue.
        /// </summary>
        public ShiftRequestCargo(
          long shiftId,
          long positionId,
          DateTime created,
          string status,
          bool smsSent,
          int msjkema,
          int pskjema = Int32.MinValue)
        {
            ShiftId = shiftId;
            PositionId = positionId;
            Created = created;
            Status = status;
            SmsSent = smsSent;
            Mskjema = msjkema;
            Pskjema = pskjema;
        }
    }
}
