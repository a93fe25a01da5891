/*
 * Turns each employee import entry into a PersonCargoNew and, when the entry has positions, a
 * cargo for its first position, then wraps both in a PersonDefaultValueEntry and persists nothing.
 * The constructor copies the helper's field map into the base class's InternalFieldMap and
 * registers the employee, Positions and Manager converters in Converters. The Positions and
 * Manager converters turn raw fields into ExpandoObjects one key at a time. InternalConvertToCargo
 * runs the employee setters first, then the position setters, then the manager setters. Every
 * setter reads the header through GetHeader, so it sees the DateTime that ValidateHeader stores.
 */
using Castle.Core.Internal;
using log4net;
using Newtonsoft.Json.Linq;
using NSubstitute.ClearExtensions;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Person;
using Calmeria.Service.Ansatt;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using ImportCargo = Calmeria.Cargo.Integration.Import.ImportCargo;


namespace Calmeria.Service.Integration.Import.Employee
{
  [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Import that only reads data.")]
  public class PersonDefaultValueSetter : ImportBase<PersonDefaultValueEntry>
  {
    private static readonly ITraceLog Log = TraceLogManager.GetLogger(typeof(EmployeeImport));


    /// <summary>
    /// May be null, which is the constructor default. It is handed unchanged to each helper that
    /// builds converters or setters, and to each setter call.
    /// </summary>
    private readonly ImportCargo.EmployeeImportSupportData _supportData;

    /// <summary>
    /// FieldMap returns this same dictionary object, and SetupInternalFieldMap copies it into the
    /// base class's InternalFieldMap.
    /// </summary>
    private readonly Dictionary<string, string> _internalFieldMap = EmployeeImportHelper.FieldMap;

    /// <summary>
    /// Defines delegates that sets the value of properties on cargo. The delegate manipulates current import cargo object.
    /// </summary>
    protected Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, ImportCargo.EmployeeImportSupportData>> 
      PropertySetters = new Dictionary<string, Action<object, PersonCargoNew, EmployeePositionCargoWithRelations, ImportCargo.EmployeeImportSupportData>>();


    public PersonDefaultValueSetter(ImportCargo.EmployeeImportSupportData supportdata = null)
    {
      Log.TraceEntry(supportdata);

      // Must be assigned before the Add* calls below, because the helpers receive _supportData
      // when they build their converters and setters.
      _supportData = supportdata;
      SetupInternalFieldMap();
      AddEmployeeConverters();
      AddPositionConverters();
      AddManagerConverters();

      // InternalConvertToCargo never reads PropertySetters; each Execute* method fetches its own
      // fresh set from EmployeeImportHelper.
      AddEmployeePropertySetters();

      Log.TraceExit();
    }

    private void AddEmployeePropertySetters()
    {
      var propertySetters = EmployeeImportHelper.GetEmployeePropertySetters(_supportData,GetHeader, Log);
      foreach (var setter in propertySetters)
      {
        // PropertySetters is a Dictionary, so a key the helper returns twice makes Add throw
        // ArgumentException.
        PropertySetters.Add(setter.Key, setter.Value);
      }
    }

    private void SetupInternalFieldMap()
    {
      foreach (var field in _internalFieldMap)
      {
        InternalFieldMap.Add(field.Key, field.Value);
      }
    }

    /// <summary>
    /// Adds converters
    /// </summary>
    private void AddManagerConverters()
    {
      var managerConverters = EmployeeImportHelper.GetManagerConverters();

      // Convert Manager to Typed
      Converters.Add("Manager", (input, output) =>
      {
        dynamic convertedManagerData = new ExpandoObject();

        // The raw Manager value must be viewable as a dictionary; each of its keys is converted
        // independently into the new ExpandoObject.
        IDictionary<string, object> managerData = input.Manager;
        foreach (var key in managerData.Keys)
        {
          if (!managerConverters.ContainsKey(key))
          {
            Log.Debug($"Field '{key}' with value '{managerData[key]}' Does not have a defined converter - so it is ignored.");
            continue;
          }

          // Converts key values that can be interpreted as a string / list<string> on input.
          if (!string.IsNullOrEmpty(managerData[key] as string) || managerData[key] is List<object>)
          {
            try
            {
              Log.Debug($"Processing manager converter for field {key} = '{managerData[key]}'");
              managerConverters[key](managerData, convertedManagerData);

            }
            catch (Exception ex)
            {
              // Wraps any converter failure so the message names the offending key and value, and
              // keeps the original exception as the inner exception.
              throw new ApplicationException($"Convert Text to Typed failed on field '{key}' which has value '{managerData[key]}'. See inner exception for details.", ex);
            }
          }

          else
          {
            Log.Debug($"Field '{key}' is empty / has no value or can not correctly be interpreted as a string or as a list of items. Ignoring it. If this is wrong, please check the import file format.");
          }

        }

        // Replaces the raw Manager object, so keys without a converter or with unusable values are
        // absent from the typed result.
        output.Manager = convertedManagerData;
      });
    }

    private void AddPositionConverters()
    {
      var positionConverters = EmployeeImportHelper.GetPositionConverters(_supportData);

      // Convert Positions to Typed List
      Converters.Add("Positions", (input, output) =>
      {
        var convertedPositionsData = new List<ExpandoObject>();

        // Every element of Positions must be castable to IDictionary<string, object>, otherwise
        // the foreach cast throws.
        foreach (IDictionary<string, object> position in input.Positions)
        {
          IDictionary<string, object> positionData = position;
          dynamic convertedPositionData = new ExpandoObject();

          foreach (var key in positionData.Keys)
          {
            if (!positionConverters.ContainsKey(key))
            {
              Log.Debug($"Field '{key}' with value '{positionData[key]}' Does not have a defined converter - so it is ignored.");
              continue;
            }

            // Converts key values that can be interpreted as a string / list<string> on input.

            if (!string.IsNullOrEmpty(positionData[key] as string) || positionData[key] is List<object>)
            {
              try
              {
                Log.Debug($"Processing position converter for field {key} = '{positionData[key]}'");
                positionConverters[key](positionData, convertedPositionData);

              }
              catch (Exception ex)
              {
                throw new ApplicationException($"Convert Text to Typed failed on field '{key}' which has value '{positionData[key]}'. See inner exception for details.", ex);
              }
            }

            else
            {
              Log.Debug($"Field '{key}' is empty / has no value or can not correctly be interpreted as a string or as a list of items. Ignoring it. If this is wrong, please check the import file format.");
            }

          }

          // A position whose keys were all skipped is still added as an empty ExpandoObject, so
          // the typed list keeps the input's count and order.
          convertedPositionsData.Add(convertedPositionData);

        }

        output.Positions = convertedPositionsData;
      });
    }

    /// <summary>
    /// Adds converters
    /// </summary>
    private void AddEmployeeConverters()
    {
      var employeeConverters = EmployeeImportHelper.GetEmployeeConverters(_supportData);

      foreach (var employeeConverter in employeeConverters)
      {
        Converters.Add(employeeConverter.Key, employeeConverter.Value);
      }
    }


    public override string GetDatarootNodeName()
    {
      return "Employees";
    }

    protected override bool InternalFinishImport()
    {
      // Always reports false, because this import has nothing to finish.
      return false;
    }

    /// <summary>
    /// The default values are only read into cargo (DefaultValueProvider converts, never
    /// persists), so nothing is written and no change is reported.
    /// </summary>
    protected override bool InternalPersist(PersonDefaultValueEntry importEntry)
    {
      return false;
    }

    public override void ValidateHeader()
    {
      Log.TraceEntry();

      // The key is checked through the dictionary view because reading a missing member on the
      // dynamic Header would throw a binder exception instead of a ValidationException.
      if (!((IDictionary<string, object>)Header).ContainsKey("Date"))
      {
        throw new ValidationException("Employee import header does not contain required field 'Date'");
      }

      DateTime dateResult;

      // DateTime.TryParse uses the current culture, so the same date text can parse differently on
      // machines with different culture settings.
      if (DateTime.TryParse(Header.Date, out dateResult) == false)
      {
        throw new ValidationException($"Header.Date is in the wrong format - unable to parse it to a valid DateTime. Value='{Header.Date}'");
      }

      // Overwrites the text with the parsed DateTime. Setters that later call GetHeader see the
      // typed value.
      Header.Date = dateResult;

      Log.TraceExit();
    }

    /// <summary>
    /// Setters built in the constructor hold this method rather than the header itself, so they
    /// read whatever Header contains at the moment they run.
    /// </summary>
    public object GetHeader()
    {
      return this.Header;
    }

    public override Dictionary<string, string> FieldMap
    {
      get { return _internalFieldMap; }
    }


    /// <summary>
    /// Convert the entry into whaterver you are making an import for.
    /// </summary>
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Import that only reads data.")]
    protected override PersonDefaultValueEntry InternalConvertToCargo(ImportCargo.ImportEntry importEntry)
    {
      Log.TraceEntry(importEntry);
      IDictionary<string, object> data = (IDictionary<string, object>)importEntry.Data;
      // Presence is tested on the dictionary view, and only these two keys switch on the position
      // and manager steps.
      bool positions = data.ContainsKey("Positions");
      bool manager = data.ContainsKey("Manager");
  
      PersonCargoNew person = new PersonCargoNew();
      // Stays null when the entry has no Positions key, and PersonDefaultValueEntry then receives
      // a null position.
      EmployeePositionCargoWithRelations position = null;

      // Runs first so that person.Employee exists for ProcessPosition, which reads its EmployeeId
      // and StartDate.
      this.ExecuteEmployeePropertySetters(importEntry, person);

      var employee = person.Employee;

      // Only Positions[0] is processed and any further positions are ignored. An empty Positions
      // list makes the index throw.
      if (positions)
      {
        //Need to get position id as many properties depend on this, e.g. employment type.
        position = ProcessPosition(((dynamic)importEntry.Data).Positions[0], person, employee);
      }

      if (manager)
      {
        // The manager setters run against the person's Bruker, so one is created when missing.
        if (person.Bruker == null)
        {
          person.AddNewBruker();
        }

        ExecuteManagerPropertySetters(((dynamic)importEntry.Data).Manager, person);
      }

      var personDefaultValueEntry = new PersonDefaultValueEntry(person, position);

      Log.TraceExit(personDefaultValueEntry);
      return personDefaultValueEntry;
    }

    private EmployeePositionCargoWithRelations ProcessPosition(dynamic positionData, PersonCargoNew person,
      EmployeeCargo employee)
    {
      Log.TraceEntry(positionData, person, employee);
      // Builds the position from the employee's id and start date, which the employee setters
      // filled in earlier.
      var position = new EmployeePositionCargoWithRelations(employee.EmployeeId, employee.StartDate);

      this.ExecutePositionPropertySetters(positionData, person, position);

      Log.TraceExit(position);
      return position;
    }

    private void ExecutePositionPropertySetters(dynamic positionData, PersonCargoNew person, EmployeePositionCargoWithRelations position)
    {
      Log.TraceEntry(positionData, person, position);

      // Builds a fresh setter dictionary on every call. Each setter receives the whole position
      // dictionary, not just its own value.
      var positionPropertySetters = EmployeeImportHelper.GetPositionPropertySetters(_supportData, GetHeader, Log);

      foreach (var positionProperty in (IDictionary<string, object>)positionData)
      {
        if (positionPropertySetters.ContainsKey(positionProperty.Key))
        {
          try
          {
            positionPropertySetters[positionProperty.Key](positionData, person, position, _supportData);
          }
          catch (ValidationException ex)
          {
            // Appends the failing key to the existing validation errors and rethrows with throw;,
            // so the stack trace is kept. Other exception types propagate unchanged.
            ex.ValidationErrors.Add("Propertysetter that failed = " + positionProperty.Key);
            throw;
          }
        }
        else
        {
            // These three keys produce no debug message even though they have no setter of their
            // own.
            if(positionProperty.Key != "CalendarFromDate" && positionProperty.Key !="WageGroupFromDate" && positionProperty.Key != "FixedOvertimeFromDate")
            Log.Debug($"Field {positionProperty.Key} in the input does not have a property setter and will be ignored.");
        }
      }

      Log.TraceExit();
    }

    private void ExecuteManagerPropertySetters(dynamic managerData, PersonCargoNew person)
    {
      Log.TraceEntry(managerData, person);

      var managerPropertySetters = EmployeeImportHelper.GetManagerPropertySetters(GetHeader, Log);

      foreach (var managerProperty in (IDictionary<string, object>)managerData)
      {
        if (managerPropertySetters.ContainsKey(managerProperty.Key))
        {
          try
          {
            // The manager setters receive only the manager data and the person; neither a position
            // nor support data is passed in.
            managerPropertySetters[managerProperty.Key](managerData, person);
          }
          catch (ValidationException ex)
          {
            ex.ValidationErrors.Add("Propertysetter that failed = " + managerProperty.Key);
            throw;
          }
        }
        else
        {
            // CalendarFromDate is the only manager key that stays silent when it has no setter.
            if (managerProperty.Key != "CalendarFromDate")
            Log.Debug($"Field {managerProperty.Key} in the input does not have a property setter and will be ignored.");
        }
      }

      Log.TraceExit();
    }


    private void ExecuteEmployeePropertySetters(ImportCargo.ImportEntry importEntry, PersonCargoNew person)
    {
      Log.TraceEntry(importEntry,person);

      var employeePropertySetters = EmployeeImportHelper.GetEmployeePropertySetters(_supportData,GetHeader, Log);
      foreach (var employeeDataProperty in (IDictionary<string, object>)importEntry.Data)
      {
        if (employeePropertySetters.ContainsKey(employeeDataProperty.Key))
        {
          try
          {
            // Each setter gets a new throwaway position cargo, so anything an employee setter
            // writes to the position is discarded.
            employeePropertySetters[employeeDataProperty.Key](importEntry.Data, person, new EmployeePositionCargoWithRelations(), _supportData);
          }
          catch (ValidationException ex)
          {
            ex.ValidationErrors.Add("Propertysetter that failed = " + employeeDataProperty.Key);
            throw;
          }
        }
        else
        {
          // Keys without an employee setter, including Positions and Manager, are only logged
          // here; they are handled later in InternalConvertToCargo.
          Log.Debug($"Field {employeeDataProperty.Key} in the input does not have a property setter and will be ignored.");
        }
      }

      Log.TraceExit();
    }
  }
}
