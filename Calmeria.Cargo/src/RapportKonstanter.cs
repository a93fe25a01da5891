/*
 * String constants for the names of the XSL and XSLT files used for reports.
 */
using System;

namespace Calmeria.Cargo
{
    [Serializable]
    public class RapportKonstanter
    {
        public const string RAPPORT_XSLT = "Rapport.xslt";
        public const string RAPPORT_XSL = "Rapport.xsl";
        public const string ATTENDANCEREPORT_XSLT = "AttendanceReport.xslt";
        public const string ATTENDANCEREPORT_XSL = "AttendanceReport.xsl";
        public const string EMPLOYEEINFORMATIONREPORT_XSLT = "EmployeeInformationReport.xslt";
    }
}
