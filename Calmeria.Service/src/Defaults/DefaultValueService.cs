/*
 * Keeps default person and position values in static fields shared by all instances, loaded from
 * JSON files in the configured defaults directory. The first constructor call loads them if that
 * has not been done yet. OverridePersonDefaults can also replace them from a JSON string. The
 * getters hand out deep copies, so callers can change what they receive without touching the
 * shared defaults.
 */
using System;
using System.IO;
using System.Reflection;
using SupportLibrary.Configuration;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Person;
using Calmeria.Service.Integration.Import;
using Calmeria.Service.Integration.Import.Employee;

namespace Calmeria.Service.Defaults
{
	public class DefaultValueService : AbstractService
	{
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// A null field means no defaults were loaded, and the getters then return newly
		/// constructed empty objects.
		/// </summary>
		private static PersonCargoNew _personWithDefaultValues;
		private static EmployeePositionCargoWithRelations _positionWithDefaultValues;
		/// <summary>
		/// Set only once the directory scan has run, even if it failed. When the setting is empty
		/// or the folder is missing, it stays false and each new instance tries again.
		/// </summary>
		private static bool _initialized;

		public DefaultValueService() : this(null) { }

		/// <summary>
		/// A null transaction is passed on, and LoadDefaultValues then owns and finishes its own
		/// transaction.
		/// </summary>
		internal DefaultValueService(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			if(!_initialized)
				LoadDefaultValues(transaction);

			Log.TraceExit();
		}

		public static void LoadDefaultValues()
		{
			Log.TraceEntry();
			LoadDefaultValues(null);
			Log.TraceExit();
		}

