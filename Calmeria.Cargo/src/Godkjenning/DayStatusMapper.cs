/*
 * Translates approval statuses to and from fixed lowercase string codes, reading one dictionary in
 * both directions. Each lookup scans the pairs in turn and turns a missing match into a
 * NotSupportedException that names the unknown value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.Godkjenning
{
    public class DayStatusMapper
    {
        /// <summary>
        /// The eight pairs use distinct keys and distinct enum values, so each direction maps
        /// one-to-one.
        /// </summary>
        readonly Dictionary<string, ApprovalStatusEnum> _dayStatusMap = new Dictionary<string, ApprovalStatusEnum>() {
                { "not_approved", ApprovalStatusEnum.NotApproved },
                { "employee_approved", ApprovalStatusEnum.Employee },
                { "manager_approved", ApprovalStatusEnum.Manager },
                { "employee_and_manager_approved", ApprovalStatusEnum.EmployeeAndManager },
                { "transferred", ApprovalStatusEnum.Transferred },
                { "employee_approved_and_transferred", ApprovalStatusEnum.EmployeeAndTransferred },
                { "manager_approved_and_transferred", ApprovalStatusEnum.ManagerAndTransferred },
                { "employee_and_manager_approved_and_transferred", ApprovalStatusEnum.EmployeeAndManagerTransferred }
        };

        public string GetDayStatusString(int dayStatus)
        {
            try
            {
                // This compares the enum's integer value. Example: (int)ApprovalStatusEnum.Manager
                // gives "manager_approved". When nothing matches, First throws
                // InvalidOperationException, which is replaced below.
                var result = _dayStatusMap.First(x => (int)x.Value == dayStatus);
                return result.Key;
            }
            catch
            {
                throw new NotSupportedException("Unknown day status: " + dayStatus);
            }
        }

        public ApprovalStatusEnum GetDayStatusEnum(string dayStatusStr)
        {
            try
            {
                // The key comparison is exact and case-sensitive, so "Manager_Approved" is
                // rejected.
                var result = _dayStatusMap.First(x => x.Key == dayStatusStr);
                return result.Value;
            }
            catch
            {
                throw new NotSupportedException("Unknown day status: " + dayStatusStr);
            }
        }
    }
}
