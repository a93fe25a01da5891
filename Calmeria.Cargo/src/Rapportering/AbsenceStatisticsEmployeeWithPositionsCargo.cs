using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// Fraværsstatistikkens resultater.&nbsp;
    /// I denne klassen finnes alle egenskapene til Fraværsstatistikken.&nbsp;
    /// Befolkes på database laget, og kan returneres til web laget for visning.
    /// </summary>
    [Serializable]
    public class AbsenceStatisticsEmployeeWithPositionsCargo
    {
        /// <summary>
        /// Employee first name
        /// </summary>
        public String FirstName { get; set; }
        /// <summary>
        /// Employee last name
        /// </summary>
        public String LastName { get; set; }
        /// <summary>
        /// Winned  employee id
        /// </summary>
        public Int32 EmployeeId { get; set; }
        /// <summary>
        /// All position Nr for employee. Populated by Employee charge controller.
        /// </summary>
        public List<Int64> PositionIdList { get; set; }
        /// <summary>
        /// Department Id, winned Id
        /// </summary>
        public Int32 DepartmentId { get; set; }
        /// <summary>
        /// Firm Id
        /// </summary>
        public Int32 FirmId { get; set; }
        /// <summary>
        /// PositionCategory
        /// </summary>
        public Int32 PositionCategoryId { get; set; }

        /// <summary>
        /// Arbeidsprosent
        /// </summary>
        public Double WorkingPercentage { get; set; }

        /// <summary>
        /// Gender Enum, user for distribution and sorting
        /// </summary>
        public GenderEnum Gender { get; set; }
        
        /// <summary>
        /// The position list is stored by reference, not copied, so later changes made by the
        /// caller show through this property.
        /// </summary>
        public AbsenceStatisticsEmployeeWithPositionsCargo(string firstName, string lastName, int employeeId, List<long> positionIdList, 
                                                            int departmentId, int firmId, int positionCategoryId, double workingPercentage,
                                                            GenderEnum gender)
        {
            FirstName = firstName;
            LastName = lastName;
            EmployeeId = employeeId;
            // Can be null if the caller passes null; readers should check it before enumerating.
            PositionIdList = positionIdList;
            DepartmentId = departmentId;
            FirmId = firmId;
            PositionCategoryId = positionCategoryId;
            WorkingPercentage = workingPercentage;
            // Gender is required here, since it is not nullable.
            Gender = gender;
        }

    }

}