		internal static void LoadDefaultValues(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			var trans = DataHelper.GetTransactionObject(transaction);
			
			try
			{
				var defaultsDirOption = Settings.WinTidDefaultsDir;
				if (string.IsNullOrEmpty(defaultsDirOption))
				{
					Log.Info("WinTidDefaultsDir not specified, no default values loaded.");
					Log.TraceExit();
					return;
				}
				var defaultsDir = new DirectoryInfo(defaultsDirOption);
				if(!defaultsDir.Exists)
				{
					Log.Warn("WinTidDefaultsDir specified (" + defaultsDirOption + ") But folder not found. No defaults loaded.");
					Log.TraceExit();
					return;
				}

				InitializeDefaultValues(defaultsDir, transaction);
			}
			catch(Exception e)
			{
				Log.TraceCatch(e);
				// Only a transaction obtained here is aborted or finalized; one supplied by the
				// caller is left for the caller to finish.
				if(transaction == null) trans.Abort();
				throw;
			}
			finally
			{
				if(transaction == null) trans.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		private static void InitializeDefaultValues(DirectoryInfo defaultsDir, ITransactionHelper transaction)
		{
			Log.TraceEntry(defaultsDir, transaction);

			try
			{
				// Only names starting with "Person", in any case, are loaded:
				// "PersonDefaults.json" is read and "Position.json" is skipped with a warning. If
				// several files match, each successful load replaces the values from the one
				// before.
				foreach(var file in defaultsDir.EnumerateFiles("*.json"))
				{
					var fileNameBase = Path.GetFileNameWithoutExtension(file.FullName);
					if(fileNameBase.StartsWith("Person", StringComparison.InvariantCultureIgnoreCase))
						LoadPersonDefaults(file, transaction);
					else
					{
						Log.Warn($"WinTidDefaultsDir contains a file with an unrecognized name ({fileNameBase}). Skipped.");
					}
				}
			}
			catch(Exception e)
			{
				Log.Error("Error during initialization of default values.", e);
			}

			_initialized = true;
			Log.TraceExit();
		}

		private static void LoadPersonDefaults(FileInfo defaultsFile, ITransactionHelper transaction)
		{
			Log.TraceEntry(defaultsFile);
			try
			{
				using(TextReader reader = File.OpenText(defaultsFile.FullName))
				{
					var setter = new PersonDefaultValueSetter(EmployeeImportHelper.GetSupportData(transaction));
					using(var parser = new JsonParser(reader, setter.GetDatarootNodeName()))
					{
						var provider = new DefaultValueProvider<PersonDefaultValueEntry>(parser, setter);
						provider.PopulateDefaults();
						// On failure the static fields keep whatever values they already held.
						if(!provider.HasErrors)
						{
							Log.Info($"Successfully loaded default values for Employee, Bruker and Position from {defaultsFile.FullName}");
							_personWithDefaultValues = provider.Defaults.Person;
							_positionWithDefaultValues = provider.Defaults.Position;
						}
						else
						{
							Log.Error($"Failed to load default values from {defaultsFile.FullName}. No defaults used for Employee, Bruker or Position.");
						}
					}
				}
			}
			catch(Exception e)
			{
				Log.Error("Error loading defaults file " + defaultsFile.FullName, e);
				throw;
			}

			Log.TraceExit();
		}

		public PersonCargoNew GetEmployeePersonWithDefaultValues()
		{
			Log.TraceEntry();
			var newPerson = _personWithDefaultValues == null
				? new PersonCargoNew()
				: _personWithDefaultValues.DeepCopy();
			// The bruker part is stripped, so a new employee gets only the person defaults;
			// AddNewBrukerWithDefaultValuesToExistingEmployee supplies the bruker part separately.
			if(newPerson.IsBruker) newPerson.RemoveBruker();
			Log.TraceExit(newPerson);
			return newPerson;
		}
		/// <summary>
		/// Replaces both shared defaults from a JSON string, using support data fetched without a
		/// transaction. It marks the service initialized, so later constructors do not reload from
		/// the directory.
		/// </summary>
		public static void OverridePersonDefaults(string json)
		{
			Log.TraceEntry(json);
			var setter = new PersonDefaultValueSetter(EmployeeImportHelper.GetSupportData(null));
			var provider = new DefaultValueProvider<PersonDefaultValueEntry>(new JsonParser(json, setter.GetDatarootNodeName()), setter);
			provider.PopulateDefaults();

			_personWithDefaultValues = provider.Defaults.Person;
			_positionWithDefaultValues = provider.Defaults.Position;
			_initialized = true;
			Log.TraceExit();
		}
		
		public EmployeePositionCargoWithRelations GetPositionWithDefaultValues()
		{
			Log.TraceEntry();
			var newPosition = _positionWithDefaultValues == null
				? new EmployeePositionCargoWithRelations()
				: _positionWithDefaultValues.DeepCopy();
			Log.TraceExit(newPosition);
			return newPosition;
		}

		/// <summary>
		/// Builds on the default copy and then fills in the employee and start date, so those two
		/// values always come from the arguments.
		/// </summary>
		public EmployeePositionCargoWithRelations GetPositionWithDefaultValues(int employeeId, DateTime startDate)
		{
			Log.TraceEntry(employeeId, startDate);
			var position = GetPositionWithDefaultValues();
			position.EmployeeId = employeeId;
			position.StartDate = startDate;

			Log.TraceExit(position);
			return position;
		}

		/// <summary>
		/// Throws if the person is already a bruker. Without loaded defaults it adds a blank
		/// bruker. Otherwise it merges a copy of the default person, whose BrukerId is replaced by
		/// the employee's UserName when one is set.
		/// </summary>
		public void AddNewBrukerWithDefaultValuesToExistingEmployee(PersonCargoNew existingEmployee)
		{
			Log.TraceEntry(existingEmployee);
			if(existingEmployee.IsBruker) throw new ArgumentException("The existing Employee cannot already be a bruker!", nameof(existingEmployee));
			
			//If no defaults that is parsed, just add new Bruker to Person
			if(_personWithDefaultValues == null)
			{
				existingEmployee.AddNewBruker();
				Log.TraceExit();
				return;
			}

			var newBruker = _personWithDefaultValues.DeepCopy();
			if(existingEmployee.UserName != null)
				newBruker.BrukerId = existingEmployee.UserName;

			existingEmployee.AddBrukerDefaultValuesToExistingPerson(newBruker);
			Log.TraceExit();
		}
	}
}
