using System;
using System.Collections.Generic;
using Calmeria.Cargo.Ansatt;

namespace Calmeria.Cargo.AML
{
    /// <summary>
    ///     Handles the data used for calculating Aml values.
    /// </summary>
    [Serializable]
    public class EmployeeData
    {
        /// <summary>
        ///     This list contains on the key date that is calculated, the registration List.
        /// </summary>
        public Dictionary<DateTime, List<RegistreringCargo>> RegistrationsList { get; }

        /// <summary>
        ///     This list contains the employee on future date and departments.
        /// </summary>
        public Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>> FutureAssignedSchemesList { get; }

        /// <summary>
        /// This list contains the calculated sums from last day of the previous week & month, and the next day.
        /// The minimum key should contain the last day before this period, and maximum key should contain the day after the calculated day.
        /// If the calculated day is the day after the last day of the previous week, it should include the previous calendar day & week.
        /// If the calculated day is the last day of the calendar week, it should only contain the next calendar day & week.
        /// </summary>
        public Dictionary<DateTime, AmlAccumulatedSumsCargo> LastCalculatedSums { get; }

        /// <summary>
        /// Setup assignment periods for the employee, used to choose the setup that applies on each
        /// calculated date.
        /// </summary>
        public List<EmployeeAMLSetupCargo> AmlSetupCargoList { get; }

        /// <summary>
        /// Data before the calculated results is also added to this list.
        /// </summary>
        public Dictionary<DateTime, List<AnsattDatoResultaterCargo>> DagligResultatListe { get; }

        /// <summary>
        /// The collections are kept by reference, not copied, so changes the caller makes later
        /// show up here. Nothing is checked for null.
        /// </summary>
        public EmployeeData(
            EmployeeCargo employee,
            Dictionary<DateTime, AmlAccumulatedSumsCargo> lastCalculatedSums,
            Dictionary<DateTime, List<RegistreringCargo>> registrationsList,
            Dictionary<long, Dictionary<DateTime, AnsattAvvikKalenderCargo>> futureAssignedSchemasList,
            List<EmployeeAMLSetupCargo> amlSetupCargoList,
            Dictionary<DateTime, List<AnsattDatoResultaterCargo>> dagligResultatListe)
        {
            Employee = employee;
            LastCalculatedSums = lastCalculatedSums;
            RegistrationsList = registrationsList;
            FutureAssignedSchemesList = futureAssignedSchemasList;
            AmlSetupCargoList = amlSetupCargoList;
            DagligResultatListe = dagligResultatListe;
        }

        public EmployeeCargo Employee { get; }
    }
}
