/*
 * Wraps data-layer and shift-service calls for employee positions, job assignments, wage groups
 * and position filter fields in tracing and transaction handling. Most methods come in pairs: a
 * public overload passes a null transaction, and an internal overload opens its own transaction
 * when given null or joins the caller's. A method that opens its own transaction aborts it on
 * failure and finalizes it at the end. The filter-field methods form a chain: the raw per-position
 * dictionary is trimmed, then flattened and merged into one comma-joined value per filter type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using log4net;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.DataAccess;
using Calmeria.Service.Jobb;
using Calmeria.Service.ShiftService;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using Pluralize.NET;
using Calmeria.Cargo.Ansatt.HolidayTransfer;
using Calmeria.Cargo.ShiftPlan;
using SupportLibrary.Logging;

namespace Calmeria.Service.Ansatt
{
    public partial class AnsattService : AbstractService
    {
        /// <summary>
        /// Removes this position's requests from published shifts dated from today onward, inside
        /// the caller's transaction or one it opens itself.
        /// </summary>
        internal void DeletePositionsShiftRequestsForFutureShifts(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            // With a null transaction the method owns the object returned here, so it aborts it on
            // failure and finalizes it in the finally block. With a caller's transaction it does
            // neither, which leaves the wider unit of work to the caller.
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                var shiftService = new ShiftService.ShiftService();
                var from = CurrentDate;
                // Adding 1000 years makes the interval open-ended in practice, so every published
                // shift from the current date onward is searched.
                var to = from.AddYears(1000);

                // The listing gives shifts that contain the position. The Where keeps only shifts
                // where this position has a request, and the Select reduces them to shift ids. For
                // example, shifts 7 and 9 where only 9 holds a request from the position yield
                // [9].
                List<long> requests = shiftService.ListPublishedShiftsInIntervalContainingPosition(from, to,
                        positionId, transactionToUse).Where(
                        x => x.Requests.Any(y => y.PositionId == positionId)).ToList().Select(x => x.ShiftId).ToList();

                // The delete runs on the same transaction as the listing, so both steps commit or
                // abort together.
                shiftService.DeleteShiftRequestsInListForPosition(requests, positionId, transactionToUse);

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting positions future shift requests data", e);
                if (transaction == null) transactionToUse.Abort();
                // A bare throw keeps the original stack trace after the abort.
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
        }

        public void DeleteShiftsSubstitutingPositionThatHaveNoRequests(long positionId)
        {
            // Passing null makes the internal overload open, finalize and, on failure, abort its
            // own transaction. Most public overloads below follow this shape.
            DeleteShiftsSubstitutingPositionThatHaveNoRequests(positionId, null);
        }

        internal void DeleteShiftsSubstitutingPositionThatHaveNoRequests(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The data layer does the deletion. This method adds only tracing and the
                // transaction ownership rules.
                _ansattSqlDb.DeleteShiftsSubstitutingPositionThatHaveNoRequests(positionId, transactionToUse);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting positions shifts that have no request", e);
                if (transaction == null) transactionToUse.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Throws when deleting the position would leave its employee with no positions. When
        /// allowDeleteAllPositions is true, any position may go.
        /// </summary>
        private void ValidateDeleteEmployeePosition(long positionId, bool allowDeleteAllPositions,
            ITransactionHelper transaction)
        {
            if (allowDeleteAllPositions) return;

            var employeeSevice = new EmployeeService();

            EmployeeCargo employeeCargo;

            try
            {
                // The caller's transaction is passed straight through, so the lookup sees
                // uncommitted changes made earlier in the same unit of work.
                employeeCargo = employeeSevice.GetEmployeeByPositionId(positionId, transaction, false);
            }
            catch (DataNotFoundException)
            {
                // Stilling er ikke satt på noen ansatt, kan slettes.
                return;
            }

            // Validate can't delete position if is not allowed all positions
            if (!allowDeleteAllPositions && employeeCargo.AllPositions.Count() == 1)
            {
                // Only a count of exactly one triggers this; with two or more positions the
                // employee keeps one after the delete. ResourceName lets the caller show a
                // localized message instead of the English text.
                throw new WinTidApplicationException("Unable to delete employee's only position")
                {
                    ResourceName = "WinTidFM_DeletePosition_OnlyPosition"
                };
            }
        }

        public AuxiliaryInfoEmployeeCargo GetAuxiliaryInfoEmployee(string infoId)
        {
            return GetAuxiliaryInfoEmployee(infoId, null);
        }

        /// <summary>
        /// Being static, this overload cannot reach the instance field _ansattSqlDb, so it creates
        /// its own AnsattSqlDB for the read.
        /// </summary>
        internal static AuxiliaryInfoEmployeeCargo GetAuxiliaryInfoEmployee(string infoId,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { infoId, transaction });
            AuxiliaryInfoEmployeeCargo cargo;

            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                cargo = new AnsattSqlDB().GetAuxiliaryInfoEmployee(infoId, transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Fritekst, Fritekst id = " + infoId, e);
                if (transaction == null) transactionToUse.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }

            // Exit tracing happens after the finally block, so it runs only when the read
            // succeeded.
            Log.TraceExit(cargo);
            return cargo;
        }

        public void SetLogginnPassordToNullForAnsattNrsInList(List<long> ansattNrList)
        {
            SetLogginnPassordToNullForAnsattNrsInList(ansattNrList, null);
        }

        internal void SetLogginnPassordToNullForAnsattNrsInList(List<long> ansattNrList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNrList, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The whole list of employee numbers goes to the data layer in one call, within a
                // single transaction.
                _ansattSqlDb.SetLogginnPassordToNullForAnsattNrsInList(ansattNrList, transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure setting login passwords to null in ansatt table for ansat nrs in list", e);
                if (transaction == null) transactionToUse.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public void SaveJobbEmployee(JobEmployeeCargo cargo)
        {
            SaveJobbEmployee(cargo, null);
        }

        internal void SaveJobbEmployee(JobEmployeeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Saving is done as an insert through AddJobEmployee; this method takes no update
                // path.
                _ansattSqlDb.AddJobEmployee(cargo, transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) transactionToUse.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public List<JobEmployeeCargo> ListJobEmpoyeeCargoesForGivenEmployee(long nr)
        {
            return ListJobEmpoyeeCargoesForGivenEmployee(nr, null);
        }

        internal List<JobEmployeeCargo> ListJobEmpoyeeCargoesForGivenEmployee(long nr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { nr, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            List<JobEmployeeCargo> list;
            try
            {
                // The rows for the employee number come back as the data layer returns them; this
                // method does not filter or sort them.
                list = _ansattSqlDb.ListAllJobbEmbloyee(nr, transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Ansatt", e);
                if (transaction == null) transactionToUse.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit(list);
            return list;
        }


        public List<JobEmployeeCargo> ListEmployeesForGivenJob(long jobbNr)
        {
            return ListEmployeesForGivenJob(jobbNr, null);
        }

        internal List<JobEmployeeCargo> ListEmployeesForGivenJob(long jobbNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jobbNr, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            List<JobEmployeeCargo> list;
            try
            {
                // This is the reverse of the lookup above: it returns job-employee rows for one
                // job number rather than for one employee.
                list = _ansattSqlDb.ListAllEmployeeForJobb(jobbNr, transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Ansatt", e);
                if (transaction == null) transactionToUse.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit(list);
            return list;
        }

        public JobEmployeeCargo GetEmployeeJobStateCargo(long employeeId, long jobId)
        {
            return GetEmployeeJobStateCargo(employeeId, jobId, null);
        }

        internal JobEmployeeCargo GetEmployeeJobStateCargo(long employeeId, long jobId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, jobId, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            JobEmployeeCargo cargo = null;
            try
            {
                // There is no catch block here. An exception passes up unchanged, while the
                // finally block still finalizes a transaction the method opened itself.
                cargo = _ansattSqlDb.GetEmployeeJobStateCargo(employeeId, jobId, transactionToUse);
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }

            Log.TraceExit(cargo);
            return cargo;
        }


        public void UpdateEmpoyeeJobStatus(long employeeNr, long jobNr, JobbStatusEnum status)
        {
            UpdateEmpoyeeJobStatus(employeeNr, jobNr, status, null);
        }

        internal void UpdateEmpoyeeJobStatus(long employeeNr, long jobNr, JobbStatusEnum status,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeNr, jobNr, status, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The new status is written through the data layer under the same transaction
                // rules as the other write methods.
                _ansattSqlDb.UpdateEmployeeJobStatus(employeeNr, jobNr, status, transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) transactionToUse.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        internal void IsItDoneCalculationOnEmployee(long employeeNumber)
        {
        }

        public bool CheckIfWageTypeInUse(int lonnsarttabellNr)
        {
            return CheckIfWageTypeInUse(lonnsarttabellNr, null);
        }

        internal bool CheckIfWageTypeInUse(int lonnsarttabellNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { lonnsarttabellNr, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            bool result;
            try
            {
                // The data layer decides whether the wage-type number is referenced. The result is
                // returned unchanged after the transaction is finalized.
                result = _ansattSqlDb.CheckIfWageTypeInUse(lonnsarttabellNr, transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) transactionToUse.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit(result);
            return result;
        }

        public List<long> ListAllEmployeesInWageGroups(List<int> wageGroupIdList, DateTime exportEndDate)
        {
            return ListAllEmployeesInWageGroups(wageGroupIdList, exportEndDate, RegistrationMethodEnum.All, null);
        }

        public List<long> ListAllEmployeesInWageGroups(List<int> wageGroupIdList, DateTime exportEndDate,
            RegistrationMethodEnum registrationMethod)
        {
            return ListAllEmployeesInWageGroups(wageGroupIdList, exportEndDate, registrationMethod, null);
        }

        /// <summary>
        /// RegistrationMethodEnum.All is what the two-argument overload passes when the
        /// caller gives no registration method. The filtering itself happens in the data layer.
        /// </summary>
        internal List<long> ListAllEmployeesInWageGroups(List<int> wageGroupIdList, DateTime exportEndDate,
            RegistrationMethodEnum registrationMethod, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { wageGroupIdList, exportEndDate, registrationMethod, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            List<long> list;
            try
            {
                // The wage-group ids, end date and registration method all go to one data-layer
                // query, which returns employee numbers.
                list = _ansattSqlDb.ListAllEmployeesInWageGroups(wageGroupIdList, exportEndDate, registrationMethod,
                    transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) transactionToUse.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit(list);
            return list;
        }

        public bool CheckIfUserHasAsssignedPfields(long positionId)
        {
            return CheckIfUserHasAsssignedPfields(positionId, null);
        }

        internal bool CheckIfUserHasAsssignedPfields(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            bool result;
            try
            {
                // The data layer's CheckIfUserHasPfieldFilters decides the answer, keyed by the
                // position id.
                result = _ansattSqlDb.CheckIfUserHasPfieldFilters(positionId, transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) transactionToUse.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit(result);
            return result;
        }

        public List<PfieldFilterModel> ListPfieldFiltersForPosition(long positionId)
        {
            return ListPfieldFiltersForPosition(positionId, null);
        }

        internal List<PfieldFilterModel> ListPfieldFiltersForPosition(long positionId, ITransactionHelper transaction)
        {
            // The single id is wrapped in a list to reuse the batch query. If the dictionary is
            // empty, FirstOrDefault yields a default pair whose Value is null, so the ?? returns
            // an empty list instead.
            return ListPfieldFiltersForPositionsInList(new List<long> { positionId }, transaction).FirstOrDefault()
                .Value ?? new List<PfieldFilterModel>();
        }

        public StringIdOgStringListe ListPfieldFiltersForPositionAsStringIdList(long positionId)
        {
            return ListPfieldFiltersForPositionListAsStringIdList(new List<long>{positionId}, null);
        }

        public StringIdOgStringListe ListPfieldFiltersForPositionListAsStringIdList(List<long> positionIds)
        {
            return ListPfieldFiltersForPositionListAsStringIdList(positionIds, null);
        }

        internal StringIdOgStringListe ListPfieldFiltersForPositionAsStringIdList(long positionId, ITransactionHelper transaction)
        {
            return ListPfieldFiltersForPositionListAsStringIdList(new List<long>{positionId}, transaction);
        }

        internal StringIdOgStringListe ListPfieldFiltersForPositionListAsStringIdList(List<long> positionIds, ITransactionHelper transaction)
        {
            // Filter values from every requested position are merged per filter type. For example,
            // position 1 with type A "10,11" and position 2 with type A "11" and type B "5"
            // produce A = "10,11" and B = "5".
            var pfieldFilterModelDict = ListPfieldFiltersForPositionsInList(positionIds, transaction);

            var filterDict = new StringIdOgStringListe();
            // Flattening drops the position keys. Distinct removes repeated models according to
            // PfieldFilterModel's equality before merging.
            var pfieldList = pfieldFilterModelDict.Values.SelectMany(x => x).Distinct();

            foreach (var pfield in pfieldList)
            {
                // The enum name of the filter type becomes the key, so filters of the same type
                // from different positions land in one entry.
                var pfieldFilterEntityName = pfield.PfieldType.ToString();

                if (!filterDict.ContainsKey(pfieldFilterEntityName))
                {
                    // The first value seen for a type is stored as is; later ones are appended
                    // below.
                    filterDict.Add(pfieldFilterEntityName, pfield.FilterValue);
                    continue;
                }

                var filterValueStr = filterDict[pfieldFilterEntityName];

                // In the example, type A grows from "10,11" to "10,11,11" here. Duplicates are
                // allowed at this stage.
                var sb = new StringBuilder(filterValueStr);
                sb.Append(",");
                sb.Append(pfield.FilterValue);
                var str = sb.ToString();
                // The entry is replaced by removing the key and adding it again with the longer
                // string.
                filterDict.Remove(pfieldFilterEntityName);
                filterDict.Add(pfieldFilterEntityName, str);
            }
            var cargo = new StringIdOgStringListe();

            foreach (var item in filterDict)
            {
                // The second pass splits each merged string and drops repeated values, so
                // "10,11,11" becomes "10,11". First-seen order is kept.
                var strList = item.Value.Split(new[] { ',' }).Distinct();
                var str = String.Join(",", strList);
                cargo.Add(item.Key, str);
            }

            return cargo;
        }

        public Dictionary<long, List<PfieldFilterModel>> ListPfieldFiltersForPosition(List<long> positionIds,
            ITransactionHelper transaction)
        {
            // This public overload exposes the raw dictionary keyed by position id and takes the
            // caller's transaction directly.
            return ListPfieldFiltersForPositionsInList(positionIds, transaction);
        }

        internal Dictionary<long, List<PfieldFilterModel>> ListPfieldFiltersForPositionsInList(List<long> positionIds,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionIds, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            Dictionary<long, List<PfieldFilterModel>> result;
            try
            {
                // The data layer returns one list of filter models per position id.
                result = _ansattSqlDb.ListPfieldFiltersForPositionsInList(positionIds, transactionToUse);

                // ToList copies only the key-value pairs. The lists inside are the same objects,
                // so trimming their models changes the returned dictionary.
                result.ToList().ForEach(x =>
                {
                    x.Value.ForEach(y =>
                    {
                        // Fjerner komma i streng for verdi
                        if (y.FilterValue.EndsWith(","))
                        {
                            // Exactly one trailing comma is removed, so "10,11," becomes "10,11"
                            // and "10,," becomes "10,". The string-id methods above rely on this
                            // so that splitting does not produce an empty last value.
                            y.FilterValue = y.FilterValue.Substring(0, y.FilterValue.Length - 1);
                        }
                    });
                });
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) transactionToUse.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit(result);
            return result;
        }

        public int SlettAnsattFritekst(long positionId)
        {
            return SlettAnsattFritekst(positionId, null);
        }

        internal int SlettAnsattFritekst(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            int result;
            try
            {
                // The integer from the data layer is returned unchanged to the caller.
                result = _ansattSqlDb.SlettAnsattFritekst(positionId, transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) transactionToUse.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit(result);
            return result;
        }

        public void ChangeManagerIdInDepartments(int oldManagerId, int newManagerId)
        {
            ChangeManagerIdInDepartments(oldManagerId, newManagerId, null);
        }

        internal void ChangeManagerIdInDepartments(int oldManagerId, int newManagerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldManagerId, newManagerId, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Both manager ids go to the data layer in one call, which replaces the old id
                // with the new one in department records.
                _ansattSqlDb.ChangeManagerIdInDepartments(oldManagerId, newManagerId, transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) transactionToUse.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public int DeleteEmployeeAmlSetups(int employeeId)
        {
            return DeleteEmployeeAmlSetups(employeeId, null);
        }

        internal int DeleteEmployeeAmlSetups(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, transaction });
            var transactionToUse = DataHelper.GetTransactionObject(transaction);
            int result;
            try
            {
                // The data layer's integer result is traced and returned as is.
                result = _ansattSqlDb.DeleteEmployeeAMLSetups(employeeId, transactionToUse);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) transactionToUse.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionToUse.FinalizeTransaction();
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Each category cargo is checked with Enterprise Library validation. Every failure is
        /// collected before one exception is thrown, so the caller sees all errors at once.
        /// </summary>
        public void ValidateAssociatedCategoryCargos(RelationCargoList<AnsattTilleggCargo> associatedCategoryList)
        {
            Log.TraceEntry(associatedCategoryList);

            var validationErrors = new List<ValidationException>();
            var validationErrorString = new StringBuilder();
            int validationResultErrCount = 0;

            try
            {
                // Validate runs once per cargo. Invalid result sets are kept and flattened, so a
                // cargo with two broken properties adds two entries.
                foreach (ValidationResult validationResult in associatedCategoryList
                    // Validation
                    .Select(Validation.Validate)
                    .Where(results => !results.IsValid)
                    .SelectMany(results => results))
                {
                    validationResultErrCount++;
                    validationErrorString.AppendLine("Key: " + validationResult.Key + ", Message: " + validationResult.Message);
                    // The exception text carries the key, while LocalizedMessage keeps only the
                    // validator's message for display.
                    validationErrors.Add(new ValidationException("Key: " + validationResult.Key + ", Message: " + validationResult.Message) { LocalizedMessage = validationResult.Message });
                }
            }
            catch (Exception ex)
            {
                // This catch covers only the validation loop. The AggregateException below is
                // thrown outside the try block, so it is not logged here.
                Log.TraceCatch("Error occurred while retrieving data.", ex);
                throw;
            }

            // An empty list, or one where every cargo is valid, leaves the count at zero and the
            // method returns normally.
            if (validationResultErrCount > 0)
            {
                // With three failures the message starts "Associated Categories contains 3
                // validation errors", followed by one "Key: ..., Message: ..." line per failure.
                throw new AggregateException(
                    $"Associated Categories contains {validationResultErrCount} validation errors, and has not been saved. " +
                    $"Errors:\n{validationErrorString}", validationErrors);

            }

            Log.TraceExit();
        }

        public GeneriskIdOgCargoListe<int, EmployeeHolidayTransferCargo> ListEmployeeHolidayTransfer(string userId)
        {
            // Passes a null transaction, following the same pattern as the other public overloads.
            return ListEmployeeHolidayTransfer(userId, null);
        }
    }
}
