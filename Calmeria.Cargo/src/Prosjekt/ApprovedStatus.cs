/*
 * Immutable pairing of a weekday with an approval status: both are fixed in the constructor and
 * read back through getter-only properties, and the class is marked serializable.
 */
using System;

namespace Calmeria.Cargo.Prosjekt
{
    [Serializable]
    public class ApprovedStatus
    {
        private readonly DayOfWeek _dayofWeek;
        private readonly ApprovalStatusEnum _approved;

        public ApprovedStatus(DayOfWeek dayOfWeek, ApprovalStatusEnum godkjenningsStatusEnum)
        {
            _dayofWeek = dayOfWeek;
            _approved = godkjenningsStatusEnum;
        }
        public DayOfWeek WeekDay
        {
            get { return _dayofWeek; }
        }
        public ApprovalStatusEnum Approved
        {
            get { return _approved; }
        }
    }
}
