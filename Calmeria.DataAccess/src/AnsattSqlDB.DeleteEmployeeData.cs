/*
 * Runs parameterized SQL against employee-related tables for one part of the AnsattSqlDB
 * data-access class. It moves rows from one employee number to another, deletes an employee's rows
 * table by table, reads and writes job-to-employee links in jobb_ansatt, checks whether a wage
 * table number is in use, lists vacation balances, writes a holiday transfer and lists employees
 * by wage group. Nearly every method builds SQL text from DataHelper.GetParameterName placeholders
 * and a parameter array whose names match them, then runs it through an IDataHelper fetched for
 * that call. When the ITransactionHelper argument is null, the helper overload without a
 * transaction is used; otherwise the command goes out with the caller's transaction. The vacation
 * balance listing goes through SqlInPartHelper and DapperHelper instead.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Ansatt.HolidayTransfer;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Calmeria.DataAccess
{
    public partial class AnsattSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Moves every dialog row from oldAnsattNr to newAnsattNr with one UPDATE and leaves other
        /// employees' rows untouched. The row count is not checked, so an old number with no dialog
        /// rows changes nothing and raises nothing here. The statement runs through ExecuteReader,
        /// and the returned reader is only closed, never read.
        /// </summary>
        public void ChangeEmployeeIDInDialog(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            // The SQL holds only placeholder names, and the values travel in the parameter array
            // below. The names "newAnsattNr" and "oldAnsattNr" must therefore stay identical in
            // both places, or a placeholder is left without a value.
            string sql = "update dialog set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") + " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr),
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
                };

                // A null transaction selects the overload without a transaction argument. A
                // non-null one sends the update inside the caller's transaction, so it commits or
                // rolls back together with the caller's other work in that transaction.
                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                // dr is still null when ExecuteReader throws, hence the null check. The finally
                // block closes the reader on both success and failure, so a failed update does not
                // leave it open.
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Applies the same re-pointing to jobb_ansatt, so every job link held by oldAnsattNr is
        /// handed to newAnsattNr. The code does not check whether the new number already holds a
        /// link to the same job.
        /// </summary>
        public void ChangeEmployeeIDInJobbAnsatt(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            // The same two placeholder names as in the dialog update, paired with the parameter
            // array below by name.
            string sql = "update jobb_ansatt set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") + " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr),
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Applies the same UPDATE pattern to the kampanje table, matching on its ansatt_nr column.
        /// </summary>
        public void ChangeEmployeeIDInKampanje(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "update kampanje set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") + " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr),
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Applies the same UPDATE pattern to KroniskSyk. This table's column is spelled ansattnr,
        /// without the underscore the other tables use, so SQL copied from a neighbouring method
        /// will not fit it unchanged.
        /// </summary>
        public void ChangeEmployeeIDInKroniskSyk(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "update KroniskSyk set ansattnr = " + DataHelper.GetParameterName("newAnsattNr") + " where ansattnr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr),
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Applies the same UPDATE pattern to the Utlaan table, matching on ansatt_nr.
        /// </summary>
        public void ChangeEmployeeIDInUtlaan(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "update Utlaan set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") + " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr),
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Applies the same UPDATE pattern to AnsattFravaerSjekkpunkt, matching on ansatt_nr.
        /// DeleteAnsattFravaerSjekkpunktForEmployee further down removes rows from the same table
        /// by the same column.
        /// </summary>
        public void ChangeEmployeeIDInAnsattFravaerSjekkpunkt(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldAnsattNr, newAnsattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "update AnsattFravaerSjekkpunkt set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") + " where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("newAnsattNr", newAnsattNr),
                    DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }


        /// <summary>
        /// Metoden sletter alle jobber som er markert av ansatt med oppgitt nr.
        /// </summary>
        public void DeleteJobbAnsattForEmployee(long ansattNr,  ITransactionHelper transaction)
        {
            // Removes every jobb_ansatt link for the employee in one DELETE, and zero matching
            // rows is not treated as an error. ListAllJobbEmbloyee reads the same rows by the same
            // column, so after this call it returns an empty list for that number within the same
            // transaction.
            Log.TraceEntry(ansattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            // The single placeholder "ansattNr" pairs with the one parameter in the array below.
            string sql = "delete from jobb_ansatt where ansatt_nr = " + DataHelper.GetParameterName("ansattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("ansattNr", ansattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Metoden sletter fritekstinformasjon med oppgitt fritekst-id.
        /// </summary>
        public void DeleteAuxiliaryInfoEmployee(string fritekstId, ITransactionHelper transaction)
        {
            // Deletes by fritekst_id, a string key, not by employee number, so the caller must
            // already know which free-text row to remove. An id that matches nothing deletes
            // nothing.
            Log.TraceEntry(fritekstId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "delete from fritekst where fritekst_id = " + DataHelper.GetParameterName("fritekstId");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("fritekstId", fritekstId)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Metoden sletter all frigrupperegistrert på ansatt med oppgitt nr.
        /// </summary>
        public void DeleteAnsattFrigruppeUtvalgForEmployee(long ansattNr, ITransactionHelper transaction)
        {
            // Deletes every Ansatt_frigruppe_utvalg row whose ansatt_nr equals the given number.
            Log.TraceEntry(ansattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "delete from Ansatt_frigruppe_utvalg where ansatt_nr = " + DataHelper.GetParameterName("ansattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("ansattNr", ansattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Metoden sletter all informasjon registrert på dialog med oppgitt ansattnr.
        /// </summary>
        public void DeleteDialogForEmployee(long ansattNr, ITransactionHelper transaction)
        {
            // Deletes every dialog row for the employee. ChangeEmployeeIDInDialog is the
            // counterpart that keeps those rows and moves them to another number instead.
            Log.TraceEntry(ansattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "delete from dialog where ansatt_nr = " + DataHelper.GetParameterName("ansattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("ansattNr",  ansattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Metoden sletter all informasjon registrert på webber med oppgitt ansattnr.
        /// </summary>
        public void DeleteWebberForEmployee(long ansattNr, ITransactionHelper transaction)
        {
            // Deletes every Webber row whose ansatt_nr equals the given number. Zero matching rows
            // changes nothing and raises nothing here.
            Log.TraceEntry(ansattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "delete from Webber where ansatt_nr = " + DataHelper.GetParameterName("ansattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("ansattNr", ansattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Metoden sletter all informasjon registrert på kampanje med oppgitt ansattnr.
        /// </summary>
        public void DeleteKampanjeForEmployee(long ansattNr, ITransactionHelper transaction)
        {
            // Deletes every kampanje row for the employee, the removing counterpart of
            // ChangeEmployeeIDInKampanje.
            Log.TraceEntry(ansattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "delete from kampanje where ansatt_nr = " + DataHelper.GetParameterName("ansattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("ansattNr", ansattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Metoden sletter all informasjon registrert på fraværsbehandlingspunkter med oppgitt ansattnr.
        /// </summary>
        public void DeleteAnsattFravaerBehandlingspunktForEmployee(long ansattNr, ITransactionHelper transaction)
        {
            // Deletes every AnsattFravaerBehandlingspunkt row whose ansatt_nr equals the given
            // number.
            Log.TraceEntry(ansattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "delete from AnsattFravaerBehandlingspunkt where ansatt_nr = " + DataHelper.GetParameterName("ansattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("ansattNr", ansattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Metoden sletter all informasjon registrert på fraværssjekkpunkter med oppgitt ansattnr.
        /// </summary>
        public void DeleteAnsattFravaerSjekkpunktForEmployee(long ansattNr, ITransactionHelper transaction)
        {
            // Deletes every AnsattFravaerSjekkpunkt row for the employee, the removing counterpart
            // of ChangeEmployeeIDInAnsattFravaerSjekkpunkt.
            Log.TraceEntry(ansattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "delete from AnsattFravaerSjekkpunkt where ansatt_nr = " + DataHelper.GetParameterName("ansattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("ansattNr", ansattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Metoden sletter all informasjon registrert på kronisk syk med oppgitt ansattnr.
        /// </summary>
        public void DeleteEmployeeInKroniskSyk(long ansattNr, ITransactionHelper transaction)
        {
            // Deletes from KroniskSyk by its ansattnr column, spelled without an underscore as in
            // ChangeEmployeeIDInKroniskSyk.
            Log.TraceEntry(ansattNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            string sql = "delete from KroniskSyk where ansattnr = " + DataHelper.GetParameterName("ansattNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("ansattNr", ansattNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns one row per non-deleted position for each selected employee. Employee-level
        /// columns such as names and vacation allowances repeat on every position row of the same
        /// employee. An employee is selected when the id filter admits them and their start date is
        /// on or before date. Unlike most methods here, this one writes no trace entries.
        /// </summary>
        public IEnumerable<HolidayTransferVacationBalanceCargo> ListEmployeeVacationBalance(
             IEnumerable<int> employeeIds
            ,DateTime date 
            ,ITransactionHelper transaction
        )
        {
            // get helper object
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Each column alias equals a HolidayTransferVacationBalanceCargo property name, which
            // is how Dapper maps the column onto the cargo. A renamed alias or property leaves
            // that property at its default without an error. The employee row with id -999 is
            // always excluded. {0} is a string.Format slot, so any literal brace added to this SQL
            // must be doubled.
            string sql = @"
                SELECT e.employee_id EmployeeId,
                    e.external_employee_id ExternalEmployeeId,
                    ep.position_id PositionId,
                    ep.department_id DepartmentId,
                    e.last_name LastName,
                    e.first_name FirstName,
                    ep.working_percentage WorkingPercentage,
                    e.employee_start_date EmployeeStartDate,
                    e.birth_date BirthDate,
                    e.vacation_allowance_original VacationAllowanceOriginal,
                    e.vacation_allowance_current VacationAllowanceCurrent,
                    e.vacation_transfer_year VacationTransferYear,
                    e.vacation_counted_in_days VacationCountedInDays,
                    ep.position_start_date PositionStartDate,
                    ep.position_end_date PositionEndDate
                FROM employee e JOIN employee_position ep ON e.employee_id=ep.employee_id
                    WHERE e.employee_id <> -999 AND e.employee_start_date <= " + DataHelper.GetParameterName(nameof(date)) + @" AND ({0}) AND ep.deleted = 0
                ORDER BY e.employee_id, ep.position_id";

            IEnumerable<HolidayTransferVacationBalanceCargo> data;

            // The helper receives the caller's transaction and is disposed when this using block
            // ends, after the query call has returned.
            using (SqlInPartHelper caseInPartHelper = new SqlInPartHelper(transaction, 200, 0, $"{nameof(ListEmployeeVacationBalance)}"))
            {
                
                // A null or empty id list puts 1=1 into the slot, so the filter reads AND (1=1)
                // and every employee meeting the other conditions is returned. With a non-empty
                // list, the slot holds whatever GetInPart builds for column ep.employee_id from
                // those ids.
                string employeesInPart = (employeeIds != null && employeeIds.Any()) ? caseInPartHelper.GetInPart(employeeIds, "ep.employee_id") : "1=1";

                // The anonymous object's property is called date, and the placeholder was built
                // from nameof(date). Dapper binds the value by that name, so both must keep it.
                data = DapperHelper.Query<HolidayTransferVacationBalanceCargo>(
                    string.Format(sql, employeesInPart),
                    new { date },
                    transaction
                );
            }

            return data;
        }

        /// <summary>
        /// Writes a holiday transfer onto one employee row. It sets the original and current
        /// allowance, the transfer year and last year's allowance from the cargo.
        /// vacation_remaining is set to RightToThisYear minus currentVacationBalance. For example,
        /// RightToThisYear 25 and a balance of 10 store 15, and equal values store 0.
        /// </summary>
        public void TransferEmployeeHolidays(EmployeeHolidayTransferCargo employee, int transferYear, double currentVacationBalance, ITransactionHelper transaction)
        {
            Log.TraceEntry(employee, transferYear, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            // The placeholder for vacation_remaining is named "0", which is only a parameter name
            // and not the value written. The extra condition employee_id <> -999 keeps that row
            // from being updated even when the cargo's EmployeeId is -999.
            string sql = "UPDATE employee SET vacation_allowance_original=" + DataHelper.GetParameterName("EarnedHolidayThisYear")
                + ",vacation_allowance_current=" + DataHelper.GetParameterName("RightToThisYear")
                + ",vacation_transfer_year=" + DataHelper.GetParameterName("transferYear")
                + ",vacation_allowance_last_year=" + DataHelper.GetParameterName("RightToLastYear")
                + ",vacation_remaining=" + DataHelper.GetParameterName("0")
                + " WHERE employee_id=" + DataHelper.GetParameterName("EmployeeId") + " AND employee_id <> -999";


            try
            {
                // Each double value passes through DoubleMinToDBNull before binding, including the
                // computed difference for vacation_remaining. transferYear and EmployeeId are
                // bound as they are.
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("EarnedHolidayThisYear", DataHelper.DoubleMinToDBNull(employee.EarnedHolidayThisYear)),
                    DataHelper.GetParameter("RightToThisYear", DataHelper.DoubleMinToDBNull(employee.RightToThisYear)),
                    DataHelper.GetParameter("transferYear", transferYear),
                    DataHelper.GetParameter("RightToLastYear", DataHelper.DoubleMinToDBNull(employee.RightToLastYear)),
                    DataHelper.GetParameter("0", DataHelper.DoubleMinToDBNull(employee.RightToThisYear - currentVacationBalance)),
                    DataHelper.GetParameter("EmployeeId", employee.EmployeeId)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Metoden registrerer at en ansatt er tilknyttet til et jobb, med oppgitt ansattnr, jobbnr
        /// og status.
        /// </summary>
        public void AddJobEmployee(JobEmployeeCargo cargo, ITransactionHelper transaction)
        {
            // Inserts one jobb_ansatt row and logs entry only. The INSERT has no column list, so
            // the three values fill the table's columns in their declared order: job number,
            // employee number, status. Adding or reordering columns in that table changes what
            // this statement does.
            Log.TraceEntry(cargo, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            string preparedStatement = "INSERT INTO jobb_ansatt VALUES(" +
                DataHelper.GetParameterName("JobbNr") + "," +
                DataHelper.GetParameterName("EmployeeNr") + "," +
                DataHelper.GetParameterName("Status") + ")";

            IDataParameter[] dataParameters = new IDataParameter[]
            {
                DataHelper.GetParameter("JobbNr", cargo.JobbNr),
                DataHelper.GetParameter("EmployeeNr", cargo.EmployeeNr),
                DataHelper.GetParameter("Status", cargo.Status)
            };

            if (transaction == null)
            {
                // ExecuteNonQuery is used here instead of ExecuteReader, so there is no reader to
                // close and no try/finally is needed.
                dataHelper.ExecuteNonQuery(CommandType.Text, preparedStatement, dataParameters);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, preparedStatement, dataParameters);
            }
        }

        /// <summary>
        /// Metoden henter alle jobber en ansatt er tilknyttet til, med oppgitt ansattnr.
        /// </summary>
        public List<JobEmployeeCargo> ListAllJobbEmbloyee(long nr, ITransactionHelper transaction)
        {
            // Reads every jobb_ansatt row for employee number nr. The result is an empty list,
            // never null, when the employee has no links.
            Log.TraceEntry(nr, transaction);

            // setup reader object
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            List<JobEmployeeCargo> attachments = new List<JobEmployeeCargo>();
            // select * is used, so which columns JobEmployeeCargoReader finds depends on the
            // table's current columns.
            string sql = "select * from jobb_ansatt where ansatt_nr = " + DataHelper.GetParameterName("nr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                DataHelper.GetParameter("nr", nr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }

                // The reader wrapper is built once over dr and queried after each successful Read.
                // Every row produces a new JobEmployeeCargo, so list entries are separate objects.
                JobEmployeeCargoReader jobbAnsatt = new JobEmployeeCargoReader(dr);

                while (dr.Read())
                {
                    attachments.Add(new JobEmployeeCargo(jobbAnsatt.JobbNr, jobbAnsatt.AnsattNr, jobbAnsatt.Status));
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            return attachments;
        }

        /// <summary>
        /// Metoden henter alle ansatte tilknyttet jobben med oppgitt jobbnr.
        /// </summary>
        public List<JobEmployeeCargo> ListAllEmployeeForJobb(long jobbNr, ITransactionHelper transaction)
        {
            // Reads every jobb_ansatt row for jobbNr, giving all employees linked to that job. The
            // result is an empty list when there are none.
            Log.TraceEntry(jobbNr, transaction);

            // setup reader object
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            List<JobEmployeeCargo> attachments = new List<JobEmployeeCargo>();
            // The filter is on jobb_nr, where ListAllJobbEmbloyee filters on ansatt_nr; the row
            // mapping is the same in both.
            string sql = "select * from jobb_ansatt where jobb_nr = " + DataHelper.GetParameterName("jobbNr");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("jobbNr", jobbNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }

                JobEmployeeCargoReader jobbAnsatt = new JobEmployeeCargoReader(dr);

                while (dr.Read())
                {
                    attachments.Add(new JobEmployeeCargo(jobbAnsatt.JobbNr, jobbAnsatt.AnsattNr, jobbAnsatt.Status));
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            return attachments;
        }

        /// <summary>
        /// Metoden henter informasjon om en angitt ansatts's forhold til en oppgitt jobb..
        /// </summary>
        public JobEmployeeCargo GetEmployeeJobStateCargo(long employeeId, long jobId, ITransactionHelper transaction)
        {
            // Looks up the link between one employee and one job. It returns null when no such row
            // exists.
            Log.TraceEntry(employeeId, jobId, transaction);

            // setup reader object
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            JobEmployeeCargo retJobbAnsatt = null;
            // Unlike the list methods, this query names its three columns explicitly, which are
            // the ones the JobEmployeeCargoReader properties read.
            string sql = "SELECT jobb_nr, ansatt_nr, meldt_status FROM jobb_ansatt WHERE " +
                "jobb_nr = " + DataHelper.GetParameterName("jobId") +
                " AND ansatt_nr = " + DataHelper.GetParameterName("employeeId");

            try
            {
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("jobId", jobId),
                    DataHelper.GetParameter("employeeId", employeeId)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }

                JobEmployeeCargoReader jobbAnsatt = new JobEmployeeCargoReader(dr);

                // Only the first row is read. If several rows share the same job and employee
                // pair, the rest are ignored.
                if (dr.Read())
                {
                    retJobbAnsatt = new JobEmployeeCargo(jobbAnsatt.JobbNr, jobbAnsatt.AnsattNr, jobbAnsatt.Status);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            // The trace exit records the result, which is null when the pair was not found.
            Log.TraceExit(retJobbAnsatt);
            return retJobbAnsatt;
        }

        /// <summary>
        /// Metoden oppdaterer informasjon om en ansatte's status knyttet til en gitt jobb.
        /// </summary>
        public void UpdateEmployeeJobStatus(long employeeNr, long jobNr, JobbStatusEnum status, ITransactionHelper transaction)
        {
            // Sets meldt_status for one job and employee pair. A pair with no row changes nothing
            // and raises nothing here.
            Log.TraceEntry(employeeNr, jobNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            // The status placeholder is named "GetHashCode" after the call that produces its
            // value.
            string sql = "update jobb_ansatt set meldt_status = " + DataHelper.GetParameterName("GetHashCode") +
                " where jobb_nr = " + DataHelper.GetParameterName("jobNr") +
                " and ansatt_nr = " + DataHelper.GetParameterName("employeeNr");

            try
            {
                // The status is bound as status.GetHashCode(). For an enum backed by int this
                // equals the member's numeric value, so meldt_status receives the enum's number.
                IDataParameter[] dataParameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("GetHashCode", status.GetHashCode()),
                    DataHelper.GetParameter("jobNr", jobNr),
                    DataHelper.GetParameter("employeeNr", employeeNr)
                };

                if (transaction == null)
                {
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                }
                else
                {
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Reports whether any ansatt row references the given lonnsarttabell number.
        /// </summary>
        public bool CheckIfWageTypeInUse(int lonnsarttabellNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(lonnsarttabellNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] dataParameters = new IDataParameter[]
            {
                DataHelper.GetParameter("lonnsarttabellNr", lonnsarttabellNr)
            };

            // COUNT(*) always returns one row, so the scalar is a number even when nothing
            // matches.
            string sql = "SELECT COUNT(*) FROM ansatt WHERE lonnsarttabell_nr =" + DataHelper.GetParameterName("lonnsarttabellNr");
            // The scalar is converted to int and compared with zero. A count of 3 gives true, and
            // a count of 0 gives false.
            bool result = Convert.ToInt32((transaction == null) ? dataHelper.ExecuteScalar(CommandType.Text, sql, dataParameters)
                                                                : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, dataParameters)) != 0;

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Metoden henter alle ansatte som tilhører en lønnsgruppe.
        /// </summary>
        public List<long> ListAllEmployeesInWageGroups(List<int> wageGroupIdList, DateTime exportEndDate, RegistrationMethodEnum registrationMethod, ITransactionHelper transaction)
        {
            // Returns the ansatt_nr of employees whose current wage group, as of exportEndDate, is
            // in wageGroupIdList. registrationMethod further narrows the result by
            // default_job_selection.
            Log.TraceEntry(wageGroupIdList, exportEndDate, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dr = null;

            List<long> retEmployeeIdList = new List<long>();

            // define the usage of the IN part
            string inPart = SQLHelper.ExpandInClause("lonnsgruppe_nr IN ({0})", wageGroupIdList);

            // The correlated subquery picks, for each ansatt_nr, the latest
            // ansatt_lonnsgruppe_fra_dato on or before exportEndDate. Only the wage group row in
            // force at that date counts. For example, with rows from T1 and T2 and T1 <=
            // exportEndDate < T2, only the T1 row qualifies. If that row's group is not in the
            // list, the employee is excluded even if an older row's group is. The join matches
            // ansatt_nr against ep.position_id, and only non-deleted positions are kept.
            string sql = string.Format("SELECT ansatt_nr FROM ansatt_lonnsgruppe al join employee_position ep on al.ansatt_nr = ep.position_id WHERE ({0}) AND ansatt_lonnsgruppe_fra_dato=" +
                                       "(select Max(ansatt_lonnsgruppe_fra_dato) FROM ansatt_lonnsgruppe WHERE ansatt_lonnsgruppe_fra_dato<=" + DataHelper.GetParameterName("exportEndDate") + " AND ansatt_nr=al.ansatt_nr) AND ep.deleted = 0", inPart);

            // Each case appends a condition on default_job_selection, except All. Because NULL
            // fails both "<> 3" and "= 3" in SQL, rows with a NULL default_job_selection appear
            // only under All.
            switch (registrationMethod)
            {
                case RegistrationMethodEnum.All:
                    // legg til intet
                    break;

                // Production keeps only rows whose default_job_selection differs from 3.
                case RegistrationMethodEnum.Production:
                    //ansatt skal ikke melde med passord eller koder, dvs alle som er tatt ut til å kunne melde ut
                    sql += " AND ep.default_job_selection <> 3";
                    break;

                // Any registration method other than All or Production falls into this branch and
                // keeps only rows with default_job_selection 3.
                case RegistrationMethodEnum.ProjectAllocation:
                default:
                    //ansatt må melde med passord eller koder, dvs alle som kan taes ut til å melde om på jobb 
                    // kun ansatte som kan melde på jobb
                    sql += " AND ep.default_job_selection = 3";
                    break;
            }

            // An empty wage group list skips the query entirely, and the method returns an empty
            // list.
            if (wageGroupIdList.Count > 0)
            {
                try
                {
                    // The export end date is converted with DateTime2dbDateTimeFormat before
                    // binding, and it is the only bound parameter. The wage group ids are already
                    // expanded into the SQL text.
                    IDataParameter[] dataParameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("exportEndDate", DataHelper.DateTime2dbDateTimeFormat(exportEndDate))
                    };

                    if (transaction == null)
                    {
                        dr = dataHelper.ExecuteReader(CommandType.Text, sql, dataParameters);
                    }
                    else
                    {
                        dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, dataParameters);
                    }

                    while (dr.Read())
                    {
                        // The first column is ansatt_nr, converted to long. The list is not
                        // deduplicated, so it holds one entry per result row.
                        retEmployeeIdList.Add(Convert.ToInt64(dr[0]));
                    }
                }
                finally
                {
                    if (dr != null)
                        dr.Close();
                }
            }

            // The trace exit records the collected list, which is empty when nothing matched or
            // the query was skipped.
            Log.TraceExit(retEmployeeIdList);
            return retEmployeeIdList;
        }
    }
}
