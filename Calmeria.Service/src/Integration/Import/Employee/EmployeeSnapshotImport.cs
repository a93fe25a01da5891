using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Person;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Defaults;
using Calmeria.Service.Enhet;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Integration.Export;
using Calmeria.Service.Person;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System.Data.SqlTypes;

namespace Calmeria.Service.Integration.Import.Employee
{
    /// <summary>
    /// The annotation's stated reason is only that this import reads data, so it must not be read
    /// as saying anything else about the class.
    /// </summary>
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed,"Import that only reads data.")]
    public class EmployeeSnapshotImport : ImportBase<EmployeeAndPositionImportEntry>
    {
        private static readonly ITraceLog Log = TraceLogManager.GetLogger(typeof(EmployeeSnapshotImport));
        private readonly EmployeeImportFilter _filter;
        private readonly EmployeeImportSupportData _supportData;
        private readonly EmployeeService _employeeService;
        private readonly PersonService _personService;
        private readonly EnhetService _enhetService;
        private readonly FirmaService _firmaService;
        private readonly WageTypeService _wageTypeService;
        private readonly StillingsKategoriService _stillingKategoryService;

        // Event emitted when import is complete.
        public event EmployeeImportEventHandler EmployeeSnapshotImportFinishedEvent;

        private readonly Dictionary<string, string> _internalFieldMap = EmployeeImportHelper.FieldMap;

        /// <summary>
        /// These are filled once in the constructor with employee-level setters, keyed by input
        /// field name. Position setters are fetched again per call and are not stored here.
        /// </summary>
        protected Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, EmployeeImportSupportData>> PropertySetters = new Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, EmployeeImportSupportData>>();

        private readonly DefaultValueService _defaultValueService = new DefaultValueService();
        private readonly Dictionary<int, EmployeeCargo> _employeesHandledMap = new Dictionary<int, EmployeeCargo>();

        public EmployeeSnapshotImport(
            EmployeeService employeeService,
            PersonService personService,
            EnhetService enhetService,
            FirmaService firmaService,
            WageTypeService wageTypeService,
            StillingsKategoriService stillingKategoryService,
            EmployeePositionImportTypeEnum importType,
            EmployeeImportFilter filter = null,
            EmployeeImportSupportData supportdata = null)
        {
            // With no filter given, the snapshot default applies. With no support data given, it
            // is read here, as the callers of the employee import do.
            _filter = filter ?? EmployeeImportFilter.DefaultSnapshot;
            _supportData = supportdata ?? EmployeeImportHelper.GetSupportData();

            _employeeService = employeeService;
            _personService = personService;
            _enhetService = enhetService;
            _firmaService = firmaService;
            _wageTypeService = wageTypeService;
            _stillingKategoryService = stillingKategoryService;
            ImportType = importType;

            foreach (var item in _internalFieldMap)
            {
                InternalFieldMap.Add(item.Key, item.Value);
            }

            foreach (var converter in EmployeeImportHelper.GetEmployeeConverters(_supportData))
            {
                Converters.Add(converter.Key, converter.Value);
            }

            var positionConverters = EmployeeImportHelper.GetPositionConverters(_supportData);
            // The nested Positions list gets its own converter. Each row becomes a new
            // ExpandoObject that holds only the fields that had a converter and a usable value.
            Converters.Add("Positions", (input, output) =>
            {
                var list = new List<ExpandoObject>();
                foreach (IDictionary<string, object> row in input.Positions)
                {
                    var item = new ExpandoObject();
                    foreach (var key in row.Keys)
                    {
                        if (positionConverters.ContainsKey(key))
                        {
                            // A value is converted only if it is a non-empty string or a
                            // List<object>. Any other type fails the "as string" test and is
                            // skipped with a debug log, just like an empty value.
                            if (!string.IsNullOrEmpty(row[key] as string) || row[key] is List<object>)
                            {
                                try
                                {
                                    Log.Debug(string.Format("Processing position converter for field {0} = '{1}'", key, row[key]));
                                    positionConverters[key](row, item);
                                }
                                catch (Exception ex)
                                {
                                    // The converter's exception is wrapped with the field name and
                                    // raw value, so a bad row shows which field failed.
                                    throw new ApplicationException(string.Format("Convert Text to Typed failed on field '{0}' which has value '{1}'. See inner exception for details.", key, row[key]), ex);
                                }
                            }
                            else
                            {
                                Log.Debug("Field '" + key + "' is empty / has no value or can not correctly be interpreted as a string or as a list of items. Ignoring it. If this is wrong, please check the import file format.");
                            }
                        }
                        else
                        {
                            Log.Debug(string.Format("Field '{0}' with value '{1}' Does not have a defined converter - so it is ignored.", key, row[key]));
                        }
                    }

                    // A row where no field converted is still added as an empty item, so the
                    // number of positions always matches the input.
                    list.Add(item);
                }

                output.Positions = list;
            });

            foreach (var propertySetter in EmployeeImportHelper.GetEmployeePropertySetters(_supportData, GetHeader, Log))
            {
                PropertySetters.Add(propertySetter.Key, propertySetter.Value);
            }

            //Attach local listener to finished event.
            AttachLocalListenerToBaseFinishedEvent();
        }


        public EmployeePositionImportTypeEnum ImportType { get; }

        private void AttachLocalListenerToBaseFinishedEvent()
        {
            // The finished event passes the live handled map, not a copy. It also reads
            // ShouldSendOwnerlessDataEmails from support data, so support data must not be null by
            // the time the import finishes.
            ImportFinishedEvent += (sender, finished) => EmployeeSnapshotImportFinishedEvent?.Invoke(this, new EmployeeImportEventArgs() { EmployeesHandledMap = _employeesHandledMap, ShouldSendOwnerlessDataEmails=_supportData.ShouldSendOwnerlessDataEmails});
        }
        
        public override string GetDatarootNodeName()
        {
            return "Employees";
        }

        protected override bool InternalFinishImport()
        {
            Log.Info("EmployeeSnapshotImport: Import completed successfully");
            // This returns false after logging success. The meaning of the return value belongs to
            // the base class.
            return false;
        }

        public override void ValidateHeader()
        {
            // Does the header contain a date field
            if (!((IDictionary<string, object>)Header).ContainsKey("Date"))
            {
                throw new ValidationException("Employee import header does not contain required field 'Date'");
            }

            // Can date be parsed?
            DateTime hr = new DateTime();
            // TryParse uses the current culture, so which date formats are accepted depends on the
            // machine running the import.
            if (!DateTime.TryParse(Header.Date, out hr))
            {
                throw new ValidationException(string.Format("Header.Date is in the wrong format - unable to parse it to a valid DateTime. Value='{0}'", Header.Date));
            }

            // Header.Date changes here from the raw text to a DateTime. Setters that read the
            // header through GetHeader see the parsed value only after ValidateHeader has run.
            Header.Date = hr;
        }

        public object GetHeader()
        {
            return Header;
        }

        public override Dictionary<string, string> FieldMap
        {
            get { return _internalFieldMap; }
        }

        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Import that only reads data.")]
        protected override EmployeeAndPositionImportEntry InternalConvertToCargo(ImportEntry importEntry)
        {
            // The list holds zero or one employee. GetExistingEmployees never returns more, so the
            // "too many" branch below is not reached from this path.
            var existingEmployees = GetExistingEmployees(importEntry).ToList();
            var positionList = new List<EmployeePositionCargoWithRelations>();
            var hasPositions = ((IDictionary<string, object>)importEntry.Data).ContainsKey("Positions");

            PersonCargoNew person = RetrieveExistingOrCreateNewEmployee(existingEmployees);
            ExecuteEmployeePropertySetters(importEntry, person);

            var employee = person.Employee;

            if (hasPositions)
            {
                foreach (var position in ((dynamic)importEntry.Data).Positions)
                {
                    EmployeePositionCargoWithRelations positionCargoWithRelations = ProcessPosition(position, person, employee, positionList);

                    // Replace the existing position with the same id
                    if (!positionCargoWithRelations.IsNew)
                    {
                        var existingPosition = employee.AllPositions.FirstOrDefault(x => x.PositionId == positionCargoWithRelations.PositionId);
                        if (existingPosition != null)
                        {
                            employee.AllPositions.Remove(existingPosition); 
                        }
                    }

                    employee.AllPositions.Add(positionCargoWithRelations);
                }
            }

            // The password fix runs after the property setters, so an imported password takes
            // priority over a generated one.
            FixPassword(person);

            return new EmployeeAndPositionImportEntry(person, positionList);
        }

        /// <summary>
        /// A position is skipped only in Snapshot mode with a cutoff set, for an employee that
        /// already exists, and only when the matching stored position (by ExternalPositionId) ends
        /// before the cutoff day. For example, with a cutoff on day D, a stored end on D-1 is
        /// skipped and a stored end on D is kept. Positions not yet in the database are never
        /// skipped.
        /// </summary>
        private bool ShouldSkipPositionDueToCutoffDate(EmployeeCargo employeeFromWintidDb, EmployeePositionCargoWithRelations importedPosition)
        {
            if (ImportType != EmployeePositionImportTypeEnum.SnapshotImport
                || !_supportData.SnapshotCutoffDate.HasValue)
            {
                return false;
            }

            var cutoff = _supportData.SnapshotCutoffDate.Value.Date;

            if (employeeFromWintidDb.IsNew)
            {
                return false;
            }

            //If we do not find the position ID we cannot handle it - skip the processing of it.
            //This is quite complicated to describe without furckloads of pictures. The check is nessecary.
            if (employeeFromWintidDb.AllPositions.TrueForAll(x => x.ExternalPositionId != importedPosition.ExternalPositionId))
            {
                return false;
            }

            var positionFromDb = employeeFromWintidDb.AllPositions.FirstOrDefault(x => x.ExternalPositionId == importedPosition.ExternalPositionId);
            if (positionFromDb == null)
            {
                return false;
            }

            //If the existing position ends on or after the cutoffdate there is no reason to skip this position
            if (positionFromDb.SanitizedEndDate.Date >= cutoff)
            {
                return false;
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug($"Importing snapshot update to employee ID {employeeFromWintidDb.ExternalEmployeeId}: " +
                          $"skipping update of position {importedPosition.ExternalPositionId} since it exists in WinTid " +
                          $"with end date {positionFromDb.SanitizedEndDate} which is before the cutoffdate {cutoff} " +
                          $"configured in wt_system.snapshot_cutoff_date. Position skipped.");
            }

            return true;
        }

        /// <summary>
        /// A new person without a password gets a random 16-character password. An existing person
        /// gets one only when both the marker value matches and no hash is stored.
        /// </summary>
        private static void FixPassword(PersonCargoNew person)
        {
            //If data does NOT contain a password and the person.password object is not populated yet - we must generate a random password...
            //OR if person is an existing object, but the data has no password, it is understood as blanking the password altogether
            if ((person.IsNew && string.IsNullOrEmpty(person.Password)) ||
                (!person.IsNew && person.Password == "xyZab4Efzh#.yo" && string.IsNullOrEmpty(person.PasswordHash)))
            {
                person.Password = RandomPassword.Generate(16);
            }
        }

        private EmployeePositionCargoWithRelations ProcessPosition(dynamic positionData, PersonCargoNew person, EmployeeCargo employee, List<EmployeePositionCargoWithRelations> positionList)
        {
            EmployeePositionCargoWithRelations position;

            if (((IDictionary<string, object>)positionData).ContainsKey("PositionId"))
            {
                var positionId = RetrieveExistingOrCreateNewPosition(positionData, employee, out position);

                // The same check is repeated below because the position variable may have been
                // replaced by a copied bordering position in between. A skipped existing position
                // is still added to the result list unchanged.
                if (!SkipPositionProcessingDueToEndingBeforeCutoffDate(position))
                {
                    position = ProcessCopyOfSettingsFromPriorBorderingPosition(positionData, person, positionList, position);

                    ExecutePositionPropertySetters(positionData, person, positionId, position);
                }
            }
            else
            {
                throw new ArgumentException(
                                $"Importing employee with External Employee Id = {person.Employee.ExternalEmployeeId} fails since one of the imported positions has no PositionId");
            }

            if (!SkipPositionProcessingDueToEndingBeforeCutoffDate(position))
            {
                //Clean calendars, wagegroups and fixedovertime that doens't get a new date (StartDate) after startdate has been imported.
                EmployeeImportHelper.FixDatesOnEmployeeCalendarWageGroupAndFixedOverTime(employee, position, _supportData);
            }

            positionList.Add(position);
            return position;
        }

        private bool SkipPositionProcessingDueToEndingBeforeCutoffDate(EmployeePositionCargoWithRelations position)
        {
            // If no cutoff is set, the lifted comparison with a null DateTime? is false, so
            // nothing is skipped. Unlike the persist-time check, this compares the full end value
            // and not only the date part.
            if (ImportType == EmployeePositionImportTypeEnum.SnapshotImport
                && !position.IsNew
                && position.SanitizedEndDate < _supportData.SnapshotCutoffDate)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Settings are copied only for new positions, and only when copying is not disabled. The
        /// copy replaces the position object, and the full set of property setters then runs on
        /// that copy.
        /// </summary>
        private EmployeePositionCargoWithRelations ProcessCopyOfSettingsFromPriorBorderingPosition(dynamic positionData, PersonCargoNew person, List<EmployeePositionCargoWithRelations> positionList, EmployeePositionCargoWithRelations position)
        {
            if (!_supportData.IsPositionCopySettingsDisabled && position.IsNew)
            {
                Log.Debug("Checking if position has a prior bordering position.");
                //If the import does not contain a CorrelationId we need a new default correlationId to be used (and copied from if a border is found)
                //the marker "__default" magical string is used to denote this.
                if (!HasField(positionData, "CorrelationId"))
                {
                    Log.Debug("Import for current position does not contain CorrelationId. Defaulting to __default");
                    positionData.CorrelationId = "__default";
                }

                //When a value is set this is executed first so that the correlationID has been set on the new position
                ExecutePositionPropertySetter(positionData, person, position, "CorrelationId");

                //This are used for checking for matching overlapping positions that can "transport" a correlationId
                ExecutePositionPropertySetter(positionData, person, position, "PositionStartDate");
                ExecutePositionPropertySetter(positionData, person, position, "PositionId");

                //Finds the relevant bordering position - primarily from the import/snapshot data, but in case of "Startnextday" also from the data in the Calmeria DB
                //THis relies on the correlationId created above.
                var borderingPosition = person.Employee.AllPositions.Find(x => x.EndDate.AddDays(1) == position.StartDate && x.CorrelationId == position.CorrelationId);
                if (borderingPosition == null && ImportType == EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate)
                {
                    // Startnextday also accepts a prior position that started earlier and is still
                    // running on the new start date.
                    borderingPosition = person.Employee.AllPositions.Find(x => x.StartDate < position.StartDate && x.SanitizedEndDate >= position.StartDate && x.CorrelationId == position.CorrelationId);
                }

                if (borderingPosition != null)
                {
                    //Retrieve the prior position either from local cache, or from Database.
                    var priorPositionCargoWithRelations = positionList.SingleOrDefault(x => x.ExternalPositionId == borderingPosition.ExternalPositionId) ?? _employeeService.GetEmployeePositionCargoWithRelations(borderingPosition.PositionId);

                    //if it was found, copy the settings
                    Log.Debug("Found a prior bordering position, copying settings from it.");
                    position = priorPositionCargoWithRelations.CreateNewBorderingPositionWithData();
                }
            }

            return position;
        }

        /// <summary>
        /// The return value is null when no stored position exists. In that case the out parameter
        /// is a position filled with default values, starting at the employee's start date.
        /// </summary>
        private long? RetrieveExistingOrCreateNewPosition(dynamic positionData, EmployeeCargo employee, out EmployeePositionCargoWithRelations position)
        {
            string externalPositionId = positionData.PositionId;
            var positionId = _employeeService.GetPositionIdByExternalEmployeeIdAndExternalPositionId(employee.ExternalEmployeeId, externalPositionId, false);

            //When no position found - get a default resultset - but do NOT set a this on the object.
            //When we are creating a new position - do we only recieve the entire thing as the parameter
            if (positionId == null)
            {
                //Populate empty object with some default values.
                position = _defaultValueService.GetPositionWithDefaultValues(employee.EmployeeId, employee.StartDate);
            }
            else
            {
                position = _employeeService.GetEmployeePositionCargoWithRelations(positionId.Value);
            }

            //At this point we have the employeePositionCargoWithRelations object ...
            // - Either populated with default data
            // - Or the existing object. We are not sure that the position should be added to the
            //   collection but if it is, it needs to be added so that employee.allpositions returns the updated value, otherwise the position is disregarded and no changes applied.
            return positionId;
        }

        private void ExecutePositionPropertySetters(dynamic positionData, PersonCargoNew person, long? positionId,
            EmployeePositionCargoWithRelations position)
        {
            Log.Debug(string.Format("Setting properties on position {0}", positionId));

            // The setter dictionary is rebuilt on every call, and setters run in the input's field
            // order.
            var setterDictionary = EmployeeImportHelper.GetPositionPropertySetters(_supportData, GetHeader, ImportType, Log);

            //Make a list of propertysetters for the fields in the current position.
            foreach (var item in (IDictionary<string, object>)positionData)
            {
                if (setterDictionary.ContainsKey(item.Key))
                {
                    try
                    {
                        setterDictionary[item.Key](positionData, person, position, _supportData);
                    }
                    catch (ValidationException validationExceptionOnSetter)
                    {
                        // The failing field name is added to the validation errors and the
                        // original exception is rethrown, so the stack trace is kept.
                        validationExceptionOnSetter.ValidationErrors.Add("Propertysetter that failed = " + item.Key);

                        throw;
                    }
                }
                else
                {
                    // These three from-date fields have no setter by design, so they are left out
                    // of the "ignored" log.
                    if (item.Key != "CalendarFromDate" && item.Key != "WageGroupFromDate" && item.Key != "FixedOvertimeFromDate")
                    {
                        Log.Debug("Field " + item.Key + " in the input does not have a property setter and will be ignored.");
                    }
                }
            }

            Log.Debug("Property setting on position complete.");
        }

        private void ExecutePositionPropertySetter(dynamic positionData, PersonCargoNew person, EmployeePositionCargoWithRelations position, string fieldName)
        {
            var setterDictionary = EmployeeImportHelper.GetPositionPropertySetters(_supportData, GetHeader, ImportType, Log);

            // Unlike the bulk version, a field missing from the input is an error here. The
            // callers make sure CorrelationId is present before calling.
            if (!((IDictionary<string, object>)positionData).ContainsKey(fieldName))
                throw new InvalidOperationException("Field " + fieldName + " does not exist in the imported data. unable to execute propertysetter.");

            if (!setterDictionary.ContainsKey(fieldName))
            {
                Log.Debug("Field " + fieldName + " in the input does not have a property setter and will be ignored.");
                return;
            }

            try
            {
                setterDictionary[fieldName](positionData, person, position, _supportData);
            }
            catch (ValidationException validationExceptionOnSetter)
            {
                validationExceptionOnSetter.ValidationErrors.Add("Propertysetter that failed = " + fieldName);

                throw;
            }
        }


        private void ExecuteEmployeePropertySetters(ImportEntry importEntry,
            PersonCargoNew person)
        {
            var setterDictionary = EmployeeImportHelper.GetEmployeePropertySetters(_supportData, GetHeader, Log);

            Log.Debug("Setting properties on employee");

            //Make a list of propertysetters for the fields in the current position.
            foreach (var item in (IDictionary<string, object>)importEntry.Data)
            {
                if (setterDictionary.ContainsKey(item.Key))
                {
                    try
                    {
                        // Employee-level setters share the position-setter signature, so each one
                        // gets a throwaway position that is never stored.
                        setterDictionary[item.Key](importEntry.Data, person, new EmployeePositionCargoWithRelations(), _supportData);
                    }
                    catch (ValidationException validationExceptionOnSetter)
                    {
                        validationExceptionOnSetter.ValidationErrors.Add("Propertysetter that failed = " + item.Key);

                        throw;
                    }
                }
                else
                {
                    Log.Debug("Field " + item.Key + " in the input does not have a property setter and will be ignored.");
                }
            }

            Log.Debug("Property setting on position complete.");
        }

        private PersonCargoNew RetrieveExistingOrCreateNewEmployee(List<EmployeeCargo> existing)
        {
            PersonCargoNew person;
            // One match reloads the full person from the database. Two or more matches fail the
            // whole record.
            switch (existing.Count)
            {
                case 0:
                    //No matching employee - return a default employee object
                    Log.Debug("Found no matching employee, creating a new one.");
                    person = _defaultValueService.GetEmployeePersonWithDefaultValues();
                    break;
                case 1:
                    //Retrieve the person
                    person = _personService.GetPersonNew(existing.Single().EmployeeId);
                    Log.Debug(string.Format("Found one matching employee. Retrieving updated version from DB before updating. EmployeeId={0}", person.EmployeeId));
                    break;
                default:
                    //Too many found - create error exception.
                    var ex = new ValidationException(string.Format("The specified criteria returned {0} matching employees. Import of this record fails.", existing.Count));

                    Log.TraceThrow(ex);

                    throw ex;
            }
            return person;
        }

        protected override bool InternalPersist(EmployeeAndPositionImportEntry employeeImportEntry)
        {
            int employeeId = -1;

            var person = employeeImportEntry.Person;
            var positions = employeeImportEntry.Positions;

            // All position updates and the final save run in one transaction, so a failure in any
            // step rolls back the whole employee.
            DataHelper.TransactionWrapper(null, t =>
            {
                foreach (var pos in employeeImportEntry.Positions)
                {
                    // Each position is updated before missing positions are loaded from the
                    // database, so only imported positions go through this step.
                    EmployeeImportHelper.PositionUpdatesBeforePersist(pos, _enhetService, _firmaService, _wageTypeService, _stillingKategoryService, t);
                }

                switch (ImportType)
                {
                    case EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate:
                        positions = _personService.LoadMissingPositionsInListFromDb(person, positions, null, t);
                        break;
                    case EmployeePositionImportTypeEnum.SnapshotImport:
                        if (_supportData.SnapshotCutoffDate.HasValue)
                        {
                            positions = HandleCutoffDateForNewAndUpdatedPositions(person, t, positions);
                        }
                        break;
                    case EmployeePositionImportTypeEnum.SnapshotImportByFirm:
                        positions = _personService.LoadMissingPositionsFromFirmsNotIncludedInImport(person, positions, t);
                        break;
                }

                // The list that gets saved depends on the mode: Startnextday adds stored positions
                // missing from the import, Snapshot trims by cutoff, and Snapshot30Days adds
                // positions from firms that are not in the import.
                _personService.SavePersonSnapshot(person, positions, ImportType, false, t);
            });

            employeeId = person.EmployeeId;

            //Update the map used for correct reporting of what was actually done during import
            UpdateExistingDataAndHandledMap(employeeId, person);

            Log.Debug(string.Format("Employee with employee.employeeid = {0}", employeeId));

            return true;
        }

        private List<EmployeePositionCargoWithRelations> HandleCutoffDateForNewAndUpdatedPositions(PersonCargoNew person, ITransactionHelper t, List<EmployeePositionCargoWithRelations> positions)
        {
            List<EmployeePositionCargoWithRelations> positionsForLoadingMissingPositions;
            // For an existing employee, only positions already stored and ending before the cutoff
            // are removed. For a new employee, any imported position ending before the cutoff is
            // removed.
            if (!person.Employee.IsNew)
            {
                var fromDb = _employeeService.GetEmployeeByExternalId(person.Employee.ExternalEmployeeId, t);
                foreach (var pos in positions.Where(pos => ShouldSkipPositionDueToCutoffDate(fromDb, pos)).ToList())
                {
                    // this position exists in wintid, and is in conflict with the cutoff date
                    // so we skip the import of it completely, and just skip it, such that that other positions can
                    // cause missing positions to be terminateddue to the "Load existing positions from db"-function
                    // later in this import process
                    positions.Remove(pos);
                }
            }
            else
            {
                foreach (var missing in positions
                    .Where(pos => pos.SanitizedEndDate < _supportData.SnapshotCutoffDate.Value)
                    .ToList())
                {
                    positions.Remove(missing);
                }
            }


            // Clamping is applied after the filtering, so only positions that survived the filter
            // are affected.
            SetPositionStartDateNoEarlierThanCutoffForPositionsThatCrossCutoffDate(
                positions,
                _supportData.SnapshotCutoffDate.Value
            );


            //NOTE: when the incoming import data does not yet contain the relevant employment for the employee
            //      this will nevertheless add that employment and add all the old employments, if not already there
            //      ie. if a new employee is being imported for the first time, this step will add all the missing positions
            //      but because it is using the db positions the enddates will also be the old, unmodified end dates
            //      The subsequent import will contain the employee, and fix the end date then.
            if (!person.Employee.IsNew)
            {
                // Only existing employees get stored positions added back. A new employee has
                // nothing stored to load.
                positionsForLoadingMissingPositions = _personService.LoadMissingPositionsInListFromDb(person, positions, _supportData.SnapshotCutoffDate, t);
            }
            else
            {
                positionsForLoadingMissingPositions = positions;
            }


            positions = positionsForLoadingMissingPositions;
            return positions;
        }

        private void SetPositionStartDateNoEarlierThanCutoffForPositionsThatCrossCutoffDate(List<EmployeePositionCargoWithRelations> positions, DateTime cutoffDate)
        {
            // A position that starts before the cutoff and ends on or after it now starts on the
            // cutoff. For example, a start on D-5 with an end on D+3 becomes a start on D. The
            // objects in the list are changed in place.
            foreach (var pos in positions.Where(x => x.StartDate < cutoffDate && x.SanitizedEndDate >= cutoffDate))
            {
                pos.StartDate = cutoffDate;
            }
        }

        private void UpdateExistingDataAndHandledMap(int employeeid, PersonCargoNew person)
        {
            // The map is keyed by the id passed in, so a later entry with the same key overwrites
            // the earlier employee.
            _employeesHandledMap[employeeid] = person.Employee;
        }

        
        public IEnumerable<EmployeeCargo> GetExistingEmployees(ImportEntry importEntry)
        {
            try
            {
                // An empty result means "create a new employee". That happens when EmployeeId is
                // missing, null, not a positive long, or not found. Any other lookup error is
                // logged and rethrown.
                if (importEntry?.Data is IDictionary<string, object> data && data.TryGetValue("EmployeeId", out var idValue) && idValue != null)
                {
                    if (long.TryParse(idValue.ToString(), out var externalId) && externalId > 0)
                    {
                        try
                        {
                            var employee = _employeeService.GetEmployeeByExternalId(externalId);
                            if (employee != null)
                            {
                                Log.Debug($"EmployeeSnapshotImport: Retrieved employee with ExternalEmployeeId={externalId}");
                                return new[] { employee };
                            }
                        }
                        catch (DataNotFoundException)
                        {
                            Log.Debug($"EmployeeSnapshotImport: No existing employee for ExternalEmployeeId={externalId} - will create new");
                        }
                    }
                    else
                    {
                        Log.Info($"EmployeeSnapshotImport: Invalid EmployeeId value '{idValue}'");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("EmployeeSnapshotImport: Unexpected error during lookup: " + ex.Message, ex);
                throw;
            }

            return Enumerable.Empty<EmployeeCargo>();
        }


        private bool HasField(dynamic data, string fieldName)
        {
            if (((IDictionary<string, object>) data).ContainsKey(fieldName))
            {
                return true;
            }

            return false;
        }

    }
}
