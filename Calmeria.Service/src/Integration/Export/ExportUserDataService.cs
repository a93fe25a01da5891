/*
 * Exports every row tied to one employee from a fixed set of database tables into per-table CSV
 * files, zips them and records the export in the audit log. CreateGdprReport walks GdprTables in
 * order and asks TableToCsv for each table's text. TableToCsv fetches rows through
 * ExportUserDataSqlDb, runs the two log tables through DecryptData, and formats the rows with
 * CreateCsv. A table that yields no data rows gets no file and no zip entry. The audit entry is
 * written last, after the zip has been built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess.Integration;
using Calmeria.Service.AuditLog;
using Calmeria.Service.Sikkerhet;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Export
{
    public class ExportUserDataService
    {
        private readonly ExportUserDataSqlDb _dataSqlDb;
        private readonly Ansatt.EmployeeService _employeeService;
        /// <summary>
        /// Public and mutable, so a caller may add or remove entries after construction.
        /// CreateGdprReport reads whatever the list holds at call time.
        /// </summary>
        public List<GdprReportCargo> GdprTables;
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExportUserDataService));

        public ExportUserDataService()
        {
            // Order here sets the order in which CSV files are written and added to the zip.
            // contingency_zone appears three times with different TableNameSuffix values, so each
            // entry gets its own file name instead of overwriting the previous one.
            GdprTables = new List<GdprReportCargo>
            {
                new GdprReportCargo("two_factor_auth_codes", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("two_factor_auth", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("aml_accumulated_sums", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("ansatt_avvik", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("ansatt_avvik_kalender", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("ansatt_data", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("ansatt_dato", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("ansatt_dato_jobb", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("ansatt_dato_merknad", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("ansatt_frigruppe_utvalg", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("skill_employee_assignment", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("work_schedule_overview_row", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("work_schedule_template_row", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("work_schedule_overview_published_shift_recipient", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("ansatt_fritekst", "employee", "employee_id", "ansatt_nr"),
                new GdprReportCargo("ansatt_jobb", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("ansatt_kalender", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("ansatt_ksted", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("ansatt_lonnsgruppe", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("Ansatt_Shiftplan", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("ansatt_status", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("ansatt_tillegg", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("AnsattLogg", "employee_position", "position_id", "AnsattNr"),
                new GdprReportCargo("AnsattFordelingsvalgJobb", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("AnsattFravaerBehandlingspunkt", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("AnsattFravaerSjekkpunkt", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("antall_vrak_overf", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("position_assignments", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("position_assignments_unwanted", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("daglig_resultat", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("deler_uttak", "employee_position", "position_id", "ansatt_nr"),



                new GdprReportCargo("employee", "employee", "employee_id", "employee_id", new List<string>{"password"}),
                new GdprReportCargo("employee_aml_setup", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("employee_children", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("employee_history", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("employee_notif", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("employee_position", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("EmployeeLog", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("data_monitor_position", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("ep_project_allocation", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("ep_project_allocation_log", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("exp_project_allocation", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("exp_project_allocation_day", "employee_position", "position_id", "position_id"),
                new GdprReportCargo("fast_overtidskode", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("fravaer", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("jobb_ansatt", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("logg_Ansatt", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("logg_Ansatt_data", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("logg_Ansatt_kalender", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("logg_Ansatt_lonnsgruppe", "employee_position","position_id", "ansatt_nr"),
                new GdprReportCargo("net_fravaerssjekk", "employee_position","position_id", "ansatt_nr"),
                new GdprReportCargo("PassordInfo", "employee", "employee_id", "ansatt_nr", new List<string>{"ForrigePassord1","ForrigePassord2","ForrigePassord3","ForrigePassord4"}),
                new GdprReportCargo("planlagt_fravaer", "employee_position","position_id", "ansatt_nr"),
                new GdprReportCargo("resultat_korreksjon", "employee_position","position_id", "ansatt_nr"),
                new GdprReportCargo("shift_reserve_date", "employee_position","position_id", "position_id"),
                new GdprReportCargo("shift_shift_request", "employee_position","position_id", "position_id"),
                new GdprReportCargo("stemplinger", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("TeamKnytting", "employee_position","position_id", "ansatt_nr"),
                new GdprReportCargo("Utlaan", "employee_position", "position_id", "ansatt_nr"),
                new GdprReportCargo("user_favourites_menu", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("menu_fav_created", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("employee_statuses", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("user_settings", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("aml_notification_log", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("aml_handle_violations", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("position_in_result_correction", "employee_position", "ansatt_nr", "ansatt_nr"),
                new GdprReportCargo("self_declared_sick_history", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("contingency_zone", "employee", "employee_id", "responsible_employee_id1", new List<string>{"responsible_employee_id2","responsible_employee_id3"}){ TableNameSuffix = "_responsible_employee1" },
                new GdprReportCargo("contingency_zone", "employee", "employee_id", "responsible_employee_id2", new List<string>{"responsible_employee_id1","responsible_employee_id3"}){ TableNameSuffix = "_responsible_employee2" },
                new GdprReportCargo("contingency_zone", "employee", "employee_id", "responsible_employee_id3", new List<string>{"responsible_employee_id1","responsible_employee_id2"}){ TableNameSuffix = "_responsible_employee3" },
                new GdprReportCargo("contingency_role", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("contingency_employee_marked_at_checkpoint", "employee", "employee_id", "employee_id"),
                new GdprReportCargo("web_push_registration", "employee", "employee_id", "employee_id") ,
                new GdprReportCargo("vacation_transfer_request", "employee", "employee_id", "employee_id")
            };
            // Both collaborators are created here rather than passed in, so every instance uses
            // its own ExportUserDataSqlDb and EmployeeService.
            _dataSqlDb = new ExportUserDataSqlDb();
            _employeeService = new Ansatt.EmployeeService();
        }

        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "This method makes calls to auditlogservice without passing a transaction, as it is called from top level.")]
        public void CreateGdprReport(string employeeId, string outFolder)
        {
            Log.TraceEntry(employeeId, outFolder);

            int employeeIdInt;

            // The id is parsed before any folder or file is touched, so a bad id fails with
            // nothing written. The string form is still used for file names and the query, while
            // the int is only needed for the audit log.
            if (!int.TryParse(employeeId, out employeeIdInt))
                throw new ArgumentException($"Unable to parse the employeeid string {employeeId} to a valid int.");

            if (!Directory.Exists(outFolder))
                Directory.CreateDirectory(outFolder);

            List<string> fileNames = new List<string>();

            foreach (var gdpr in GdprTables)
            {
                // Example: table ansatt_data, employee "42" and no suffix give ansatt_data_42.csv.
                // The third contingency_zone entry gives
                // contingency_zone_42_responsible_employee3.csv.
                string fileName = Path.Combine(outFolder ?? "", $"{gdpr.TableName}_{employeeId}{gdpr.TableNameSuffix}.csv");
                // The old file is removed before querying, so a table that now returns no data
                // leaves no stale CSV from an earlier run in the folder.
                DeleteFileIfExists(fileName);

                string csv = TableToCsv(gdpr, employeeId);

                // CreateCsv returns an empty string when there is at most one row, the column-name
                // row. Header-only tables are therefore skipped and never listed for zipping.
                if (string.IsNullOrEmpty(csv))
                    continue;

                using StreamWriter sw = new StreamWriter(fileName, true);
                // The using declaration closes the writer at the end of each loop pass, so every
                // file is flushed and released before the zip step reads it. Append mode changes
                // nothing because the file was just deleted. WriteLine adds one more line break
                // after the row block.
                sw.WriteLine(csv);
                fileNames.Add(fileName);
            }

            var zipFileName = outFolder + "\\gdprReport_" + employeeId + ".zip";
            // Any earlier zip for the same employee is removed before the new archive is created.
            DeleteFileIfExists(zipFileName);
            using (FileStream zipFile = new FileStream(zipFileName, FileMode.Create))
            {
                using ZipArchive zipArchive = new ZipArchive(zipFile, ZipArchiveMode.Create);
                // Entries use the bare file name, so the archive is flat and holds only the files
                // written in this run.
                foreach (string file in fileNames)
                    zipArchive.CreateEntryFromFile(file, Path.GetFileName(file));
            }

            // Runs only if every file and the zip were produced without an exception. It passes no
            // transaction, so the lookup and the save get none.
            AuditLogGdprReport(employeeIdInt, null);

            Log.TraceExit(zipFileName);
        }

        /// <summary> 
        /// Log an entry for AuditLog to store information about GDPR Report being generated
        /// </summary>
        /// <param name="employeeId"> The employee ID </param>
        /// <param name="transaction"> The database connection transaction </param>
        private void AuditLogGdprReport(int employeeId, ITransactionHelper transaction)
        {
            // The employee record is loaded only to copy its name and external id into the log
            // entry.
            var employee = _employeeService.GetEmployee(employeeId, transaction, true);
            var auditLogService = new AuditLogService();
            // Two keys are logged: the report type, given as the GDPRReport enum name, and an
            // employee block holding the id, name and external id.
            var logData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
            {
                [AuditLogDataKey.ReportType] = new List<AuditLogCargoData>
                {
                    new AuditLogCargoData(null, RapportTypeEnum.GDPRReport.ToString())
                }
            };

            var employeeCargo = new AuditLogCargoDataRaw(new List<AuditLogDataObject>
            {
                new AuditLogDataObject(AuditLogDataKey.Employee, null, employeeId),
                new AuditLogDataObject(AuditLogDataKey.Name, null, employee.Name),
                new AuditLogDataObject(AuditLogDataKey.ExternalEmployeeId, null, employee.ExternalEmployeeId),
            }, null);
            logData.Add(AuditLogDataKey.Employee, new List<AuditLogCargoData>
            {
                employeeCargo
            });

            // The identity is built from the exported employee's id, so the entry is attributed to
            // that employee. It is then saved with the same transaction used for the lookup.
            var cargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromEmployee(employeeId), AuditEventType.Report, logData);
            auditLogService.SaveNewLogEntry(cargo, transaction);
        }

        /// <summary> 
        /// Converts a sql database table to a csv format that can beused in a gdpr report.
        /// </summary>
        /// <param name="cargo"> cargo defining which column to use as per as where, and the table name </param>
        /// <param name="employeeId"> The employee that should be searched for in cargo.ColumnName </param>
        [Log]
        public string TableToCsv(GdprReportCargo cargo, string employeeId)
        {
            // Runs with no outer transaction.
            return TableToCsv(cargo, employeeId, null);
        }

        [Log]
        internal string TableToCsv(GdprReportCargo cargo, string employeeId, ITransactionHelper transaction)
        {
            // The lambda receives the transaction t supplied by DataHelper.TransactionWrapper, and
            // both query paths pass it on to ExportUserDataSqlDb.
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                string csv;

                // Only these two log tables go through decryption. Their text column is Tekst for
                // AnsattLogg and description for EmployeeLog, and every other table is formatted
                // as returned.
                if (cargo.TableName == "AnsattLogg" || cargo.TableName == "EmployeeLog")
                {
                    var columnName = cargo.TableName == "AnsattLogg" ? "Tekst" : "description";
                    var list = DecryptData(_dataSqlDb.TableToCsv(cargo, employeeId, t), columnName);
                    csv = CreateCsv(list);
                }
                else
                {
                    var list = _dataSqlDb.TableToCsv(cargo, employeeId, t);
                    csv = CreateCsv(list);
                }

                return csv;

            });
        }

        /// <summary>
        /// Expects the first array to be the column-name row. Each value is followed by ';', the
        /// last one included, and each row ends with Environment.NewLine. For example, rows
        /// {"id","name"} and {7,"x"} become "id;name;" and "7;x;" on two lines.
        /// </summary>
        public string CreateCsv(List<object[]> list)
        {
            string csvString = string.Empty;

            // A null list, an empty list or a list holding only the header row yields an empty
            // string, which callers treat as no data.
            if (list == null || list.Count <= 1)
                return csvString;

            StringBuilder strings = new StringBuilder();

            foreach (var o in list)
            {
                // Null rows are skipped without leaving an empty line.
                if (o == null)
                    continue;

                // A null value formats as empty text, so a null cell appears as just ';'.
                foreach (var t in o)
                    strings.Append($"{t};");

                strings.AppendLine();
            }
            return strings.ToString();
        }

        private void DeleteFileIfExists(string fileName)
        {
            if (File.Exists(fileName))
                File.Delete(fileName);
        }

        /// <summary>
        /// Changes the rows in place and returns the same list. Row 0 is read as column names, and
        /// its entries are cast to string, so it must hold strings or nulls.
        /// </summary>
        public List<object[]> DecryptData(List<object[]> list, string columnName)
        {
            if (list == null || list.Count <= 1)
                return list;

            // If the IsEncrypted column or the target column is missing, its index is -1 and no
            // row is altered.
            int colIsEncrypted = Array.FindIndex(list.First(), a => (string)a == "IsEncrypted");
            int colDescription = Array.FindIndex(list.First(), a => (string)a == columnName);

            // Starts at 1 to skip the header row.
            for (int i = 1; i < list.Count; i++)
            {
                // The IsEncrypted value must be a boxed int here, and any value above zero marks
                // the cell as encrypted.
                if (colIsEncrypted > -1 && colDescription > -1 && (int)list[i][colIsEncrypted] > 0)
                {
                    // All line breaks are removed after decryption so a multi-line text stays
                    // inside one CSV row; for example "a\r\nb" becomes "ab".
                    list[i][colDescription] = CryptoService.Decrypt((string)list[i][colDescription]).Replace(Environment.NewLine, string.Empty).Replace("\n", string.Empty);
                }
            }

            return list;
        }
    }
}
