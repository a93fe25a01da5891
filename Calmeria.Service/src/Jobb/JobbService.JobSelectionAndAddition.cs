/*
 * Works out how jobs are picked for positions, whether a job can be added at a pfield level, and
 * resolves or creates job numbers from pfield values. For job addition, GetBaseJobAdditionSettings
 * reads system keys, GetJobAdditionSettings narrows the result by the positions' job choice
 * methods, and GetJobSelectionSettingsForPositionsInList adds a selection type. HandleJobAddition
 * checks those settings before getting a job number, and HandleJobSelectionByPfields routes to a
 * lookup with or without a project setup. Public overloads pass a null transaction. The
 * try/finally methods abort and finalize only when the caller passed none.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Jobb;
using Calmeria.Resources;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Jobb
{
    public partial class JobbService : AbstractService
    {
        /// <summary>
        /// Builds selection settings for a set of positions. For example, three JobSearch positions
        /// give JobSearch, while two PfieldSearch and one JobSearch give None. Job addition
        /// settings are filled in every case, whatever selection type results.
        /// </summary>
        internal JobSelectionSettings GetJobSelectionSettingsForPositionsInList(IEnumerable<long> positionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIds, transaction);
            // Every call below uses t. The catch and finally test the original parameter, so
            // cleanup runs only when the caller passed null.
            var t = transaction.GetTransactionObject();
            try
            {
                var jobSelectionSettings = new JobSelectionSettings();
                var positionIdsList = positionIds.ToList();
                var positionCargos = _employeeService.ListPositionsByPositionIdsOrAll(positionIdsList, t, false);
                // Project-field selection applies only when every position uses ProjectSetup; an
                // empty list, or any mix of methods, falls through to None below.
                var isPfieldSetup = positionCargos.Count > 0 && positionCargos.TrueForAll(x => x.JobChoiceMethod == PositionJobChoiceMethodEnum.PfieldSearch);
                // Both flags are false for an empty list. For a non-empty list at most one can be
                // true, since each position has a single method.
                var isSearch = positionCargos.Count > 0 && positionCargos.TrueForAll(x => x.JobChoiceMethod == PositionJobChoiceMethodEnum.JobSearch);
                // This is computed before the selection type is chosen, so it is present even when
                // SelectionType ends as None.
                jobSelectionSettings.JobAdditionSettings = GetJobAdditionSettings(positionCargos, t);

                if (isSearch)
                    jobSelectionSettings.SelectionType = PositionJobChoiceMethodEnum.JobSearch;
                else if (isPfieldSetup)
                {
                    // Only this branch fills PfieldSelectionSettings. The level map comes from the
                    // system pfield keys, and the mandatory count is fixed at 1 here.
                    jobSelectionSettings.PfieldSelectionSettings.LevelsWithNames = GetPfieldLevelsWithNames(t);
                    jobSelectionSettings.PfieldSelectionSettings.MandatoryPFieldCount = 1;
                    jobSelectionSettings.SelectionType = PositionJobChoiceMethodEnum.PfieldSearch;
                }
                else
                    jobSelectionSettings.SelectionType = PositionJobChoiceMethodEnum.None;

                Log.TraceExit(jobSelectionSettings);
                return jobSelectionSettings;
            }
            catch (Exception e)
            {
                // The bare throw rethrows the same exception, so the caller still sees the
                // original stack trace after logging.
                Log.TraceCatch("Failure fetching job addition settings", e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Starts from the system-wide settings and only ever narrows an enabled result. For
        /// example, [JobSearch, JobSearch] keeps the base settings. [JobSearch, PfieldSearch] gives
        /// SomeHaveAccessSomeDont. [PfieldSearch, None] or an empty list gives
        /// DisabledFromSettings. A result that is already disabled is returned unchanged.
        /// </summary>
        private JobAdditionSettings GetJobAdditionSettings(List<EmployeePositionCargo> positionCargos, ITransactionHelper transaction)
        {
            var jobAdditionSettings = GetBaseJobAdditionSettings(transaction);
            if (jobAdditionSettings.IsEnabled)
            {
                // Any returns false on an empty list, so this flag is false there. The empty case
                // is caught by the first test below.
                var isMixOfSelectionTypesInPositions = positionCargos.Any(x => x.JobChoiceMethod == PositionJobChoiceMethodEnum.JobSearch) &&
                    positionCargos.Any(x => x.JobChoiceMethod != PositionJobChoiceMethodEnum.JobSearch);
                // Job addition is kept only when every position uses search; no positions, or none
                // that search, disable it: the positions' job choice settings leave it unused.
                if (positionCargos.IsNullOrEmpty() || positionCargos.TrueForAll(x => x.JobChoiceMethod != PositionJobChoiceMethodEnum.JobSearch))
                    jobAdditionSettings = GetJobAdditionSettingsWhenDisabled(DisableReason.DisabledFromSettings);
                else if (isMixOfSelectionTypesInPositions)
                    jobAdditionSettings = GetJobAdditionSettingsWhenDisabled(DisableReason.SomeHaveAccessSomeDont);
            }
            return jobAdditionSettings;
        }

        /// <summary>
        /// Gives the same cleared shape as the disabled case of GetBaseJobAdditionSettings, but
        /// with the reason the caller picks.
        /// </summary>
        private JobAdditionSettings GetJobAdditionSettingsWhenDisabled(DisableReason reason)
        {
            return new JobAdditionSettings
            {
                IsEnabled = false,
                IsRequired = false,
                PfieldLevel = null,
                PfieldLevelName = null,
                DisableReason = reason
            };
        }

        /// <summary>
        /// Strips "pfelt" from each system key and parses the rest as the level number. For
        /// example, key "pfelt3" with value "Project" becomes entry 3 → "Project". A remainder that
        /// is not an integer makes int.Parse throw. Two keys that reduce to the same number make
        /// ToDictionary throw.
        /// </summary>
        private Dictionary<int, string> GetPfieldLevelsWithNames(ITransactionHelper transaction)
        {
            Log.TraceEntry();
            var pfieldLevels = _grunndataService.ListPfelterFraWTSystem(transaction)
                .KeyValueDictionary.Select(kvp => new KeyValuePair<string, string>(kvp.Key.Replace("pfelt", ""), kvp.Value))
                .ToDictionary(kvp => int.Parse(kvp.Key), kvp => kvp.Value);
            Log.TraceExit(pfieldLevels);
            return pfieldLevels;
        }

        public JobAdditionSettings GetJobAdditionSettingsByProjectSetupForPosition(int projectSetupId)
        {
            // Runs with a null transaction, so the lookup below manages its own transaction.
            return GetJobAdditionSettingsByProjectSetup(projectSetupId, null);
        }

        [Log]
        internal JobAdditionSettings GetJobAdditionSettingsByProjectSetup(int projectSetupId, ITransactionHelper transaction)
        {
            // projectSetup may be null here, when the id is int.MinValue or no setup is found. It
            // is passed on to the settings lookup unchanged.
            var projectSetup = GetProjectSetupById(projectSetupId, transaction);
            return GetJobAdditionSettingsForProjectSetup(projectSetup, transaction);
        }

        /// <summary>
        /// int.MinValue means no setup and returns null without a query. CouldNotFindSetupException
        /// is swallowed, so a missing setup also gives null, while any other exception propagates.
        /// The cast throws InvalidCastException if the result is not a ProsjektOppsettCargo.
        /// </summary>
        private ProsjektOppsettCargo GetProjectSetupById(int projectSetupId, ITransactionHelper transaction)
        {
            return transaction.TransactionWrapper(t =>
            {
                ProsjektOppsettCargo projectSetup = null;
                if (projectSetupId != int.MinValue)
                {
                    try
                    {
                        projectSetup = (ProsjektOppsettCargo)_oppsettService.HentOppsett(oppsettCargoTypeEnum.Prosjekt, projectSetupId, t);
                    }
                    catch (CouldNotFindSetupException) { }
                }
                return projectSetup;
            });
        }

        [Log]
        public JobSelectionSettings GetJobSelectionSettingsForManager()
        {
            return GetJobSelectionSettingsForManager(null);
        }

        internal JobSelectionSettings GetJobSelectionSettingsForManager(ITransactionHelper transaction)
        {
            // Only JobAdditionSettings is filled. SelectionType keeps whatever a new
            // JobSelectionSettings starts with.
            var jobSelectionSettings = new JobSelectionSettings();
            transaction.TransactionWrapper(t =>
            {
                jobSelectionSettings.JobAdditionSettings = GetJobAdditionSettingsForManagingUser(t);
            });
            return jobSelectionSettings;
        }

        public (bool searchOnPfieldName, bool searchOnPfieldNr) CanUsePfieldLevelNameNrSearch(PfeltTypeEnum pfieldType)
        {
            return CanUsePfieldLevelNameNrSearch(pfieldType, null);
        }

        /// <summary>
        /// Both flags start false and stay false unless the Type key exists with a non-empty value.
        /// The Type key's Enabled flag then sets name search, and the Nr key's Enabled flag sets
        /// number search. For example, Type value non-empty and enabled, with Nr present but
        /// disabled, gives (true, false). Keys that are absent leave their flag false.
        /// </summary>
        internal (bool searchOnPfieldName, bool searchOnPfieldNr) CanUsePfieldLevelNameNrSearch(PfeltTypeEnum pfieldType, ITransactionHelper transaction)
        {
            Log.TraceEntry(pfieldType, transaction);
            var t = transaction.GetTransactionObject();
            try
            {
                // The default should be that the search is not available
                var searchOnPfieldName = false;
                var searchOnPfieldNr = false;

                // Determine which keys should be retrieved
                var keyTypes = GetWTSystemKeysToFetchForPFieldLevel(pfieldType);
                var wtSystemValues = _grunndataService.ListWtSystemValuesByKeysOrAll(keyTypes.Select(x => x.System).ToList(), t);

                // If the type is not set, name and nr search cannot be used
                var valueTypeField = keyTypes.Find(x => x.Type == WtSystemKeyType.Type);
                // The ?. check also guards against a stored null entry, so a present key with no
                // cargo counts as unset.
                if (wtSystemValues.ContainsKey(valueTypeField.System) && !string.IsNullOrEmpty(wtSystemValues[valueTypeField.System]?.Value))
                {
                    // Retrieve all values
                    foreach (var keyType in keyTypes)
                    {
                        var type = keyType.Type;
                        var keyToValue = keyType.System;
                        // If the key exists its value can be checked
                        if (wtSystemValues.TryGetValue(keyToValue, out WtSystemCargo stringValue))
                        {
                            if (type == WtSystemKeyType.Type)
                            {
                                searchOnPfieldName = stringValue.Enabled;
                            }
                            else if (type == WtSystemKeyType.Nr)
                            {
                                searchOnPfieldNr = stringValue.Enabled;
                            }
                        }
                    }
                }
                // The element names here differ from the declared return names. Tuple conversion
                // is positional, so callers see searchOnPfieldName and searchOnPfieldNr.
                var settings = (searchedOnPfieldName: searchOnPfieldName, searchedOnPfieldNr: searchOnPfieldNr);
                Log.TraceExit(settings);
                return settings;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure checking if pfield name and/or nr search can be used for pfield level", e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        public long HandleJobAddition(long jobId, string jobAdditionPfieldId, JobAdditionSettings jobAdditionSettings)
        {
            return HandleJobAddition(jobId, jobAdditionPfieldId, jobAdditionSettings, null);
        }

        /// <summary>
        /// The checks run in order: settings missing or disabled, then required but no id, then
        /// level existence, then pfield existence. The returned job number comes from
        /// GetJobNrOrCreateJobByJobIdAndPfieldId.
        /// </summary>
        internal long HandleJobAddition(long jobId, string jobAdditionPfieldId, JobAdditionSettings settings, ITransactionHelper transaction)
        {
            Log.TraceEntry(jobId, jobAdditionPfieldId, settings, transaction);
            var t = transaction.GetTransactionObject();
            try
            {
                if (settings == null || !settings.IsEnabled)
                    throw new WinTidApplicationException(WinTid.JobAdditionNotEnabled);

                var pfieldIdNotExists = string.IsNullOrEmpty(jobAdditionPfieldId);
                // The non-short-circuit & on two plain bools gives the same result as &&.
                if (settings.IsRequired & pfieldIdNotExists)
                    throw new WinTidApplicationException(WinTid.JobAdditionIsRequired);

                // The int? level is turned into its digit string, for example 2 becomes "2", and
                // Enum.Parse maps it to the enum value with that number. A null level yields "",
                // which makes Enum.Parse throw.
                var pfieldType = (PfeltTypeEnum)Enum.Parse(typeof(PfeltTypeEnum), settings.PfieldLevel.ToString());
                ValidatePfieldLevelExistsForJobAddition(pfieldType, t);
                // The level is always checked, but the pfield id only when one is given. An empty
                // id on non-required settings goes to the job lookup as is.
                if (!pfieldIdNotExists)
                    ValidatePfieldExistsForJobAddition(pfieldType, jobAdditionPfieldId, t);

                var jobNr = GetJobNrOrCreateJobByJobIdAndPfieldId(jobId, jobAdditionPfieldId, pfieldType, t);
                Log.TraceExit(jobNr);
                return jobNr;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure handling job addition", e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Automatically resolves if projectsetup should be used or not, and handles PfieldsCargo as wanted.
        /// If Pfieldscargo.pfielt1 is not set the method will throw an error
        /// </summary>
        public long HandleJobSelectionByPfields(PfeltFromCargo pfieldCargo, long positionId, bool allowCreatingNewJobs = true)
        {
            return HandleJobSelectionByPfields(pfieldCargo, positionId, allowCreatingNewJobs, null);
        }

        [Log]
        internal long HandleJobSelectionByPfields(PfeltFromCargo pfieldCargo, long positionId, bool allowCreatingNewJobs, ITransactionHelper transaction)
        {
            return HandleJobSelectionByPfields(pfieldCargo, false, positionId, allowCreatingNewJobs, transaction);
        }

        /// <summary>
        /// Automatically resolves if projectsetup should be used or not, and handles PfieldsCargo as wanted.
        /// If Pfieldscargo.pfielt1 is not set the method will throw an error
        /// </summary>
        public long HandleJobSelectionByPfieldsUsingProjectSetup(PfeltFromCargo pfieldCargo, long positionId, bool allowCreatingNewJobs = true)
        {
            return HandleJobSelectionByPfieldsUsingProjectSetup(pfieldCargo, positionId, allowCreatingNewJobs, null);
        }

        [Log]
        internal long HandleJobSelectionByPfieldsUsingProjectSetup(PfeltFromCargo pfieldCargo, long positionId, bool allowCreatingNewJobs, ITransactionHelper transaction)
        {
            return HandleJobSelectionByPfields(pfieldCargo, true, positionId, allowCreatingNewJobs, transaction);
        }

        /// <summary>
        /// The Pfelt1 check runs before any transaction work. jobNr stays long.MinValue only if the
        /// lambda never assigns it.
        /// </summary>
        private long HandleJobSelectionByPfields(PfeltFromCargo pfieldCargo, bool usingProjectSetup, long positionId, bool allowCreatingNewJobs, ITransactionHelper transaction)
        {
            var jobNr = long.MinValue;
            if (pfieldCargo.Pfelt1 == null)
                throw new ValidationException("Pfield 1 is required");

            transaction.TransactionWrapper(t =>
            {
                // The project-setup path uses the setup of the position's project options.
                if (usingProjectSetup)
                    jobNr = GetJobNrOrCreateJobByPFieldsWithProjectSetup(pfieldCargo, allowCreatingNewJobs, GetProjectSetupById(_employeeService.GetEmployeePositionCargo(positionId, t).ProjectSetupId, t), t);
                else
                    jobNr = GetJobNrOrCreateJobByPFieldsWithoutProjectSetup(pfieldCargo, allowCreatingNewJobs, t);
            });

            return jobNr;
        }

        /// <summary>
        /// Reads eight system keys in one call. For example, level "3" with the required key
        /// enabled, and IsJobAdditionEnabled true, gives PfieldLevel 3, IsRequired true, a name
        /// looked up for level 3 and DisableReason null. IsJobAdditionEnabled receives the whole
        /// map, pfelt1 to pfelt5 included.
        /// </summary>
        private JobAdditionSettings GetBaseJobAdditionSettings(ITransactionHelper t)
        {
            var keys = new List<wtSystemNokkelEnum>() 
            {
                wtSystemNokkelEnum.job_addition_pfield_lvl,
                wtSystemNokkelEnum.opprette_nye_jobber,
                wtSystemNokkelEnum.job_addition_pfield_lvl_required,
                wtSystemNokkelEnum.pfelt1,
                wtSystemNokkelEnum.pfelt2,
                wtSystemNokkelEnum.pfelt3,
                wtSystemNokkelEnum.pfelt4,
                wtSystemNokkelEnum.pfelt5
            };

            var hashSystem = _grunndataService.ListWtSystemValuesByKeysOrAll(keys, t);
            // A missing key leaves the value null, and a null or empty value makes pfieldLevel
            // null below. A non-numeric value makes Convert.ToInt32 throw FormatException.
            var pfieldLevelValue = hashSystem.ContainsKey(wtSystemNokkelEnum.job_addition_pfield_lvl) ? hashSystem[wtSystemNokkelEnum.job_addition_pfield_lvl].Value : null;
            var pfieldLevel = !string.IsNullOrEmpty(pfieldLevelValue) ? Convert.ToInt32(pfieldLevelValue) : (int?)null;
            var requiredIsSet = hashSystem.ContainsKey(wtSystemNokkelEnum.job_addition_pfield_lvl_required) && hashSystem[wtSystemNokkelEnum.job_addition_pfield_lvl_required].Enabled;
            // A missing key counts as not enabled, the same as a key that is present but disabled.
            var newJobAdditionIsActive = hashSystem.ContainsKey(wtSystemNokkelEnum.opprette_nye_jobber) && hashSystem[wtSystemNokkelEnum.opprette_nye_jobber].Enabled;
            var jobAdditionIsEnabled = IsJobAdditionEnabled(newJobAdditionIsActive, pfieldLevelValue, hashSystem);
            // When disabled, level, name and required are all cleared so callers never see
            // leftover values with the DisabledFromSettings reason.
            return new JobAdditionSettings
            {
                PfieldLevel = jobAdditionIsEnabled ? pfieldLevel : null,
                IsRequired = jobAdditionIsEnabled & requiredIsSet,
                PfieldLevelName = jobAdditionIsEnabled ? GetPfieldLevelName(pfieldLevel, t) : null,
                IsEnabled = jobAdditionIsEnabled,
                DisableReason = jobAdditionIsEnabled ? null : DisableReason.DisabledFromSettings
            };
        }
    }
}
