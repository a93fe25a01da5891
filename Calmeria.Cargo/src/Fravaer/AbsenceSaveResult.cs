/*
 * Carries the outcome of saving absences. It holds two lists of per-interval results, error and
 * info messages, day and hour counts, and the absence a batch stopped on.
 * RemoveExceptionsFromPayload clears the Exception on every interval result in both lists.
 * RequestingOverride checks whether the save failed only because an override was not set, and if
 * so copies that exception's message into OverrideMsg.
 */
using System;
using System.Collections.Generic;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class AbsenceGroupedSaveResult : AbsenceSaveResult
    {
        public long PositionId { get; set; }
        public long ExternalEmployeeId { get; set; }
    }

    [Serializable]
    public class AbsenceSaveResult
    {

        public List<AbsenceDateIntervalResult> IntervalsSavingFailedOn { get; set; }
        public List<AbsenceDateIntervalResult> IntervalGuidKvp { get; set; }
        public string ErrorMsg { get; set; }
        public string InfoMessage { get; set; }

        /// <summary>
        /// Mutates each interval result in place. A list that is null or empty is skipped, so it is
        /// never touched.
        /// </summary>
        public void RemoveExceptionsFromPayload()
        {
            if (!IntervalsSavingFailedOn.IsNullOrEmpty())
            {
                IntervalsSavingFailedOn.ForEach(x => x.Exception = null);
            }
            if (!IntervalGuidKvp.IsNullOrEmpty())
            {
                IntervalGuidKvp.ForEach(x => x.Exception = null);
            }
        }

        /// <summary>
        /// Returns true only when IntervalGuidKvp is null or empty and IntervalsSavingFailedOn
        /// holds exactly one entry whose Exception is an AbsenceOverrideNotSetException. For
        /// example, two failed entries, or any entry in IntervalGuidKvp, give false. A true result
        /// also sets OverrideMsg as a side effect.
        /// </summary>
        public bool RequestingOverride()
        {
            if (IntervalGuidKvp.IsNullOrEmpty())
            {
                // With a null list the null-conditional yields null, which does not equal 1, so
                // the check falls through to false.
                if (IntervalsSavingFailedOn?.Count == 1)
                {
                    var exception = IntervalsSavingFailedOn[0].Exception;
                    if (exception is AbsenceOverrideNotSetException attempt)
                    {
                        this.OverrideMsg = attempt.OverrideMessage;
                        return true;
                    }
                }
            }
            return false;
        }

        public string OverrideMsg { get; set; }

        /// <summary>
        /// Days saved (or reversed) by a batch save of sick leaves.
        /// </summary>
        public int SavedDayCount { get; set; }

        public double SavedHourCount { get; set; }

        /// <summary>
        /// The absence the batch stopped on, or null when none failed.
        /// </summary>
        public AnsattAvvikCargo FailedAbsence { get; set; }

        public bool NoSavedAbsences { get; set; }
    }

    [Serializable]
    public class AbsenceDateIntervalResultBase
    {
        public DateTimeInterval DateInterval { get; set; }
        public Guid Guid { get; set; }
        public Guid ParentGuid { get; set; }
        public string Message { get; set; }
        public long PositionId { get; set; }
    }

    [Serializable]
    public class AbsenceDateIntervalResult : AbsenceDateIntervalResultBase
    {
        public Exception Exception { get; set; }
        public bool EmailSendingFailure { get; set; }
    }
}
