/*
 * Describes a department by number, name and alphanumeric code, and chooses which identifier to
 * show. IdToDisplay returns the alphanumeric code only when the alpha flag is on and the code is
 * not blank; otherwise it falls back to the number, and NameWithId appends that choice in
 * parentheses.
 */
using System;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class DepartmentNameNrCargo
    {
        public DepartmentNameNrCargo(int departmentId, string departmentName, string departmentAlphaNumeric, bool isIdAlphaNumeric = false)
        {
            DepartmentId = departmentId;
            DepartmentName = departmentName;
            DepartmentAlphaNumeric = departmentAlphaNumeric;
            UpdateAlphaState(isIdAlphaNumeric);
        }
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public string DepartmentAlphaNumeric { get; set; }

        /// <summary>
        /// True for a department whose rows take part in the AML (working-hours) calculation of
        /// the work schedule.
        /// </summary>
        public bool IsPayrollDepartment { get; set; }
        public string IdToDisplay
        {
            get
            {
                // For department 12 with code "SAL" and the flag on, NameWithId reads "Sales
                // (SAL)"; with a blank code or the flag off it reads "Sales (12)".
                if (ShowingAlphanumericId && !string.IsNullOrWhiteSpace(DepartmentAlphaNumeric))
                {
                    return DepartmentAlphaNumeric;
                }
                return DepartmentId.ToString();
            }
        }

        public string NameWithId => DepartmentName + " (" + IdToDisplay + ")";

        public bool ShowingAlphanumericId { get; set; }

        /// <summary>
        /// Only sets the flag, so the shown id can be switched after construction without touching
        /// the stored number or code.
        /// </summary>
        public void UpdateAlphaState(bool isAlphanumeric)
        {
            ShowingAlphanumericId = isAlphanumeric;
        }
    }
}
