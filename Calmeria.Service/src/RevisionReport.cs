/*
 * Builds a revision report of approvals. Rows from the RevisionReport query are merged into
 * approval periods per position and approver and written into an eight-column DataTable through
 * CreateRow. The base class helpers then turn that table into report XML with localized column
 * headers. _avdelingNrAlfa, set from a system value at the start of HentRapport, decides both the
 * type of the DeptNo column and which department number CreateRow stores.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

// ReSharper disable once CheckNamespace

namespace Calmeria.Service
{
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Report - not sure if we need transactions")]
    internal class RevisionReport : RapportBase
    {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(RevisionReport));
        private bool _avdelingNrAlfa;
        #region Constructors
        public RevisionReport()
        {
            _log.TraceEntry();
            _rapportType = RapportTypeEnum.RevisionReport;
            _log.TraceExit();
        }

        #endregion

        /// <summary>
        /// Walks the query rows in order and compares each one with the next. A period continues
        /// while the next row has the same PositionId and ApprovedBy and an ApprovedDate at most
        /// one whole day later. Only neighbouring rows are compared, so rows must arrive grouped by
        /// position and approver and ordered by date. The last row always closes the open period,
        /// and with no rows the table stays empty.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            _log.TraceEntry();
            DataSet dsTidResultatTabell;
            DataSet ds;
            var doc = new XmlDocumentSerializable();
            var db = new RapporteringSqlDB();
            long positionId;
            long nextPositionId;
            DateTime nextDate;
            // Latest ApprovedByDate in the current period; reset to the minimum value after each
            // emitted row.
            DateTime oldDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            // ApprovedDate of the first row of the current period.
            DateTime periodestart = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            int deptNo;
            string dept;
            string nextApproved;

            var grSrv = new Service.Grunndata.GrunndataService();

            SettSpraakkode();
            Tittel = WinTid.RevisionReportTitle;

            try
            {
                var strAvdelingNrAlfa = grSrv.HentWTSystemVerdi(wtSystemNokkelEnum.avdeling_nr_alfa);
                if (!string.IsNullOrEmpty(strAvdelingNrAlfa) && strAvdelingNrAlfa != "0")
                {
                    _avdelingNrAlfa = true;
                }

                var rptCargo = RapportAssembler.CreateRevisionReportCargo(this);

                ds = db.RevisionReport(rptCargo, transaction);
                var lengthOfJob = new TimeSpan();

                // create table
                dsTidResultatTabell = new DataSet();

                // Typed string for alphanumeric department numbers and int otherwise, matching the
                // value CreateRow stores.
                var colDeptNo = _avdelingNrAlfa ? new DataColumn("DeptNo", typeof(string)) : new DataColumn("DeptNo", typeof(int));
                var colDepartment = new DataColumn("Department", typeof(string));
                var colEmployeeNo = new DataColumn("EmployeeNo", typeof(long));
                var colEmployeeName = new DataColumn("EmployeeName", typeof(string));
                var colFrom = new DataColumn("From", typeof(DateTime));
                var colTo = new DataColumn("To", typeof(DateTime));
                var colApprovedBy = new DataColumn("ApprovedBy", typeof(string));
                var colApprovedByDate = new DataColumn("ApprovedByDate", typeof(DateTime));

                var tab = new DataTable("Table");
                tab.Columns.AddRange(new[] { colDeptNo, colDepartment, colEmployeeNo, colEmployeeName, colFrom, colTo, colApprovedBy, colApprovedByDate });

                for (var i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    var dr = ds.Tables[0].Rows[i];
                    var employeeNo = Convert.ToInt64(dr["EmployeeNo"]);
                    positionId = Convert.ToInt64(dr["PositionId"]);
                    var empName = (string)dr["EmployeeName"];
                    var doneWhen = (DateTime)dr["ApprovedDate"];
                    var doneBy = Convert.ToString(dr["ApprovedBy"]);

                    // Hent 'høyeste dato'
                    if (oldDate < (DateTime) dr["ApprovedByDate"])
                        oldDate = (DateTime) dr["ApprovedByDate"];

                    // DeptNo is cast to int even in alphanumeric mode, so the query has to return
                    // it non-null; a null DeptNoAlfa becomes an empty string.
                    deptNo = (int) dr["DeptNo"];
                    var deptNoAlfa = dr["DeptNoAlfa"] == DBNull.Value ? string.Empty : (string)dr["DeptNoAlfa"];
                    dept = (string)dr["Department"];

                    if (i == 0)
                    {
                        // The first row opens the first period.
                        periodestart = doneWhen;
                    }

                    // Last row
                    if (i == ds.Tables[0].Rows.Count - 1)
                    {
                        // Create row
                        CreateRow(deptNo, deptNoAlfa, dept, employeeNo, empName, periodestart, doneWhen, doneBy, oldDate, tab);
                    }
                    else
                    {
                        // The period closes when the next row has another position or approver, or
                        // when TimeSpan.Days of the date gap is above 1. Approvals on days 1, 2
                        // and 3 stay one period, and a next approval on day 6 (gap 3) starts a new
                        // one. A gap of one day and some hours still has Days equal to 1 and
                        // merges.
                        DataRow drNeste = ds.Tables[0].Rows[i + 1];
                        nextPositionId = Convert.ToInt64(drNeste["PositionId"]);
                        nextApproved = Convert.ToString(drNeste["ApprovedBy"]);
                        nextDate = (DateTime)drNeste["ApprovedDate"];

                        lengthOfJob = nextDate - doneWhen;
                        if (nextPositionId != positionId ||
                            nextApproved != doneBy ||
                            lengthOfJob.Days > 1)
                        {
                            // The emitted row runs from periodestart to this row's ApprovedDate
                            // and takes the employee, department and approver from this last row
                            // of the period.
                            CreateRow(deptNo, deptNoAlfa, dept, employeeNo, empName, periodestart, doneWhen, doneBy, oldDate, tab);

                            // The next row opens the new period with a fresh maximum approval
                            // date.
                            periodestart = nextDate;
                            oldDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                        }
                    }
                }
                dsTidResultatTabell.Tables.Add(tab);
            }
            catch (Exception ex)
            {
                _log.TraceCatch(ex);
                throw;
            }

            // definer rapport - lag xml dokument 
            var formatParameters = new FormatParameters
            {
                Kolonner = new[] {
                            "DeptNo",
                            "Department",
                            "EmployeeNo",
                            "EmployeeName",
                            "From",
                            "To",
                            "ApprovedBy",
                            "ApprovedByDate"
                        },
                DatoKolonner = new[] { "From", "To", "ApprovedByDate" }
            };
            // GetXml serializes the DataSet. The format parameters give the column order and mark
            // From, To and ApprovedByDate as date columns.
            doc.LoadXml(dsTidResultatTabell.GetXml());
            doc = GenererRapportXML(doc, formatParameters, true, false);

            // Bytt overskriftene på kolonnene
            var kolonner = new string[] {
                        WinTid.AvdelingFormAvdelingNr,
                        WinTid.WinTid_Generell_Avdeling,
                        WinTid.WinTid_Generell_Ansattnr,
                        WinTid.WinTid_Generell_Ansatt,
                        WinTid.WinTid_Vedlikehold_FraDato,
                        WinTid.Rapporter_TilDato,
                        WinTid.RevisionReportApprovedBy,
                        WinTid.WinTid_Generell_Dato
            };
            // The eight localized headers replace the column names in the same order as Kolonner.
            doc = ByttKolonneOverskrifter(doc, kolonner);

            _log.TraceExit(doc);
            return new List<XmlDocumentSerializable> {doc};
        }

        /// <summary>
        /// Appends one period row; the DeptNo cell gets the alphanumeric or the numeric department
        /// number to match the column type chosen in HentRapport.
        /// </summary>
        private void CreateRow(int deptNo, string deptNoAlfa, string department, long empNo, string employee, DateTime from, DateTime to, string approved, DateTime approvedByDate, DataTable table)
        {
            // Create row
            var tableRow = table.NewRow();
            if (_avdelingNrAlfa)
            {
                tableRow["DeptNo"] = deptNoAlfa;
            }
            else
            {
                tableRow["DeptNo"] = deptNo;
            }
            tableRow["Department"] = department;
            tableRow["EmployeeNo"] = empNo;
            tableRow["EmployeeName"] = employee;
            tableRow["From"] = from;
            tableRow["To"] = to;
            tableRow["ApprovedBy"] = approved;
            tableRow["ApprovedByDate"] = approvedByDate;

            table.Rows.Add(tableRow);
            // AcceptChanges marks the added row Unchanged, so the table holds no pending changes.
            tableRow.AcceptChanges();
        }
    }
}
