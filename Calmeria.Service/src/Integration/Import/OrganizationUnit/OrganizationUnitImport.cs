/*
 * Imports organization-unit records as departments, turning each import entry into an
 * AvdelingCargo and saving it through EnhetService. The constructor registers Converters that
 * check and normalize raw fields, and PropertySetters that copy field values onto a department
 * cargo. For each entry, InternalConvertToCargo looks up UnitId in a department list read once at
 * construction. It then reloads a single match from the service, or starts a new cargo when none
 * match, and runs the setter for each input field. The support data's AlphanumericDepartmentId
 * flag decides everywhere whether UnitId is matched and stored as Alfa or as the numeric
 * AvdelingNr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Integration.Import.ImportCargo.OrganizationUnit;
using SupportLibrary.Exceptions;
using SupportLibrary.Import;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Import.OrganizationUnit
{
    public class OrganizationUnitImport : ImportBase<AvdelingCargo>
    {
        private static readonly ITraceLog Log = TraceLogManager.GetLogger(typeof(OrganizationUnitImport));

        /// <summary>
        /// Snapshot of departments used for UnitId matching; it is set once in the constructor and
        /// this class never refreshes it.
        /// </summary>
        private readonly RelationCargoList<AvdelingCargo> _existingData;
        private readonly EnhetService _enhetService;
        private readonly OrganizationUnitImportSupportData _supportData;
        /// <summary>
        /// Identity map of the four accepted field names; it is copied into the base
        /// InternalFieldMap and returned as-is by FieldMap.
        /// </summary>
        private readonly Dictionary<string, string> _internalFieldMap = new Dictionary<string, string>
        {
            { "UnitType", "UnitType" },
            { "UnitId", "UnitId" },
            { "UnitName", "UnitName" },
            { "ManagerEmployeeId", "ManagerEmployeeId" }
        };

        /// <summary>
        /// Keyed by input field name; each setter receives the whole entry data, the target cargo
        /// and the support data.
        /// </summary>
        protected Dictionary<string, Action<dynamic, AvdelingCargo, OrganizationUnitImportSupportData>> PropertySetters = new Dictionary<string, Action<dynamic, AvdelingCargo, OrganizationUnitImportSupportData>>();

        /// <summary>
        /// When importing data that relates to specific cargos, such as Employee import relates to ContractCargo, we need to retrieve a number
        /// of objects to assign to the <c>entity</c> -variable prior to entering the insert-import method.
        /// </summary>
        /// <param name="existingData">
        /// When existingData is specified, the constructor will NOT read the existing data, but instead rely on the existing data to do the comparison. 
        /// By taking the data source in the constructor, we enable the following behaviors -
        /// * The caller can pre-fetch existing records instead of us hitting the DB once for every import or 
        /// * Import callers can supply the data when data is not only available from School. Such as Department Takeover.
        /// </param>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Imports should not be inside an existing transaction and this data is read before the actual transaction-based inserts happen.")]
        public OrganizationUnitImport(EnhetService enhetService, OrganizationUnitImportSupportData supportData, RelationCargoList<AvdelingCargo> existingData = null)
        {
            this._enhetService = enhetService;
            // A caller-supplied list skips the ListDepartment read, so one prefetched list can
            // serve many imports.
            this._existingData = existingData ?? this._enhetService.ListDepartment();
            this._supportData = supportData;

            foreach (var item in this._internalFieldMap)
            {
                this.InternalFieldMap.Add(item.Key, item.Value);
            }

            this.Converters.Add("UnitType", (input, o) =>
            {
                // UnitType is only validated and never assigned; any value other than "D", for
                // example "S", fails the record.
                if (input.UnitType != "D") throw new ValidationException(string.Format("Invalid UnitType - {0}, only 'D' for Department is supported..", input.UnitType));
            });

            this.Converters.Add("UnitId", (input, o) =>
            {
                o.UnitId = input.UnitId;
            });

            this.Converters.Add("UnitName", (input, o) =>
            {
                o.UnitName = input.UnitName;
            });

            this.Converters.Add("ManagerEmployeeId", (input, o) =>
            {
                // Null or sentinel input becomes int.MinValue, the "no manager" marker the
                // ManagerEmployeeId setter checks; anything else must parse as an int or int.Parse
                // throws.
                string inputValue = input.ManagerEmployeeId?.ToString()?.Trim();

                if (ImportSentinelHelper.IsNullSentinel(inputValue))
                    o.ManagerEmployeeId = int.MinValue;
                else
                    o.ManagerEmployeeId = int.Parse(input.ManagerEmployeeId);
            });

            // The lambda's third parameter shadows the field and holds whatever support data the
            // caller passes, which is this._supportData at the call in InternalConvertToCargo.
            this.PropertySetters.Add("UnitName", (input, department, _supportData) =>
            {
                department.Navn = input.UnitName;
            });

            this.PropertySetters.Add("UnitId", (input, department, _supportData) =>
            {
                // In numeric mode a UnitId such as "A12" makes int.Parse throw, while "42" sets
                // AvdelingNr to 42.
                if (_supportData.AlphanumericDepartmentId)
                {
                    department.Alfa = input.UnitId;
                }
                else
                {
                    department.AvdelingNr = int.Parse(input.UnitId);
                }
            });

            this.PropertySetters.Add("ManagerEmployeeId", (input, department, _supportData) =>
            {
                // The int.MinValue marker sets the manager to the same marker instead of looking
                // up an employee.
                if (input.ManagerEmployeeId == int.MinValue)
                {
                    department.ManagerEmployeeId = int.MinValue;
                }
                else
                {
                    // Manager must correspond with a known internal ansattnr.
                    if (_supportData.ExternalEmployeeEmployeeIdDictionary.TryGetValue(input.ManagerEmployeeId, out int managerId))
                    {
                        department.ManagerEmployeeId = managerId;
                    }
                    else
                    {
                        // This is an InvalidOperationException, so the ValidationException handler
                        // in InternalConvertToCargo does not append the setter name to it.
                        throw new InvalidOperationException(string.Format("Tried to add an external employee id {0} who does not exist in WinTid as manger on department {1}.",
                            input.ManagerEmployeeId, department.AvdelingNr));
                    }
                }
            });
        }

        public override string GetDatarootNodeName()
        {
            // Name of the data root node expected for this import type.
            return "OrganizationUnits";
        }

        /// <summary>
        /// Reads UnitId as a string from the raw entry data, so a missing key or a non-string value
        /// throws before any filtering; returns every snapshot department with that Alfa or
        /// AvdelingNr.
        /// </summary>
        public List<AvdelingCargo> GetExistingDepartments(ImportEntry importEntry)
        {
            IDictionary<string, object> t = (IDictionary<string, object>)importEntry.Data;

            string departmentIdAlpha;
            int departmentId;
            List<AvdelingCargo> filteredData;

            if (this._supportData.AlphanumericDepartmentId)
            {
                departmentIdAlpha = (string)t["UnitId"];
                filteredData = this._existingData.Where(x => x.Alfa == departmentIdAlpha).ToList();
            }
            else
            {
                // With "42" this matches departments whose AvdelingNr is 42; non-numeric text
                // throws here.
                departmentId = int.Parse((string)t["UnitId"]);
                filteredData = this._existingData.Where(x => x.AvdelingNr == departmentId).ToList();
            }
            return filteredData;
        }

        /// <summary>
        /// Convert an individual ImportEntry to AvdelingCargo.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Imports should not be inside an existing transaction and this data is read before the actual transaction-based inserts happen.")]
        protected override AvdelingCargo InternalConvertToCargo(ImportEntry importEntry)
        {
            // Find equivalent DTO if possible.
            List<AvdelingCargo> filteredData = this.GetExistingDepartments(importEntry);
            AvdelingCargo departmentCargo;
            // The match count chooses the outcome: zero creates a new department, one updates it,
            // and more than one rejects the record.
            switch (filteredData.Count)
            {
                case 0:
                    Log.Debug("Found no matching department, creating a new one.");
                    departmentCargo = new AvdelingCargo();
                    break;
                case 1:
                    // The matching entry is re-read from the service so the update applies to the
                    // stored version rather than the snapshot copy.
                    departmentCargo = this._supportData.AlphanumericDepartmentId 
                        ? _enhetService.HentAvdelingAlfa(filteredData.First().Alfa)
                        : _enhetService.HentAvdeling(filteredData.First().AvdelingNr);

                    Log.Debug(string.Format("Found one matching Department. Retrieving updated version from DB before updating. Department Number={0}, Alfa= {1}", 
                        departmentCargo.AvdelingNr, departmentCargo.Alfa ?? "<null>"));
                    break;
                // Reached when the snapshot holds duplicates, for example two departments sharing
                // one Alfa value.
                default:
                    var ea = new ValidationException(string.Format("The specified criteria returned {0} matching Departments. Import of this record fails.", filteredData.Count));
                    Log.TraceThrow(ea);
                    throw ea;
            }
            Log.Debug("Setting properties on cargo");

            // Setters run in the order of the entry's fields; fields without a setter, such as
            // UnitType, are logged and skipped.
            foreach (var item in (IDictionary<string, object>)importEntry.Data)
            {
                if (PropertySetters.ContainsKey(item.Key))
                {
                    try
                    {
                        PropertySetters[item.Key](importEntry.Data, departmentCargo, this._supportData);
                    }
                    catch (ValidationException ve)
                    {
                        // Records which field failed before rethrowing; the bare throw keeps the
                        // original stack trace.
                        ve.ValidationErrors.Add("Propertysetter that failed = " + item.Key);
                        throw;
                    }
                }
                else
                {
                    Log.Debug("Field " + item.Key + " in the input does not have a property setter and will be ignored.");
                }
            }

            Log.Debug("Property setting complete.");
            return departmentCargo;
        }

        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Imports should not be inside an existing transaction and this data is read before the actual transaction-based inserts happen.")]
        protected override bool InternalPersist(AvdelingCargo importEntry)
        {
            // Returns true once the save returns; any exception from SaveDepartment propagates to
            // the caller.
            this._enhetService.SaveDepartment(importEntry);
            return true;
        }

        protected override bool InternalFinishImport()
        {
            // No work is done when the import finishes; the method only returns false.
            return false;
        }

        public override void ValidateHeader()
        {
            // Checking for the key first turns a missing Date into a ValidationException rather
            // than a failure when the dynamic member is read.
            if (!((IDictionary<string, object>)Header).ContainsKey("Date")) throw new ValidationException("Employee import header does not contain required field 'Date'");

            if (!DateTime.TryParse(Header.Date, out DateTime date))
            {
                throw new ValidationException(String.Format("Header.Date is in the wrong format - unable to parse it to a valid DateTime. Value='{0}'", Header.Date));
            }
            // Replaces the header's string date with the parsed DateTime, so later readers of
            // Header.Date get a DateTime.
            Header.Date = date;
        }

        public override Dictionary<string, string> FieldMap
        {
            get
            {
                // Returns the same dictionary instance, so any change a caller makes to it also
                // changes this import's field map.
                return this._internalFieldMap;
            }
        }
    }
}
