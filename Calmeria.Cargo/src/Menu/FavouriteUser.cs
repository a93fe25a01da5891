/*
 * Tells which kind of owner a favourite belongs to: each Is property holds only when its own id is
 * set and the other two are unset, so at most one of them is true.
 */
using System;

namespace Calmeria.Cargo.Menu
{

    [Serializable]
    public class FavouriteUser
    {
        public int? EmployeeId { get; set; }
        public string ManagerId { get; set; }
        public int? SetupId { get; set; }

        public bool IsEmployee => HasNonMinValue(EmployeeId) && !HasNonMinValue(SetupId) && string.IsNullOrEmpty(ManagerId);
        public bool IsManager => !HasNonMinValue(EmployeeId) && !HasNonMinValue(SetupId) && !string.IsNullOrEmpty(ManagerId);
        public bool IsSetup => !HasNonMinValue(EmployeeId) && HasNonMinValue(SetupId) && string.IsNullOrEmpty(ManagerId);

        private bool HasNonMinValue(int? value)
        {
            // int.MinValue counts as unset, just like null.
            return value != null && value != int.MinValue;
        }
    }
}
