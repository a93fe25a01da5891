using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess;
using Calmeria.DataAccess.AuditLog;
using Calmeria.DataAccess.Employee;
using Calmeria.DataAccess.ShiftPlan;
using Calmeria.Service.Grunndata;
using Calmeria.Service.ShiftPlan;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.Exceptions;
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;
using SupportLibrary.SupportLib;
using SupportLibrary.Extensions;
using System.ServiceModel;

namespace Calmeria.Service.Ansatt
{
    public partial class EmployeeService : AbstractService
    {
        private const int DeletedDayTypeOffset = 1000;
        private const int CategoriesForPreviousEmployeeTransferOptions = -10;

        internal bool DoesEmployeeWithUsernameExistWithAllPositionsMarkedDeleted(string username, ITransactionHelper transaction)
        {
            Log.TraceEntry(username, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A null or empty username returns false before the database is queried. The
                // finally block still finalizes any transaction created here.
                if (string.IsNullOrEmpty(username))
                {
                    return false;
                }

                var result = _db.DoesEmployeeWithUsernameExistWithAllPositionsMarkedDeleted(username, t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // When no transaction is passed in, this method owns the one it created: it aborts
                // it on error and finalizes it in finally. A caller's transaction is never aborted
                // or finalized here, so the caller keeps control of commit and rollback.
                if (transaction == null) t.Abort();
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        private void SaveRelationLists(EmployeePositionCargoWithRelations positionCargo, ITransactionHelper t)
        {
            // A new position always saves every relation list, because none of them exist yet. An
            // existing position saves only the lists flagged as changed.
            if (positionCargo.IsNew || positionCargo.EmployeePositionPfieldFilterList.IsChanged)
            {
                AnsattService.SaveEmployeePositionPfieldFilter(positionCargo.EmployeePositionPfieldFilterList, t);
            }
            if (positionCargo.IsNew || positionCargo.AnsattKalenderList.IsChanged)
            {
                AnsattService.LagreAnsattKalender(positionCargo.AnsattKalenderList, t);
            }
            if (positionCargo.IsNew || positionCargo.AnsattShiftPlanList.IsChanged)
            {
                // The final true is passed as-is to the shift plan service for this save path.
                _shiftPlanService.SaveEmployeeShiftPlans(positionCargo.PositionId, positionCargo.AnsattShiftPlanList, t, true);
            }
            if (positionCargo.IsNew || positionCargo.AnsattLonnsgruppeList.IsChanged)
            {
                AnsattService.LagreAnsattLonnsgruppe(positionCargo.AnsattLonnsgruppeList, t);
            }
            if (positionCargo.IsNew || positionCargo.AnsattFastOvertidsKodeList.IsChanged)
            {
                AnsattService.LagreFastOvertidskode(positionCargo.PositionId, positionCargo.AnsattFastOvertidsKodeList, t);
            }
            if (positionCargo.IsNew || positionCargo.AnsattKostnadsStedList.IsChanged)
            {
                AnsattService.LagreAnsattKsted(positionCargo.PositionId, positionCargo.AnsattKostnadsStedList, t);
            }
            // these are child tables, and does not have equal method to check if they have changed,
            // so they are always saved
            AnsattService.LagreAnsattJobb(positionCargo.PositionId, positionCargo.AnsattJobbList, t);
            if (positionCargo.IsNew || positionCargo.AnsattTilleggList.IsChanged)
            {
                AnsattService.LagreAnsattTillegg(positionCargo.PositionId, positionCargo.AnsattTilleggList, t);
            }
            if (positionCargo.IsNew || positionCargo.SubGroupsList.IsChanged)
            {
                _ansattService.SaveEmployeePositionSubGroupsSelection(positionCargo.PositionId, positionCargo.SubGroupsList, t);
            }
        }

        /// <summary>
        /// Call this once a new position id is known and before SaveRelationLists, so every child
        /// row and list points at the new position. Subscription lists take the id on the list
        /// itself; row-based lists take it on each row.
        /// </summary>
        private void UpdateRelationId(EmployeePositionCargoWithRelations positionCargo, long positionId)
        {
            positionCargo.AnsattKalenderList.ID = positionId;
            positionCargo.AnsattLonnsgruppeList.ID = positionId;
            foreach (var ansattJobbCargo in positionCargo.AnsattJobbList)
            {
                ansattJobbCargo.AnsattNr = positionId;
            }
            foreach (var ansattTilleggCargo in positionCargo.AnsattTilleggList)
            {
                ansattTilleggCargo.AnsattNr = positionId;
            }
            foreach (var fastOvertidsKodeCargo in positionCargo.AnsattFastOvertidsKodeList)
            {
                fastOvertidsKodeCargo.AnsattNr = positionId;
            }
            foreach (var ansattKstedCargo in positionCargo.AnsattKostnadsStedList)
            {
                ansattKstedCargo.AnsattNr = positionId;
            }
            foreach (var employeeShiftPlanCargo in positionCargo.AnsattShiftPlanList)
            {
                employeeShiftPlanCargo.AnsattNr = positionId;
            }
            positionCargo.EmployeePositionPfieldFilterList.ID = positionId;
        }

        /// <summary>
        /// Validates the employee position object and its relations, including shiftplans.
        /// Throws an AggregateException with all validation errors if the position is not valid.
        /// </summary>
        /// <param name="positionCargo"></param>
        /// <param name="t"></param>
        /// <param name="ignoreShiftplanValidation"></param>
        /// <external>
        /// <to cref="EmployeePositionCargo"/>
        /// <to cref="ShiftPlanService.ValidateEmployeeShiftPlans"/>
        /// </external>
        private void ValidateEmployeePositionCargoWithRelationsAndThrowErrorIfNotValid(EmployeePositionCargoWithRelations positionCargo,
            ITransactionHelper t, bool ignoreShiftplanValidation = false)
        {
            // Runs the Enterprise Library validators declared on the cargo type; its result is
            // only checked after the shift plan validation has had a chance to add its own errors.
            var validationResult = Validation.Validate(positionCargo);
            StringBuilder errorText = new StringBuilder();
            var validationExceptionList = new List<ValidationException>();
            var validationResultCounter = 0;
            
            // The flag starts true and is set to false when shift plan validation throws, so false
            // means the shift plan check failed, not that it passed.
            var shiftplanError = true;
            if (!ignoreShiftplanValidation)
            {
                try
                {
                    // Any AggregateException from the shift plan check is caught here and folded
                    // into the combined error list; every inner exception must be a
                    // ValidationException or the Cast throws InvalidCastException during
                    // enumeration.
                    _shiftPlanService.ValidateEmployeeShiftPlans(positionCargo, positionCargo.AnsattShiftPlanList, t, null, true);
                }
                catch (AggregateException ex)
                {
                    shiftplanError = false;
                    validationExceptionList.AddRange(ex.InnerExceptions.Cast<ValidationException>());
                    // The counter starts from the number of shift plan errors, and the loop below
                    // adds one per cargo validation result, so the message reports the combined
                    // total. For example 2 shift plan errors and 3 field errors give "contains 5
                    // validation errors".
                    validationResultCounter = validationExceptionList.Count;
                }
            }

            // The exception is thrown when either the cargo validation or the shift plan
            // validation fails. With only shift plan errors, the loop adds nothing and the list
            // holds just those errors.
            if (!validationResult.IsValid || (!ignoreShiftplanValidation && !shiftplanError))
            {
                foreach (var validationResultDetail in validationResult)
                {
                    validationResultCounter += 1;
                    errorText.AppendLine($"Key: {validationResultDetail.Key}, Message: {validationResultDetail.Message}");
                    validationExceptionList.Add(new ValidationException($"Key: {validationResultDetail.Key}, Message: {validationResultDetail.Message}") { LocalizedMessage = validationResultDetail.Message });
                }

                // Placeholders {2} and {3} take the position id and employee id; {0} is the
                // combined count and {1} holds only the cargo validation texts, because shift plan
                // errors are not appended to errorText.
                throw new AggregateException(string.Format("position with id ({2}) for employee with employee_id ({3}) contains {0} validation errors, and has not been saved. details:\n{1}", validationResultCounter, errorText, positionCargo.PositionId, positionCargo.EmployeeId), validationExceptionList);
            }
        }
        
        /// <summary>
        /// Gets a list of all employee position ids, including all
        /// positions for all employees.
        /// </summary>
        /// <returns>
        /// A list of all employee positions.
        /// </returns>
        public List<long> GetAllEmployeePositionIds()
        {
            return GetAllEmployeePositionIds(null);
        }
        
        internal List<long> GetAllEmployeePositionIds(ITransactionHelper transaction)
        {
            // Null department and company lists and registration method 0 are passed as "no
            // filter", so the result covers positions for all employees.
            return GetAllEmployeePositionIds(null, null, 0, transaction);
        }

        internal List<long> GetAllEmployeePositionIds(RegistrationMethodEnum registrationMethod, ITransactionHelper transaction)
        {
            return GetAllEmployeePositionIds(null, null, registrationMethod, transaction);
        }

        /// <summary>
        /// This is the shared overload behind the department, company and registration-method
        /// variants. Each variant passes null for a filter it does not use.
        /// </summary>
        internal List<long> GetAllEmployeePositionIds(List<int> departmentIdList, List<int> companyIdList, RegistrationMethodEnum registrationMethod, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentIdList, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            List<long> result;
            try
            {
                result = _db.GetAllEmployeePositionIds(departmentIdList, companyIdList, registrationMethod, t);
            }
            catch
            {
                // on error: rollback
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                // finilize: dispose (even if error occurs)
                if (transaction == null) t.FinalizeTransaction();
            }

            // The result is logged and returned after the finally block has run, so an owned
            // transaction is already finalized by the time the ids are returned.
            Log.TraceExit(result);
            return result;
        }

        public List<long> GetAllEmployeePositionIdsInDepartments(List<int> departmentIdList)
        {
            return GetAllEmployeePositionIdsInDepartments(departmentIdList, null);
        }

        internal List<long> GetAllEmployeePositionIdsInDepartments(List<int> departmentIdList, ITransactionHelper transaction)
        {
            return GetAllEmployeePositionIds(departmentIdList, null, 0, transaction);
        }

        internal List<long> GetAllEmployeePositionIdsInDepartments(List<int> departmentIdList, RegistrationMethodEnum registrationMethod, ITransactionHelper transaction)
        {
            return GetAllEmployeePositionIds(departmentIdList, null, registrationMethod, transaction);
        }

        public List<long> GetAllEmployeePositionIdsInCompanies(List<int> companyIdList)
        {
            return GetAllEmployeePositionIdsInCompanies(companyIdList, null);
        }

        internal List<long> GetAllEmployeePositionIdsInCompanies(List<int> companyIdList, ITransactionHelper transaction)
        {
            return GetAllEmployeePositionIds(null, companyIdList, 0, transaction);
        }

        internal List<long> GetAllEmployeePositionIdsInCompanies(List<int> companyIdList, RegistrationMethodEnum registrationMethod, ITransactionHelper transaction)
        {
            return GetAllEmployeePositionIds(null, companyIdList, registrationMethod, transaction);
        }

        /// <summary>
        /// Check if category day/hour set by user for vacation based on employee: KategoriDager is needed for letting user to
        /// market cover hour categories for registration. So if employee count vacation in hours balance,
        /// we should set them in hours  as user years ago did. KategoriDager do not need to be existed in database.
        /// </summary>
        private void UpdateVacationCodeDayHourBasedOnEmployee(KategoriListe categoryList, long positionId, int vacationCode, ITransactionHelper transaction)
        {
            // Loads the employee for the position just to read how vacation is counted. 1 marks
            // vacation counted in days and 0 in hours; nothing changes if the vacation code is not
            // in the list.
            var vacationInDays = GetEmployeeByPositionId(positionId, transaction, false).VacationCountedInDays;
            if (categoryList.ContainsKey(vacationCode))
            {
                categoryList[vacationCode].KategoriDager = vacationInDays ? 1 : 0;
            }
        }

        /// <summary>
        /// Returns all categories which are suitable for storing accumulated balances from the old employee position to the new position
        /// and an empty day type which is suitable to indicate that all accumulated balances are now empty on the previous position.
        /// These categories are the same which are transferred to the new position from the previous position.
        /// </summary>
        /// <returns>A ValueTuple containing a list of categories which can be selected by users to store accumulated
        /// balances in and a day type which indicates that all balances are empty in the previous position.</returns>
        public (KategoriListe categories, int emptyDayType) ListCategoriesForAccumulatedBalancesToTransferToNewPosition()
        {
            return ListCategoriesForAccumulatedBalancesToTransferToNewPosition(null);
        }

        /// <summary>
        /// This method does not open its own transaction. Any passed transaction is only handed on
        /// to the master data service calls.
        /// </summary>
        internal (KategoriListe categories, int emptyDayType) ListCategoriesForAccumulatedBalancesToTransferToNewPosition(ITransactionHelper t)
        {
            Log.TraceEntry(t);

            try
            {
                var mergedCategories = new KategoriListe();
                // The stored system value is parsed as an integer, so a missing or non-numeric
                // value throws FormatException or ArgumentNullException here. DeletedDayTypeOffset
                // is added to get the day type that marks all balances as empty; for example a
                // stored "5" gives 1005.
                var emptyDayType = int.Parse(_grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.ferie_kode, t))
                                   + DeletedDayTypeOffset;

                // The negative constant is cast into KategoriTypeEnum on purpose, to select the
                // categories offered for transferring balances from an earlier position.
                foreach (var category in _grunndataService.ListKategorier((KategoriTypeEnum) CategoriesForPreviousEmployeeTransferOptions, t))
                {
                    mergedCategories.Add(category);
                }

                Log.TraceExit(new { categories = mergedCategories, emptyDayType });
                return (categories: mergedCategories, emptyDayType : emptyDayType);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing categories for accumulated balances to transfer to a new position", ex);
                throw;
            }
        }

        /// <summary>
        /// Finds webID of given position
        /// </summary>
        /// <param name="employeeId">web id of employee.</param>
        /// <param name="date">date that program will check position valid date.</param>
        /// <returns>current position web id</returns>
        [Obsolete("This is not meant to be used for places that already support parallel positions")]
        public long FindEmployeePositionIdByDate(int employeeId, DateTime date)
        {
            return FindEmployeePositionIdByDate(employeeId, date, null);
        }
        /// <summary>
        /// Finds webID of given position
        /// </summary>
        /// <param name="employeeId">web id of employee.</param>
        /// <param name="date">date that program will check position valid date.</param>
        /// <param name="transaction"></param>
        /// <returns>current position web id</returns>
        [Obsolete("This is not meant to be used for places that already support parallel positions")]
        internal long FindEmployeePositionIdByDate(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, date, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var userPositionId = _db.FindEmployeePositionIdByDate(employeeId, date, t);

                Log.TraceExit(userPositionId);
                return userPositionId;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }


        public long FindEmployeePositionIdFromCardId(long cardId, DateTime date)
        {
            return FindEmployeePositionIdFromCardId(cardId, date, null);
        }

        internal long FindEmployeePositionIdFromCardId(long cardId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(cardId, date, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var userPositionId = _db.FindEmployeePositionIdFromCardId(cardId, date, t);

                Log.TraceExit(userPositionId);
                return userPositionId;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Check if the given card number is available in the given date range - <b>INCLUDING ALL POSITIONS FOUND TO OCCURE IN THE GIVEN DATERANGE</b>
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public bool IsCardNumberAvailableInDateRange(long cardNumber, DateTime startDate, DateTime endDate)
        {
            return IsCardNumberAvailableInDateRange(cardNumber, startDate, endDate, null);
        }

        internal bool IsCardNumberAvailableInDateRange(long cardNumber, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            // long.MinValue is passed as the position to exclude, which in practice excludes no
            // real position. Every position that uses the card in the range then counts.
            return IsCardNumberAvailableInDateRangeExcludeExistingPosition(cardNumber, startDate, endDate, long.MinValue, transaction);
        }

        /// <summary>
        /// Check if the given card number is available in the given date range, but excludes records with the given position id - <b>INCLUDING ALL POSITIONS FOUND TO OCCURE IN THE GIVEN DATERANGE</b>
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="existingPositionId"></param>
        /// <returns></returns>
        public bool IsCardNumberAvailableInDateRangeExcludeExistingPosition(long cardNumber, DateTime startDate, DateTime endDate, long existingPositionId)
        {
            return IsCardNumberAvailableInDateRangeExcludeExistingPosition(cardNumber, startDate, endDate, existingPositionId, null);
        }

        internal bool IsCardNumberAvailableInDateRangeExcludeExistingPosition(long cardNumber, DateTime startDate, DateTime endDate,
            long existingPositionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(cardNumber, startDate, endDate, existingPositionId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // An end date equal to the minimum value means an open-ended range; it is widened
                // to the maximum value so the card check covers every date from startDate onward.
                var dateToCheck = PublicConstants.DATETIME_MINVALUE_FOR_WINTID() == endDate ? PublicConstants.DATETIME_MAXVALUE_FOR_WINTID() : endDate;
                var result = _db.IsCardNumberAvailableInDateRangeExcludeExistingPosition(cardNumber, startDate, dateToCheck, existingPositionId, t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Sets a new end date on the position, resets the timedata for the days after the new end date
        /// and writes an audit log entry for the change.
        /// </summary>
        /// <param name="positionId">The position which set the end date on</param>
        /// <param name="newEndDate">The new end date</param>
        /// <param name="transaction">The current transaction</param>
        internal void SetEndDateOnPosition(long positionId, DateTime newEndDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, newEndDate, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            // The time part is dropped so the end date is a whole day. The "day after" used to
            // clear time data then starts at midnight.
            newEndDate = newEndDate.Date;

            try
            {
                var position = _db.GetEmployeePosition(positionId, t);
                // A copy is taken before EndDate is changed, so the audit comparison below sees
                // the values as they were stored.
                var previousPosition = position.DeepCopy();
                // A position end date equal to the minimum value means the position has no end, so
                // both dates are mapped to the maximum value before they are compared. This way an
                // open end counts as later than any real date.
                var newEndDateTemp = newEndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? PublicConstants.DATETIME_MAXVALUE_FOR_WINTID() : newEndDate;
                var existingPositionEndDate = position.EndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? PublicConstants.DATETIME_MAXVALUE_FOR_WINTID() : position.EndDate;
                position.EndDate = newEndDate;

                // Time data is removed only when the position is being shortened. Extending it, or
                // keeping the same end, leaves existing registrations alone.
                if (newEndDateTemp < existingPositionEndDate)
                {
                    // reset date which might go beyond the newly set end date
                    new AnsattService().SlettPeriodeTidsdataForAnsatt(positionId, newEndDate.AddDays(1), PublicConstants.DATETIME_MAXVALUE_FOR_WINTID(), false, t);
                }

                // The position is saved after the time data is cleared, inside the same
                // transaction. If a later step fails and this method owns the transaction, the
                // whole change is rolled back.
                _db.SaveEmployeePosition(position, t);

                var auditData = position.AuditLogDataChanges(previousPosition.GetAuditData());
                // An audit entry is written only when the comparison finds changed fields, so
                // setting the end date it already had leaves no log entry.
                if (auditData.Any())
                {
                    var auditEntry = AuditLogService.CreateAuditLogEntry(
                        AuditIdentity.FromPosition(positionId, position.EmployeeId),
                        AuditEventType.PositionChanged,
                        auditData);

                    var service = new AuditLogService();
                    service.SaveNewLogEntry(auditEntry, t);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        internal void DeleteEmployeePositionNotActiveCalendarsByDates(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _db.DeleteEmployeePositionNotActiveCalendarsByDates(positionId, fromDate, toDate, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        [Obsolete("Shouldn't be used in places that support parallel positions already")]
        public long? GetPositionIdAtDateFromExternalEmployeeId(long externalEmployeeId, DateTime date)
        {
            return GetPositionIdAtDateFromExternalEmployeeId(externalEmployeeId, date, null);
        }

        [Obsolete("Shouldn't be used in places that support parallel positions already")]
        internal long? GetPositionIdAtDateFromExternalEmployeeId(long externalEmployeeId, DateTime date,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(externalEmployeeId, date, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _db.GetPositionIdAtDateFromExternalEmployeeId(externalEmployeeId, date, t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Retrieves a list of data for all employees, full list.
        /// </summary>
        /// <returns>A list of EmployeeCargo.</returns>
        public List<EmployeeCargo> GetEmployeeList()
        {
            return GetEmployeeList(null);
        }

        internal List<EmployeeCargo> GetEmployeeList(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A new data component is created here instead of using the shared _db field. It
                // takes part in the same transaction because t is passed to it.
                var component = new EmployeeSqlDb();
                var result = component.GetEmployeeList(t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Retrieves a list of data for all employees,
        /// with only loginname, id and full name in. This list is filled with data faster
        /// than using other methods, and is optimized. Please use this method when you
        /// only need the two data fields on each employee.
        /// </summary>
        /// <returns>A list of EmployeeCargo.</returns>
        public List<EmployeeCargo> ListEmployees()
        {
            return ListEmployees(null);
        }

        internal List<EmployeeCargo> ListEmployees(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var component = new EmployeeSqlDb();
                var result = component.ListEmployees(t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Retrieves a list of data for all employees,
        /// with only loginname, id and full name in. This list is filled with data faster
        /// than using other methods, and is optimized. Please use this method when you
        /// only need the two data fields on each employee.
        /// </summary>
        /// <param name="employeeIdList">A list of the id's of all the employees to list. Can be empty, and will then list all employees.</param>
        /// <returns>A list of EmployeeCargo.</returns>
        public List<EmployeeCargo> ListEmployeesByEmployeeId(List<int> employeeIdList)
        {
            return ListEmployeesByEmployeeId(employeeIdList, null);
        }

        /// <summary>
        /// An empty employeeIdList lists all employees rather than none.
        /// </summary>
        internal List<EmployeeCargo> ListEmployeesByEmployeeId(List<int> employeeIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeIdList, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var component = new EmployeeSqlDb();
                var result = component.ListEmployeesByEmployeeId(employeeIdList, t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public int CountHowManyEmployeesHaveThisWageId(string wageId)
        {
            return CountHowManyEmployeesHaveThisWageId(wageId, null);
        }

        internal int CountHowManyEmployeesHaveThisWageId(string wageId, ITransactionHelper transaction)
        {
            Log.TraceEntry(wageId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _db.CountHowManyEmployeesHaveThisWageId(wageId, t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Usage: ListEmployeesByWageId("wagecode");
        /// </summary>
        /// <param name="wageId"></param>
        /// <returns></returns>
        public List<int> ListEmployeesByWageId(string wageId)
        {
            return ListEmployeesByWageId(wageId, null);
        }

        internal List<int> ListEmployeesByWageId(string wageId, ITransactionHelper transaction)
        {
            Log.TraceEntry(wageId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _db.ListEmployeesByWageId(wageId, t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }
        
        /// <summary>
        /// Usage: GetMaxExternalEmployeeId();
        /// </summary>
        /// <returns></returns>
        public long GetMaxExternalEmployeeId()
        {
            return GetMaxExternalEmployeeId(null);
        }

        internal long GetMaxExternalEmployeeId(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _db.GetMaxExternalEmployeeId(t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Usage: GetMaxEmployeeId();
        /// </summary>
        /// <returns></returns>
        public int GetMaxEmployeeId()
        {
            return GetMaxEmployeeId(null);
        }

        internal int GetMaxEmployeeId(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = _db.GetMaxEmployeeId(t);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public List<EmployeePositionCargo> ListPositionsByPositionIdsOrAll(List<long> positionIdList, bool includeDeleted = false)
        {
            // The list is passed on unchanged with no transaction; whether a null list means "all"
            // depends on the overload it calls.
            return ListPositionsByPositionIdsOrAll(positionIdList, null, includeDeleted);
        }
    }
}
