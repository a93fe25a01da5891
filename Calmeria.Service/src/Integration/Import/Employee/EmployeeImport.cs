/*
 * Imports employee records by matching each incoming entry against a cached list of known
 * employees, turning it into a person cargo plus an optional position cargo, and saving both. The
 * constructor fills the base class's field map and converters and this class's per-field property
 * setters from EmployeeImportHelper. ValidateHeader must run before conversion because conversion
 * reads Header.Date as a DateTime. Conversion creates a new person, updates the single matching
 * person, or fails when several match, and picks or splits positions the same way. Each save then
 * refreshes the cached employee list so later entries in the run see the saved state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Newtonsoft.Json.Linq;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Person;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Enhet;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Person;
using StillingsKategoriService = Calmeria.Service.Enhet.StillingsKategoriService;

namespace Calmeria.Service.Integration.Import.Employee
{
    public class EmployeeImport : ImportBase<EmployeeImportEntry>
    {
        private static readonly ITraceLog Log = TraceLogManager.GetLogger(typeof(EmployeeImport));
        /// <summary>
        /// Employees that entries are matched against. InternalPersist replaces or appends items
        /// after every save, so the list changes during a run.
        /// </summary>
        private readonly List<EmployeeCargo> _existingData;
        /// <summary>
        /// Holds the employee and position match criteria and the UpdateLatestPositionOnly switch.
        /// It falls back to EmployeeImportFilter.Default when no filter is given.
        /// </summary>
        private readonly EmployeeImportFilter _filter;
        /// <summary>
        /// Settings and lookup lists read during conversion, such as the position-history flags and
        /// the alphanumeric department list. The same object is handed to the helper's converters
        /// and setters.
        /// </summary>
        private readonly EmployeeImportSupportData _supportData;
        private readonly PositionShrinkOptions _shrinkOptions;
        private readonly EmployeeService _employeeService;
        private readonly PersonService _personService;
        private readonly EnhetService _enhetService;
        private readonly FirmaService _firmaService;
        private readonly WageTypeService _wageTypeService;
        private readonly StillingsKategoriService _stillingKategoryService;

        /// <summary>
        /// Same dictionary instance that the FieldMap property returns and that is copied into the
        /// base InternalFieldMap.
        /// </summary>
        private readonly Dictionary<string, string> _internalFieldMap = EmployeeImportHelper.FieldMap;

        /// <summary>
        /// Keyed by raw input field name. Each setter gets the entry data, the person, the position
        /// and the support data, and writes its field into the right cargo. Input fields with no
        /// setter here are ignored.
        /// </summary>
        protected Dictionary<string, Action<dynamic, PersonCargoNew, EmployeePositionCargoWithRelations, EmployeeImportSupportData>> PropertySetters = new Dictionary<string, Action<dynamic, PersonCargoNew, EmployeePositionCargoWithRelations, EmployeeImportSupportData>>();

        public EmployeeImport(EmployeeService employeeService, PersonService personService, EnhetService enhetService, FirmaService firmaService,
            WageTypeService wageTypeService, StillingsKategoriService stillingKategoryService,
            IEnumerable<EmployeeCargo> existingData = null, EmployeeImportFilter filter = null, EmployeeImportSupportData supportdata = null, PositionShrinkOptions positionShrinkOptions = PositionShrinkOptions.UpdateExistingOrAddNew)
        {
            // Copies into a new list so the Add and Remove calls in InternalPersist leave the
            // caller's collection untouched.
            _existingData = existingData == null ? new List<EmployeeCargo>() : existingData.ToList();
            _filter = filter ?? EmployeeImportFilter.Default;
            _supportData = supportdata;

            _employeeService = employeeService;
            _personService = personService;
            _enhetService = enhetService;
            _firmaService = firmaService;
            _wageTypeService = wageTypeService;
            _stillingKategoryService = stillingKategoryService;

            _shrinkOptions = positionShrinkOptions;

            // The setters get GetHeader as a callback rather than a header value. They can then
            // read the header, including the Date parsed by ValidateHeader, at the moment they run
            // instead of at construction.
            foreach (var fieldMap in _internalFieldMap)
            {
                InternalFieldMap.Add(fieldMap.Key, fieldMap.Value);
            }

            foreach (var converter in EmployeeImportHelper.GetConverters(_supportData))
            {
                Converters.Add(converter.Key, converter.Value);
            }

            foreach (var propertySetter in EmployeeImportHelper.GetPropertySetters(_supportData, GetHeader, Log))
            {
                PropertySetters.Add(propertySetter.Key, propertySetter.Value);
            }
        }

        public override string GetDatarootNodeName()
        {
            return "Employees";
        }

        /// <summary>
        /// Does no finishing work after the entries and reports false.
        /// </summary>
        protected override bool InternalFinishImport()
        {
            return false;
        }

        /// <summary>
        /// The cast to IDictionary is needed because Header is dynamic, and a missing member would
        /// not be testable by normal access. On success the string Date is replaced by the parsed
        /// DateTime, which later code such as CreateNewPosition relies on.
        /// </summary>
        public override void ValidateHeader()
        {
            if (!((IDictionary<string, object>)Header).ContainsKey("Date"))
            {
                throw new ValidationException("Employee import header does not contain required field 'Date'");
            }

            DateTime testValue;
            if (!DateTime.TryParse(Header.Date, out testValue))
            {
                throw new ValidationException(string.Format("Header.Date is in the wrong format - unable to parse it to a valid DateTime. Value='{0}'", Header.Date));
            }

            Header.Date = testValue;
        }

        /// <summary>
        /// Exposes the dynamic header as object for the property setters' callback.
        /// </summary>
        public object GetHeader()
        {
            return Header;
        }

        public override Dictionary<string, string> FieldMap
        {
            get
            {
                return _internalFieldMap;
            }
        }

        /// <summary>
        /// Builds the person and position cargo for one entry using service reads only, without a
        /// transaction. The position ends up null when the entry should not touch positions. When
        /// positions are involved it finds or creates one, may split it under position history, and
        /// then runs every matching property setter against both cargos. Finally it adjusts
        /// passwords, dates and ids before returning the pair.
        /// </summary>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Import that only reads data.")]
        protected override EmployeeImportEntry InternalConvertToCargo(ImportEntry importEntry)
        {
            // Matches against the cached _existingData using the filter's EmployeeCriteria, not
            // against the database.
            var existingEmployees = GetExistingEmployees(importEntry).ToList();
            PersonCargoNew personCargoNew;

            // Entry data is an expando-style object, so its fields can be listed as name/value
            // pairs.
            IDictionary<string, dynamic> inputData = (IDictionary<string, dynamic>)importEntry.Data;

            // If there were any fields from the import matching any of the fields that updates position (employee position cargo) we would want to mark this 
            // to be able to take decisions or add logic down the lane.
            bool fieldsUpdatingPositionExistInImport = inputData.Keys.Intersect(EmployeeImportHelper.GetAllDataMapFieldNames()).Any();

            EmployeePositionCargoWithRelations employeePositionCargoWithRelations;

            // Zero matches means a new person, one match means an update, and more than one fails
            // the entry.
            switch (existingEmployees.Count)
            {
                case 0:
                    Log.Debug("Found no matching employee, creating a new one.");
                    personCargoNew = new PersonCargoNew();
                    // A new person gets a blank position only when the entry carries position
                    // fields. Otherwise no position is created.
                    employeePositionCargoWithRelations = fieldsUpdatingPositionExistInImport ? new EmployeePositionCargoWithRelations() : null;
                    break;

                case 1:
                    // The person is reloaded from the service by EmployeeId rather than taken from
                    // the cache, so updates build on stored state.
                    personCargoNew = _personService.GetPersonNew(existingEmployees[0].EmployeeId);
                    Log.Debug(string.Format("Found one matching employee. Retrieving updated version from DB before updating. EmployeeId={0}", personCargoNew.EmployeeId));
                    var existingEmployee = personCargoNew.Employee;

                    // If fields that update employee position were found we need to look for existing positions
                    if (fieldsUpdatingPositionExistInImport)
                    {
                        // There may be cases where the job is only about updating (other) positions (not dealing with ChainStartDate and EndDate).
                        // Or updating properties unrelated to position and employee.
                        if (_filter.UpdateLatestPositionOnly)
                        {
                            // The current position in any chain wins, else the one with the latest
                            // StartDate. Without any position, a new one starts at the employee's
                            // StartDate. Its ExternalPositionId is generated from EmployeeId and a
                            // position count that is 0 in that branch.
                            if (personCargoNew.Employee.AllPositions.Any())
                            {
                                var lastPosition = existingEmployee.CurrentPositionInAnyChain ?? personCargoNew.Employee.AllPositions.OrderByDescending(x => x.StartDate).First();
                                var positionId = lastPosition.PositionId;
                                employeePositionCargoWithRelations = _employeeService.GetEmployeePositionCargoWithRelations(positionId);
                            }
                            else
                            {
                                //existing employee has no position, update with new
                                employeePositionCargoWithRelations = new EmployeePositionCargoWithRelations(existingEmployee.EmployeeId, existingEmployee.StartDate)
                                {
                                    ExternalPositionId = EmployeePositionCargo.AutogenerateExternalPositionId(existingEmployee.EmployeeId.ToString(), existingEmployee.AllPositions.Count)
                                };
                            }
                        }
                        else
                        {
                            // Matches against this employee's AllPositions using the filter's
                            // PositionCriteria.
                            var matchingPositions = GetExistingPositions(importEntry, existingEmployee).ToList();

                            switch (matchingPositions.Count)
                            {
                                case 0:
                                    Log.Debug(string.Format("Position not matched for employee with EmployeeId = {0}. Creating a new position in this import.", personCargoNew.EmployeeId));
                                    // The count passed is the number of existing positions. For
                                    // example, an employee with 2 positions gets an id generated
                                    // with 2.
                                    employeePositionCargoWithRelations = new EmployeePositionCargoWithRelations(existingEmployee.EmployeeId, existingEmployee.StartDate)
                                    {
                                        ExternalPositionId = EmployeePositionCargo.AutogenerateExternalPositionId(existingEmployee.EmployeeId.ToString(), existingEmployee.AllPositions.Count)
                                    };
                                    break;

                                case 1:
                                    employeePositionCargoWithRelations = _employeeService.GetEmployeePositionCargoWithRelations(matchingPositions[0].PositionId);
                                    Log.Debug(string.Format("Matched position with positionId = {0}. Updating it.", employeePositionCargoWithRelations.PositionId));
                                    break;

                                default:
                                    // An ambiguous position match fails the whole entry rather
                                    // than picking one.
                                    throw new ValidationException(string.Format("The specified criteria returned {0} matching positions. Import of this record fails.", matchingPositions.Count));
                            }
                        }

                        // If Positionhistory is enabled, we need to check if we should create a new position based on the entry.
                        if (_supportData.IsPositionHistoryEnabled && !employeePositionCargoWithRelations.IsNew)
                        {
                            Log.Debug("Positionhistory is enabled and there is an existing position to update. Will check if a new position should be created due to change of department or working percentage.");

                            // A split is considered only for a stored position (IsNew false). The
                            // department check and the percentage check are independent, and
                            // either one alone sets the flag.
                            var createNewPosition = false;

                            if (_supportData.IsAddPositionOnDepartmentChangeEnabled)
                            {
                                // Stays null when the entry has no department field, so a missing
                                // field never causes a split.
                                int? departmentId = null;

                                // If we don't use DepartmentIdAlphanumeric, we can directly compare the DepartmentId between existing and incoming entry.
                                if (!_supportData.DepartmentIdAlphanumeric)
                                {
                                    if (inputData.ContainsKey("DepartmentId"))
                                    {
                                        departmentId = ((dynamic)importEntry.Data).DepartmentId;
                                    }
                                }
                                else
                                {
                                    if (inputData.ContainsKey("DepartmentIdAlpha"))
                                    {
                                        // The comparison is case-insensitive because both sides
                                        // are lowered. An alphanumeric id with no match fails the
                                        // record, and the matched AvdelingNr becomes the numeric
                                        // department id.
                                        var departmentCargo = _supportData.DepartmentListAlpha.FirstOrDefault(x => x.Alfa.ToLower() == ((dynamic)importEntry.Data).DepartmentIdAlpha.ToLower());

                                        if (departmentCargo == null)
                                        {
                                            throw new ValidationException(string.Format("Entry contains an alphanumeric department Id that does not exist in Wintid ({0}). Import of this record fails.", ((dynamic)importEntry.Data).DepartmentIdAlpha));
                                        }

                                        departmentId = departmentCargo.AvdelingNr;
                                    }
                                }

                                // For example, a stored DepartmentId of 10 with an incoming 12
                                // splits, while an incoming 10 does not.
                                if (departmentId.HasValue && departmentId != employeePositionCargoWithRelations.DepartmentId)
                                {
                                    createNewPosition = true;
                                }
                            }

                            // Check if we should create a new position due to change of working percentage. 
                            if (_supportData.IsAddPositionOnPercentChangeEnabled && inputData.ContainsKey("WorkPercent") && ((dynamic)importEntry.Data).WorkPercent != employeePositionCargoWithRelations.WorkingPercentage)
                            {
                                Log.Debug("The working percentage has changed, and should cause a change of position.");

                                createNewPosition = true;
                            }

                            if (createNewPosition)
                            {
                                Log.Debug(string.Format("Creating a new position for the employee on {0}", Header.Date));
                                // The new position is derived from the current one, dated at the
                                // header's Date, and passed the old position's CorrelationId.
                                employeePositionCargoWithRelations = EmployeePositionCargoWithRelations.CreateNewPosition(employeePositionCargoWithRelations, Header.Date, true, employeePositionCargoWithRelations.CorrelationId);
                            }
                        }
                    }
                    else
                    {
                        Log.Debug("No fields updating Position included. Will not update the position.");
                        // Only person fields are updated for this entry.
                        employeePositionCargoWithRelations = null;
                    }

                    break;

                default:
                    // Logged through TraceThrow before being thrown so the count shows in the
                    // trace log.
                    var exception = new ValidationException(string.Format("The specified criteria returned {0} matching employees. Import of this record fails.", existingEmployees.Count));
                    Log.TraceThrow(exception);
                    throw exception;
            }

            Log.Debug("Setting properties on cargo");

            // The setters always need a non-null position. When no position is wanted, a throwaway
            // one absorbs position fields and is dropped after the loop.
            bool shouldUpdatePosition = employeePositionCargoWithRelations != null;

            if (!shouldUpdatePosition)
            {
                employeePositionCargoWithRelations = new EmployeePositionCargoWithRelations();
            }

            foreach (var field in (IDictionary<string, dynamic>)importEntry.Data)
            {
                try
                {
                    if (PropertySetters.ContainsKey(field.Key))
                    {
                        // The dynamic syntax with NH cargos/entities/solutionitems ('obj.Employee.ExternalEmployeeId') fails to see/use
                        // our 'ObjectPopulate' extension method, hence the Reflection++ version used in the helper method.
                        PropertySetters[field.Key](importEntry.Data, personCargoNew, employeePositionCargoWithRelations, _supportData);
                    }
                    else if (field.Key != "CalendarFromDate")
                    {
                        // Unknown fields do not fail the entry. They are only logged, except
                        // CalendarFromDate, which is passed over without a message.
                        Log.Debug("Field " + field.Key + " in the input does not have a property setter and will be ignored.");
                    }
                }
                catch (ValidationException e)
                {
                    // Names the failing field in the errors, and the bare throw keeps the original
                    // stack trace.
                    e.ValidationErrors.Add("Propertysetter that failed = " + field.Key);
                    throw;
                }
            }

            Log.Debug("Property setting complete.");

            // Special handling to discard the position if needed
            if (!shouldUpdatePosition)
            {
                employeePositionCargoWithRelations = null;
            }

            if (personCargoNew.IsNew && string.IsNullOrEmpty(personCargoNew.Password))
            {
                // A new person with no password from the input gets a random 16-character
                // password.
                personCargoNew.Password = SupportLibrary.SupportLib.RandomPassword.Generate(16);
            }

            // There's a rule in Wintid web/backend, where it uses some invalid password hashes to be able to transfer password between OFA and Wintid. 
            // It uses such invalid hash when updating a person, generates a random new password, automatically making this a hash from backend and not from frontend.
            if (!personCargoNew.IsNew && personCargoNew.Password == "xyZab4Efzh#.yo" && string.IsNullOrEmpty(personCargoNew.PasswordHash))
            {
                personCargoNew.Password = SupportLibrary.SupportLib.RandomPassword.Generate(16);
            }

            // When creating a new employee without ChainStartDate in the position we need to set the ChainStartDate and EndDate from position
            if (employeePositionCargoWithRelations != null && personCargoNew.IsNew)
            {
                // For a new person the position starts on the employee's StartDate, and an empty
                // CorrelationId becomes "__default". The position's EndDate is copied only when
                // the employee has an end date and the position is still at the minimum-date value
                // used as unset.
                employeePositionCargoWithRelations.StartDate = personCargoNew.Employee.StartDate;
                if (string.IsNullOrEmpty(employeePositionCargoWithRelations.CorrelationId))
                {
                    employeePositionCargoWithRelations.CorrelationId = "__default";
                }

                if (personCargoNew.Employee.EndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && employeePositionCargoWithRelations.EndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    employeePositionCargoWithRelations.EndDate = personCargoNew.Employee.EndDate;
                }

                //For imported new employee without poshis save external id as position external id (will be used for update).
                // Can only be done for employee if poshis is not enabled, if it is the position recives an generator externalPositionId 
                if (!_supportData.IsPositionHistoryEnabled && employeePositionCargoWithRelations.IsNew)
                {
                    // Setting the flag makes sure this position survives the discard check at the
                    // end of the method.
                    employeePositionCargoWithRelations.PositionId = personCargoNew.ExternalEmployeeId;
                    fieldsUpdatingPositionExistInImport = true;
                }
            }

            // When updating an existing employee without PositionHistory enabled
            if (employeePositionCargoWithRelations != null && !_supportData.IsPositionHistoryEnabled)
            {
                // Without position history the single position always mirrors the employee's start
                // and end dates.
                employeePositionCargoWithRelations.StartDate = personCargoNew.Employee.StartDate;
                employeePositionCargoWithRelations.EndDate = personCargoNew.Employee.EndDate;
            }

            // Now that everything from input (employee and position) are updated we can fix the dates on calendar and wage group
            EmployeeImportHelper.FixDatesOnEmployeeCalendarWageGroupAndFixedOverTime(personCargoNew.Employee, employeePositionCargoWithRelations, _supportData);

            // Last gate, so entries without position fields never return position details.
            if (!fieldsUpdatingPositionExistInImport)
            {
                employeePositionCargoWithRelations = null;
                Log.Debug(string.Format("Import of employee with ExternalEmployeeId:{0} and EmployeeID:{1} does not update position, discarding position details.", personCargoNew.ExternalEmployeeId, personCargoNew.EmployeeId));
            }

            // A null Position tells InternalPersist to save the person without new or updated
            // positions.
            return new EmployeeImportEntry(personCargoNew, employeePositionCargoWithRelations);
        }

        /// <summary>
        /// Saves one converted entry. It fills a missing ExternalPositionId, then inside one
        /// TransactionWrapper call runs the helper's pre-persist updates, loads the person's other
        /// positions and saves a snapshot. Afterwards it refreshes the cache so later entries match
        /// the saved employee.
        /// </summary>
        protected override bool InternalPersist(EmployeeImportEntry employeeImportEntry)
        {
            var position = employeeImportEntry.Position;
            var person = employeeImportEntry.Person;

            // There's an edge case here, where you import a new employee. Then the ExternalPositionId must be auto-generated based on employee + byte
            // Above, the employee will be enriched with the autogenerated OrganizationKey when person few. But in the original solution
            // this was based on employeePositionCargoWithRelations.Employee, which would be null even though you had ExternalEmployeeId updated.
            // There's no documentation (?) that updates from employeePositionCargoWithRelations.Employee will update the employee saved.
            if (position != null && string.IsNullOrEmpty(position.ExternalPositionId) && person.Employee.ExternalEmployeeId > 0)
            {
                // Generated only while empty and when ExternalEmployeeId is positive. It combines
                // that id with the employee's current position count.
                position.ExternalPositionId = EmployeePositionCargo.AutogenerateExternalPositionId(person.Employee.ExternalEmployeeId.ToString(), person.Employee.AllPositions.Count);
            }

            List<EmployeePositionCargoWithRelations> newAndUpdatedPositions;

            // The snapshot gets a list of zero or one explicitly changed positions.
            if (position != null)
            {
                newAndUpdatedPositions = new List<EmployeePositionCargoWithRelations>();
                newAndUpdatedPositions.Add(position);
            }
            else
            {
                newAndUpdatedPositions = new List<EmployeePositionCargoWithRelations>();
            }

            // Every step receives the wrapper's transaction t, so position fixes and the snapshot
            // save share it. The import type used does not delete positions implicitly and sets
            // the previous position's end date.
            var employeeid = DataHelper.TransactionWrapper(null, t =>
            {
                EmployeeImportHelper.PositionUpdatesBeforePersist(position, _enhetService, _firmaService, _wageTypeService, _stillingKategoryService, t);

                var positionList = _personService.LoadMissingPositionsInListFromDb(person, newAndUpdatedPositions, null, t);
                var personId = _personService.SavePersonSnapshot(person, positionList, EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate, true, t);

                return personId;
            });

            // Replaces the first cached employee with the saved id by person.Employee, or simply
            // appends it. A later entry for the same person then matches the updated cargo instead
            // of a stale one.
            if (_existingData.Any(x => x.EmployeeId == employeeid))
            {
                var current = _existingData.First(x => x.EmployeeId == employeeid);
                _existingData.Remove(current);
            }
            _existingData.Add(person.Employee);
            Log.Debug(string.Format("Employee with employee.employeeid = {0}", employeeid));

            return true;
        }

        /// <summary>
        /// Uses the base GetExistingEntries over the cached employees with the filter's employee
        /// criteria.
        /// </summary>
        public IEnumerable<EmployeeCargo> GetExistingEmployees(ImportEntry importEntry)
        {
            return GetExistingEntries(importEntry, _existingData, _filter.EmployeeCriteria);
        }

        /// <summary>
        /// Same matching as for employees, but over one employee's AllPositions with the position
        /// criteria.
        /// </summary>
        private IEnumerable<EmployeePositionCargo> GetExistingPositions(ImportEntry importEntry, EmployeeCargo existingEmployee)
        {
            return GetExistingEntries(importEntry, existingEmployee.AllPositions, _filter.PositionCriteria);
        }
    }
}
