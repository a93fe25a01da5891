/*
 * Bundles the lookups a sick-leave save works from: employees, existing sick leaves,
 * registrations, the company, absence checks and system settings keyed by wtSystemNokkelEnum. It
 * also holds the lists and the delete result produced during the save. PendingSickCode, LandCargo
 * and GetWtSystemCargoByKey all read WtSystemCargoList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AbsenceCheck;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class SickLeaveSaveHelper
    {
        public bool SickLeaveFollowUpEnabled { get; set; }
        public List<int> SickLeaveIncidentAbsenceCodes { get; set; }
        public Dictionary<int, EmployeeCargo> EmployeeMap { get; set; }
        /// <summary>
        /// Falls back to a new WtSystemCargo when the land key is missing or maps to null, so this
        /// never returns null.
        /// </summary>
        public WtSystemCargo LandCargo => GetWtSystemCargoByKey(wtSystemNokkelEnum.land) ?? new WtSystemCargo();
        public List<AnsattAvvikCargo> SickLeaveMap { get; set; }
        public List<AnsattAvvikCargo> SickLeaveMapForAllPositions { get; set; }
        public int PendingSickCode
        {
            get
            {
                // A missing key or null value becomes an empty string, and text that fails to
                // parse leaves pendingCode at 0, so 0 means no usable code.
                int.TryParse(WtSystemCargoList.FirstOrDefault(x => x.Key == wtSystemNokkelEnum.avventende_syk_kode)
                    .Value?.Value ?? "", out int pendingCode);
                return pendingCode;
            }
        }

        public Dictionary<wtSystemNokkelEnum, WtSystemCargo> WtSystemCargoList { get; set; }
        public List<AnsattDatoCargo> AnsattDatoMap { get; set; }
        public AbsenceCheckCargo AbsenceCheckCargo { get; set; }
        public FirmaCargo FirmaCargo { get; set; }

        public WtSystemCargo GetWtSystemCargoByKey(wtSystemNokkelEnum key)
        {
            // On a missing key, FirstOrDefault yields a default pair, so this returns null instead
            // of throwing.
            return WtSystemCargoList.FirstOrDefault(x => x.Key == key).Value;
        }
        public List<RegistreringCargo> RegistrationsList { get; set; }
        public List<PositionSickLeaveUpdateModel> SickLeavesToUpdate { get; set; }

        /// <summary>
        /// Result of deleting the sick leaves that are saved again.
        /// </summary>
        public AbsenceSaveResult DeleteResult { get; set; }

        /// <summary>
        /// Entries for which a sick leave already exists at their start.
        /// </summary>
        public AnsattAvvikListe FoundSickLeaves { get; set; }

        /// <summary>
        /// Entries picked to be saved as new sick leaves.
        /// </summary>
        public AnsattAvvikListe SelectedList { get; set; }
    }
}
