/*
 * Builds and stores absence warnings for a set of positions. PerformAbsenceWarning loads
 * employees, code mappings, check settings, absence code lists, daily results and warning rows for
 * a window that ends today. It hands these to three generators for sick leave, sick child and
 * self-declared absence, then deletes the employees' stored warnings and inserts the combined
 * output. Overloads without a transaction pass null. When given null, a method aborts on failure
 * and always finalizes the transaction object it obtained; when given one, it leaves both steps to
 * the caller. Two equality comparers key plan rows by UnikId and warnings by date, employee and
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.AbsenceCheck;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Fravaer;

namespace Calmeria.Service.AbsenceCheck
{
    /// <summary>
    /// Treats two plan rows as the same when their UnikId matches, whatever their other fields
    /// hold. GetHashCode hashes the same field, so the comparer works in hash-based sets and LINQ
    /// set operations.
    /// </summary>
    internal class UpdatedAbsenceComparer : IEqualityComparer<FravaersPlanCargo>
    {
        public bool Equals(FravaersPlanCargo x, FravaersPlanCargo y)
        {
            // Reference equality, including both arguments being null, returns early. This way the
            // null test below only sees the case where exactly one side is null.
            if (x == y)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            //this is the important part of this Equals-method
            return x.UnikId == y.UnikId;
        }

        public int GetHashCode(FravaersPlanCargo cargo)
        {
            // A null row hashes to 0 rather than throwing, which keeps hashing consistent with
            // Equals accepting nulls.
            if (ReferenceEquals(cargo, null))
            {
                return 0;
            }

            return cargo.UnikId.GetHashCode();
        }
    }

    public class TreatmentDaysData
    {
        /// <summary>
        /// This list contains the the treatment day just before the next treatment day,
        /// if there is no previous treatment day, it contains the absence list for the
        /// most recent absence year and if there is no previous or next it contains the 
        /// absence list for most recent year.
        /// </summary>
        public List<AnsattAvvikCargo> PreviousAndNextTreatmentDay { get; set; }

        /// <summary>
        /// A value that tells the number of workdays between the previous treatment day and the new one,
        /// if there is no recent previous treatment day the value should ne 0 or higher.
        /// </summary>
        public int NumberOfWorkDaysSincePreviousTreatmentDay { get; set; }

        /// <summary>
        /// A value that tells how many workhours there are before next treatment day,
        /// should only be used if there is a next preiod, min value -1
        /// </summary>
        public double NumberOfWorkhoursBeforeNextTreatmentDay { get; set; }
    }

    public class SickLeaveData
    {
        /// <summary>
        /// This is a list of 100% medically certified sick leaves
        /// </summary>
        public List<AbsenceCodeCargoSimpel> FullTimeSickAbsenceList { get; set; }

        /// <summary>
        /// This is the last previous period of sick leave
        /// </summary>
        public BeregnetFravaerCargo LastPreviousSickLeave { get; set; }
    }

    public class LatestLeaveData
    {
        /// <summary>
        /// This is the latest leave that has ended
        /// </summary>
        public BeregnetFravaerCargo LatestLeave { get; set; }

        /// <summary>
        /// This is the latest vacation that has ended
        /// </summary>
        public BeregnetFravaerCargo LatestPreviousVacation { get; set; }

        /// <summary>
        /// This is a value that tells the number of workdays between the end date of leave and start
        /// date of vacation. If there is a number here, the leave has been planned in front of a vacation
        /// </summary>
        public int NumberOfWorkDaysBetweenLeaveAndVacation { get; set; }
    }

    /// <summary>
    /// Two warnings count as duplicates when they share the from date, the employee id and the
    /// absence code; any other field may differ.
    /// </summary>
    public class WarningComparer : IEqualityComparer<AbsenceWarningOutputCargo>
    {
        public bool Equals(AbsenceWarningOutputCargo x, AbsenceWarningOutputCargo y)
        {
            return x.AbsenceFromDate == y.AbsenceFromDate &&
                   x.EmployeeId == y.EmployeeId && x.AbsenceCode == y.AbsenceCode;
        }

        public int GetHashCode(AbsenceWarningOutputCargo cargo)
        {
            if (ReferenceEquals(cargo, null))
            {
                return 0;
            }

            var absenceCode = cargo.AbsenceCode.GetHashCode();
            var absenceDate = cargo.AbsenceFromDate.GetHashCode();
            var employeeId = cargo.EmployeeId.GetHashCode();
            // XOR of the three field hashes ignores field order. Warnings that are equal under
            // Equals have identical fields, so they always produce identical hashes, as the
            // comparer contract needs.
            return absenceCode ^ absenceDate ^ employeeId;
        }
    }

    public class AbsenceWarningService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AbsenceWarningService));

        //Service
        private readonly FravaerService _absenceService = new FravaerService();
        /// <summary>
        /// These services are created once per service instance and reused by every call. The other
        /// services are created inside PerformAbsenceWarning on each run.
        /// </summary>
        private readonly FravaerskodeService _absenceCodeService = new FravaerskodeService();
        private readonly ResultatService _resultService = new ResultatService();
        /// <summary>
        /// Runs the whole warning pass in a transaction obtained and closed by the overload below.
        /// </summary>
        public void PerformAbsenceWarning(List<long> positions)
        {
            PerformAbsenceWarning(positions, null);
        }

        /// <summary>
        /// Method will perform absence check and store the resulting warnings for the employees,
        /// </summary>
        /// <param name="positions"></param>
        public void PerformAbsenceWarning(List<long> positions, ITransactionHelper transaction)
        {
            Log.TraceEntry(positions, transaction);
            // With a null argument the object returned here belongs to this method, which is why
            // the catch and finally blocks test transaction for null.
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            var fravaersSjekkService = new FravaersSjekkService();
            var employeeService = new EmployeeService();
            var firmaService = new FirmaService();

            try
            {
                // The result is keyed, and only its values' EmployeeId is used below to collect
                // ids.
                var employees = employeeService.GetEmployeeCargosWithPositionsFromListOfPositionIds(positions, null, transactionObject);
                var absenceCodeMappings = AbsenceCheckHelper.GetAbsenceCodeMappings(transactionObject);
                var absenceCheckSettingCargos = AbsenceCheckHelper.GetAbsenceCheckSettingCargos(transactionObject);
                var sicknessAbsences = fravaersSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.SelfDeclared, transactionObject);
                var sicknessWithDocumentation = fravaersSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.SickByDoctor, transactionObject);
                var afterLeaveCodes = fravaersSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.AbsenceCheckLeave, transactionObject);
                // The window starts at the date GetStartDateBeginningOfYear derives from today and
                // 2, and ends today. Every period query below reuses this one interval.
                var dateFrom = AbsenceCheckHelper.GetStartDateBeginningOfYear(TimeProvider.CurrentTime.Today(), 2);
                var dateInterval = new DateTimeInterval(dateFrom, TimeProvider.CurrentTime.Today());
                // Gathers every absence code whose rows the single warning-data query must return,
                // so each generator finds its codes in the same list.
                var allAbsenceCodes = AbsenceCheckHelper.GetAllWarningCodes(absenceCodeMappings, absenceCheckSettingCargos,
                    sicknessAbsences,
                    sicknessWithDocumentation, afterLeaveCodes);


                var sickChildCategories = AbsenceCheckHelper.GetWarningCategoriesSickChild(absenceCodeMappings);
                var treatmetDayCode = AbsenceCheckHelper.GetTreatmentDaysCode(absenceCodeMappings);
                // -1 marks that no treatment-day code was found, so it is kept out of the query
                // filter.
                if (treatmetDayCode != -1)
                {
                    allAbsenceCodes.Add(treatmetDayCode);
                }

                var vacationCodes = AbsenceCheckHelper.GetVacationCodes(absenceCodeMappings);
                var firms = firmaService.ListFirm(transactionObject);
                var absenceCodes = _absenceCodeService.ListAbsenceCode(transactionObject);
                // Materialized once so the self-declared generator can read the non-zero daily
                // results repeatedly without requerying.
                var workdaysInPeriod = _resultService.ListDagligResultatForskjelligFraNull(positions, dateInterval, transactionObject)
                    .ToList();

                // One query feeds all three generators, so each sees the same snapshot of absence
                // rows.
                var warningDataList = GetAbsenceWarningDataList(positions, allAbsenceCodes, dateInterval, transactionObject);

                // With no sick-child categories the database call is skipped and an empty list
                // stands in, so the generator still runs.
                var sickChildAbsences = sickChildCategories.Count > 0 ? GetAbsenceResultsDataList(positions, sickChildCategories, dateInterval, transactionObject) : new List<DagligResultatTabellCargo>();

                var employeeIds = employees.Select(x => x.Value.EmployeeId).ToList();

                // The historical query is skipped when no employees were found, and an empty list
                // is passed on instead.
                var selfDeclaredSickHistoricalAbsences = employeeIds.Any() ? _absenceService.ListHistoricalSelfDeclaredAbsencesForEmployees(employeeIds, transactionObject)
                    : new List<SelfDeclaredSickHistoryCargo>();

                //Warning on sick leave
                var warningSickLeave = new WarningSickLeave(
                absenceCheckSettingCargos,
                absenceCodeMappings,
                warningDataList,
                sicknessWithDocumentation);

                // Sick-leave warnings are computed from the shared data using the doctor-certified
                // code list.
                var warningSickLeaveOutputListEnumerable = warningSickLeave.GenerateWarningOutputList();


                // Calculation schemes are read for the same positions and interval and passed to
                // the self-declared generator as workhour lengths.
                var calculationSchemesForPositions = _resultService.ListCalculationSchemesForPosition(positions, dateInterval, transactionObject);
                //Warning on sick child
                var warningSickChild = new WarningSickChild(
                absenceCheckSettingCargos,
                absenceCodeMappings,
                warningDataList,
                sickChildAbsences,
                afterLeaveCodes);

                var warningSickChildOutputList = warningSickChild.GenerateWarningOutputList();

                //Warning on self declaration
                var warningSelfDeclared = new WarningSelfDeclared(
                    new AbsenceCheckHelper
                    {
                        WarningDataList = warningDataList,
                        AbsenceCheckCargoList = absenceCheckSettingCargos,
                        WtSystemCargoList = absenceCodeMappings,
                        WorkdaysInPeriod = workdaysInPeriod,
                        StandardAgreement = absenceCheckSettingCargos[EgenmeldingsTypeEnum.Standard],
                        IaAgreement = absenceCheckSettingCargos.Count > 1
                            ? absenceCheckSettingCargos[EgenmeldingsTypeEnum.InkluderendeArbeidsliv]
                            : null,
                        SelfDeclaredSickCodes = sicknessAbsences,
                        HistoricalSelfDeclaredSickAbsences = selfDeclaredSickHistoricalAbsences,
                        AllAbsenceCodes = absenceCodes,
                        WorkhourLengths = calculationSchemesForPositions,
                        AllEmployesWithPositions = employees,
                        AllCompanies = firms,
                        AfterLeaveCodes = afterLeaveCodes,
                        VacationCodes = vacationCodes,
                    });

                var warningSelfDeclaredOutputList = warningSelfDeclared.GenerateWarningOutputList();
                // Concat is lazy and keeps the order sick leave, sick child, self-declared. The
                // combined sequence is only enumerated when the rows are written.
                var warningOutputList = warningSickLeaveOutputListEnumerable
                                        .Concat(warningSickChildOutputList.Concat(warningSelfDeclaredOutputList));

                // Existing warnings for these employees are deleted before the new ones are
                // inserted. Both steps use the same transaction object, so the stored set is
                // replaced and not added to.
                var employeePositionIds = employees.Values.Select(x => x.EmployeeId).ToList();
                DeleteAbsenceWarningOutputListForEmployeeIds(employeePositionIds, transactionObject);
                UpdateWarningOutputTable(warningOutputList, transactionObject);

            }
            catch (Exception exception)
            {
                // Only a transaction this method obtained is aborted. A caller's transaction is
                // left for the caller to abort, and the exception is rethrown unchanged.
                if (transaction == null) transactionObject.Abort();
                throw;
            }
            finally
            {
                // Runs after success and after an abort alike, so an owned transaction object is
                // always finalized.
                if (transaction == null) transactionObject.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts each warning row one at a time through NewAbsenceWarningOutputList, reusing this
        /// method's transaction object.
        /// </summary>
        private void UpdateWarningOutputTable(IEnumerable<AbsenceWarningOutputCargo> outputList, ITransactionHelper transaction)
        {
            Log.TraceEntry(outputList, transaction);

            var transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The early return still passes through finally, so an owned transaction is
                // finalized even when there is nothing to write.
                if (outputList.Count() == 0)
                {
                    return;
                }

                foreach (var row in outputList)
                {
                    // The transaction object passed here is never null, so the insert neither
                    // aborts nor finalizes. That control stays with this method or its caller.
                    NewAbsenceWarningOutputList(row, transactionObject);
                }

            }
            catch (Exception exception)
            {
                if (transaction == null) transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionObject.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public List<AbsenceWarningDataCargo> GetAbsenceWarningDataList(List<long> positionsIdList, List<int> categories,
            DateTimeInterval dates)
        {
            return GetAbsenceWarningDataList(positionsIdList, categories, dates, null);
        }

        /// <summary>
        /// Reads warning data rows for the given positions, absence codes and interval through
        /// AbsenceWarningSqlDb. A failure is traced with the exception before the transaction
        /// handling and rethrow.
        /// </summary>
        internal List<AbsenceWarningDataCargo> GetAbsenceWarningDataList(List<long> positionsIdList, List<int> absenceCodes, DateTimeInterval dates, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, absenceCodes, dates, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            var absenceWarningSqlDb = new AbsenceWarningSqlDb();
            List<AbsenceWarningDataCargo> returnValue;

            try
            {
                returnValue = absenceWarningSqlDb.GetAbsenceWarningDataList(positionsIdList, absenceCodes, dates, transactionObject);

            }
            catch (Exception exception)
            {
                Log.TraceCatch("En feil oppsto ved henting av datagrunnlag for fraværsvarsler", exception);
                if (transaction == null) transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionObject.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);

            return returnValue;
        }

        public List<DagligResultatTabellCargo> GetAbsenceResultsDataList(List<long> positionsIdList, List<int> categories,
            DateTimeInterval dates)
        {
            return GetAbsenceResultsDataList(positionsIdList, categories, dates, null);
        }

        /// <summary>
        /// Reads daily result rows for the given positions, filtered by category codes within the
        /// interval. PerformAbsenceWarning uses these as the sick-child absence data.
        /// </summary>
        internal List<DagligResultatTabellCargo> GetAbsenceResultsDataList(List<long> positionsIdList, List<int> categoryCodes, DateTimeInterval dates, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, categoryCodes, dates, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            var absenceWarningSqlDb = new AbsenceWarningSqlDb();
            List<DagligResultatTabellCargo> returnValue;

            try
            {
                returnValue = absenceWarningSqlDb.GetAbsenceResultsDataList(positionsIdList, categoryCodes, dates, transactionObject);

            }
            catch (Exception exception)
            {
                Log.TraceCatch("En feil oppsto ved henting av resultater for fraværsvarsler", exception);
                if (transaction == null) transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionObject.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);

            return returnValue;
        }

        public void NewAbsenceWarningOutputList(AbsenceWarningOutputCargo varslingOutputCargo)
        {
            NewAbsenceWarningOutputList(varslingOutputCargo, null);
        }

        /// <summary>
        /// Writes one warning row. Callers that insert many rows pass a shared transaction so all
        /// the inserts sit in one unit of work.
        /// </summary>
        internal void NewAbsenceWarningOutputList(AbsenceWarningOutputCargo varslingOutputCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(varslingOutputCargo, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            var absenceWarningSqlDb = new AbsenceWarningSqlDb();

            try
            {
                absenceWarningSqlDb.NewAbsenceWarningOutputList(varslingOutputCargo, transactionObject);
            }
            catch (Exception exception)
            {
                Log.TraceCatch("En feil oppsto ved innlegging av resultat av fraværsvarsler", exception);
                if (transaction == null) transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionObject.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public void DeleteAbsenceWarningOutputListForEmployeeIds(List<int> employeeIds)
        {
            DeleteAbsenceWarningOutputListForEmployeeIds(employeeIds, null);
        }

        /// <summary>
        /// Removes the stored warnings for all listed employees in one data-layer call.
        /// PerformAbsenceWarning calls it just before inserting the fresh rows.
        /// </summary>
        internal void DeleteAbsenceWarningOutputListForEmployeeIds(List<int> employeeIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeIds, transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            var absenceWarningSqlDb = new AbsenceWarningSqlDb();

            try
            {
                absenceWarningSqlDb.DeleteAbsenceWarningOutputListForEmployeeIds(employeeIds, transactionObject);

            }
            catch (Exception exception)
            {
                Log.TraceCatch("Failure deleting absence warnings for positions", exception);
                if (transaction == null) transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionObject.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public void DeleteAbsenceWarningOutputListForEmployee(int employeeId)
        {
            DeleteAbsenceWarningOutputListForEmployee(employeeId, null);
        }

        /// <summary>
        /// Removes the stored warnings for one employee, following the same transaction rules as
        /// the list form.
        /// </summary>
        internal void DeleteAbsenceWarningOutputListForEmployee(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var transactionObject = DataHelper.GetTransactionObject(transaction);
            var absenceWarningSqlDb = new AbsenceWarningSqlDb();

            try
            {
                absenceWarningSqlDb.DeleteAbsenceWarningOutputListForEmployee(employeeId, transactionObject);

            }
            catch (Exception exception)
            {
                Log.TraceCatch("En feil oppsto ved sletting av fraværsvarsler", exception);
                if (transaction == null) transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) transactionObject.FinalizeTransaction();
            }
            Log.TraceExit();
        }
    }
}
