using System;


namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// I denne klassen finnes alle egenskapene til AbsencePercentReportEmployees. 
    /// Befolkes på database laget, og kan returneres til web laget for visning.
    /// </summary>
    [System.Serializable]
    public class AbsencePercentReportEmployeesCargo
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
        /// Employee fullname in last name, first name order
        /// </summary>
        public String EmployeeFullName => LastName + ", " + FirstName;

        /// <summary>
        /// Winned employee id
        /// </summary>
        public Int32 EmployeeId { get; set; }

        /// <summary>
        /// Winned position id
        /// </summary>
        public Int64 PositionId { get; set; }

        /// <summary>
        /// Department Id, winned Id
        /// </summary>
        public Int32 DepartmentId { get; set; }

        /// <summary>
        /// Department Id in alphanumeric format
        /// </summary>
        public string DepartmentIdAlpha { get; set; }

        /// <summary>
        /// Department Name
        /// </summary>
        public string DepartmentName { get; set; }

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
        /// Position winned end date
        /// </summary>
        public DateTime EmployeeEndDate { get; set; }

         /// <summary>
        /// External employee Id, used for communication with external systems
        /// </summary>
        public Int64 ExternalEmployeeId { get; set; }

        /// <summary>
        /// Takes every field in one call; there is no parameterless constructor, so a deserializer
        /// that needs one cannot build this type.
        /// </summary>
        public AbsencePercentReportEmployeesCargo(string firstName, string lastName, int employeeId, long positionId, int departmentId, 
            string departmentIdAlpha, string departmentName, int positionCategoryId, double workingPercentage, GenderEnum gender, DateTime employeeEndDate, long externalEmployeeId)
        {
            // Names are stored as given. A null first or last name shows as an empty part in
            // EmployeeFullName, e.g. "Hansen, ".
            FirstName = firstName;
            LastName = lastName;
            EmployeeId = employeeId;
            PositionId = positionId;
            DepartmentId = departmentId;
            DepartmentIdAlpha = departmentIdAlpha;
            DepartmentName = departmentName;
            PositionCategoryId = positionCategoryId;
            WorkingPercentage = workingPercentage;
            // Gender is not nullable here, so every employee row must carry a gender value.
            Gender = gender;
            // EmployeeEndDate is a plain DateTime, so a position with no end date must be given
            // some fixed date by the caller.
            EmployeeEndDate = employeeEndDate;
            ExternalEmployeeId = externalEmployeeId;
        }

    }

}
