using System;

namespace Calmeria.Cargo.Rapportering
{
	/// <summary>
	/// A flat row pairing one department with one assigned user; a user in several departments
	/// appears once per department.
	/// </summary>
	[Serializable]
	public class DepartmentsWithAssignedUsersReportCargo
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="DepartmentsWithAssignedUsersReportCargo" /> class.
        /// </summary>
        public DepartmentsWithAssignedUsersReportCargo() { }

		/// <summary>
		/// DepartmentIdAlpha is kept alongside the numeric DepartmentId.
		/// </summary>
		public DepartmentsWithAssignedUsersReportCargo(int departmentId, string departmentIdAlpha, string departmentName, string userId, string userName)
		{
			UserId = userId;
			UserName = userName;
			DepartmentId = departmentId;
			DepartmentIdAlpha = departmentIdAlpha;
			DepartmentName = departmentName;
		}

        /// <summary>
        /// Gets or sets the department id.
        /// </summary>
        /// <value>The department id.</value>
        public int DepartmentId { get; set; }

        /// <summary>
        /// Gets or sets the department id alpha.
        /// </summary>
        /// <value>The department id alpha.</value>
        public string DepartmentIdAlpha { get; set; }

        /// <summary>
        /// Gets or sets the name of the department.
        /// </summary>
        /// <value>The name of the department.</value>
        public string DepartmentName { get; set; }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        /// <value>The user id.</value>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName { get; set; }
	}
}
