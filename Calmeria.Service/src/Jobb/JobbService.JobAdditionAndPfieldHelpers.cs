using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SupportLibrary.Data;
using Calmeria.Cargo;
using log4net;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Registrering;
using Calmeria.Resources;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service.Jobb
{
	/// <summary>
	/// Servicen gir funksjonalitet knyttet til jobber.
	/// </summary>
	public partial class JobbService : AbstractService
	{
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(JobbService));

		/// <summary>
		/// Returns bool stating if users are allowed to add jobs with pfields from the level given. Works like this:
		/// First, if the bool <paramref name="allowedToCreateNewJobs"/> is false, or the string <paramref name="pfieldLevel"/> is null or empty, then it will always return false.
		/// Then, this function requires that the pfield given in <paramref name="pfieldLevel"/> is defined in the system.
		/// The prosjektoppsett which is connected to the user is not checked for level number, as it could mean that some people were not allowed to add jobs.
		/// </summary>
		private bool IsJobAdditionEnabled(bool allowedToCreateNewJobs, string pfieldLevel, Dictionary<wtSystemNokkelEnum, WtSystemCargo> keyMap)
		{
			// Both conditions must hold before the level lookup runs, so a null or empty level
			// never reaches Enum.Parse, which would throw on it.
			bool allowed = allowedToCreateNewJobs && !string.IsNullOrEmpty(pfieldLevel);

			if (allowed)
			{
				bool levelDefined = false;
				// Enum.Parse matches case-sensitively here and throws on a name that is not a
				// PfeltTypeEnum member. A parsed value outside Prosjekt1 to Prosjekt5 matches no
				// case and leaves levelDefined false.
				switch ((PfeltTypeEnum)Enum.Parse(typeof(PfeltTypeEnum), pfieldLevel))
				{
					case PfeltTypeEnum.pfelt1:
						// ContainsKey is checked first so the indexer cannot throw
						// KeyNotFoundException. A present key with a null cargo or an empty value
						// still counts as undefined.
						levelDefined = keyMap.ContainsKey(wtSystemNokkelEnum.pfelt1) && !string.IsNullOrEmpty(keyMap[wtSystemNokkelEnum.pfelt1]?.Value);
						break;
					case PfeltTypeEnum.pfelt2:
						levelDefined = keyMap.ContainsKey(wtSystemNokkelEnum.pfelt2) && !string.IsNullOrEmpty(keyMap[wtSystemNokkelEnum.pfelt2]?.Value);
						break;
					case PfeltTypeEnum.pfelt3:
						levelDefined = keyMap.ContainsKey(wtSystemNokkelEnum.pfelt3) && !string.IsNullOrEmpty(keyMap[wtSystemNokkelEnum.pfelt3]?.Value);
						break;
					case PfeltTypeEnum.pfelt4:
						levelDefined = keyMap.ContainsKey(wtSystemNokkelEnum.pfelt4) && !string.IsNullOrEmpty(keyMap[wtSystemNokkelEnum.pfelt4]?.Value);
						break;
					case PfeltTypeEnum.pfelt5:
						levelDefined = keyMap.ContainsKey(wtSystemNokkelEnum.pfelt5) && !string.IsNullOrEmpty(keyMap[wtSystemNokkelEnum.pfelt5]?.Value);
						break;
				}
				// Adding jobs is allowed only when the level's name key in wtsystem holds a
				// non-empty value. The project setup level is not consulted.
				allowed = levelDefined;
			}

			return allowed;
		}

		/// <summary>
		/// Returns a list with tuples, the key wtSystemKeyType can ben Name, Nr or Type, and value is the identifier that is used to fetch it using _grunndataService.GetWtSystemValues.
		/// </summary>
		private List<(WtSystemKeyType Type, wtSystemNokkelEnum System)> GetWTSystemKeysToFetchForPFieldLevel(PfeltTypeEnum pfieldType)
		{
			// Add more enum types here if new pfelds are made
			List<(WtSystemKeyType Type, wtSystemNokkelEnum System)> wtSystemKeysToFetch = new List<(WtSystemKeyType Type, wtSystemNokkelEnum System)>();
			// The order is always Name, Nr, Type, and callers may rely on it. A type outside
			// Prosjekt1 to Prosjekt5 returns an empty list rather than throwing.
			switch (pfieldType)
			{
				case PfeltTypeEnum.pfelt1:
					wtSystemKeysToFetch.Add((WtSystemKeyType.Name, wtSystemNokkelEnum.pfelt1_navn_sok));
					wtSystemKeysToFetch.Add((WtSystemKeyType.Nr, wtSystemNokkelEnum.pfelt1_nr_sok));
					wtSystemKeysToFetch.Add((WtSystemKeyType.Type, wtSystemNokkelEnum.pfelt1));
					break;
				case PfeltTypeEnum.pfelt2:
					wtSystemKeysToFetch.Add((WtSystemKeyType.Name, wtSystemNokkelEnum.pfelt2_navn_sok));
					wtSystemKeysToFetch.Add((WtSystemKeyType.Nr, wtSystemNokkelEnum.pfelt2_nr_sok));
					wtSystemKeysToFetch.Add((WtSystemKeyType.Type, wtSystemNokkelEnum.pfelt2));
					break;
				case PfeltTypeEnum.pfelt3:
					wtSystemKeysToFetch.Add((WtSystemKeyType.Name, wtSystemNokkelEnum.pfelt3_navn_sok));
					wtSystemKeysToFetch.Add((WtSystemKeyType.Nr, wtSystemNokkelEnum.pfelt3_nr_sok));
					wtSystemKeysToFetch.Add((WtSystemKeyType.Type, wtSystemNokkelEnum.pfelt3));
					break;
				case PfeltTypeEnum.pfelt4:
					wtSystemKeysToFetch.Add((WtSystemKeyType.Name, wtSystemNokkelEnum.pfelt4_navn_sok));
					wtSystemKeysToFetch.Add((WtSystemKeyType.Nr, wtSystemNokkelEnum.pfelt4_nr_sok));
					wtSystemKeysToFetch.Add((WtSystemKeyType.Type, wtSystemNokkelEnum.pfelt4));
					break;
				case PfeltTypeEnum.pfelt5:
					wtSystemKeysToFetch.Add((WtSystemKeyType.Name, wtSystemNokkelEnum.pfelt5_navn_sok));
					wtSystemKeysToFetch.Add((WtSystemKeyType.Nr, wtSystemNokkelEnum.pfelt5_nr_sok));
					wtSystemKeysToFetch.Add((WtSystemKeyType.Type, wtSystemNokkelEnum.pfelt5));
					break;
			}

			return wtSystemKeysToFetch;
		}

		/// <summary>
		/// Method to get pfieldLevel name based on user setting for pfields and their names.
		/// User settings stored in wtsystem.
		/// </summary>
		/// <param name="level">Hidden field that contains the user setting</param>
		private string GetPfieldLevelName(int? level, ITransactionHelper t)
		{
			// A null level returns null, while a level matching no Prosjekt case returns an empty
			// string. Callers can therefore tell an unset level from an unknown one.
			if (level == null)
			{
				return null;
			}

			string pfieldLevel = "";

			if (level != null)
			{
				//Find out what pfield that is defined in the current level
				switch (level)
				{
					case (int)PfeltTypeEnum.pfelt1:
						pfieldLevel = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt1, t);
						break;
					case (int)PfeltTypeEnum.pfelt2:
						pfieldLevel = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt2, t);
						break;
					case (int)PfeltTypeEnum.pfelt3:
						pfieldLevel = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt3, t);
						break;
					case (int)PfeltTypeEnum.pfelt4:
						pfieldLevel = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt4, t);
						break;
					case (int)PfeltTypeEnum.pfelt5:
						pfieldLevel = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt5, t);
						break;
				}
			}

			return pfieldLevel;
		}

		private void ValidatePfieldExistsForJobAddition(PfeltTypeEnum pfieldLevel, string pfieldId, ITransactionHelper t)
		{
			// This throws when the pfield id does not exist on the given level, so a job is never
			// built from a missing pfield.
			if (HentPfelt(pfieldLevel, pfieldId, t) == null)
			{
				throw new WinTidApplicationException(WinTid.PfieldDoesNotExistForJobAddition);
			}
		}

		private void ValidatePfieldLevelExistsForJobAddition(PfeltTypeEnum pfieldLevel, ITransactionHelper t)
		{
			// The key starts as the level 1 name key, so a level outside the five cases is
			// validated against level 1's name.
			wtSystemNokkelEnum nokkel = wtSystemNokkelEnum.pfelt1;
			switch (pfieldLevel)
			{
				case PfeltTypeEnum.pfelt1:
					nokkel = wtSystemNokkelEnum.pfelt1;
					break;
				case PfeltTypeEnum.pfelt2:
					nokkel = wtSystemNokkelEnum.pfelt2;
					break;
				case PfeltTypeEnum.pfelt3:
					nokkel = wtSystemNokkelEnum.pfelt3;
					break;
				case PfeltTypeEnum.pfelt4:
					nokkel = wtSystemNokkelEnum.pfelt4;
					break;
				case PfeltTypeEnum.pfelt5:
					nokkel = wtSystemNokkelEnum.pfelt5;
					break;
			}

			// A missing wtsystem entry and an empty value are both treated as an undefined level.
			if (string.IsNullOrEmpty(_grunndataService.GetWtSystemValue(nokkel, t)?.Value))
			{
				throw new WinTidApplicationException(WinTid.YouHaveNotDefinedThisPfieldLevel);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private PfeltListe ListPfeltForPositionInternal(PfeltTypeEnum type, string[] searchStrings, long positionId, int? projectOptionsNr, ITransactionHelper transaction, string[] previousSelectedPfields = null, int? take = null)
			=> transaction.TransactionWrapper(t =>
			{
				PfeltListe pfelter = new PfeltListe();

				// When no setup number is passed, it is taken from the employee position. A passed
				// value always wins, even if it differs from the position's own setup.
				if (!projectOptionsNr.HasValue)
				{
					var employeePosition = _employeeService.GetEmployeePositionCargo(positionId, t);
					projectOptionsNr = employeePosition.ProjectSetupId;
				}

				// int.MinValue stands for a position without a project setup. The method returns
				// an empty list instead of looking up a setup that cannot exist.
				if (projectOptionsNr == int.MinValue)
				{
					Log.Info($"Position {positionId} does not have an activity setup, meaning they get no pfields");
					return pfelter;
				}

				var projectSetupForPosition = (ProsjektOppsettCargo)_oppsettService.HentOppsett(oppsettCargoTypeEnum.Prosjekt, projectOptionsNr.Value, t);

				//should we allow searches by pfield with this type as this setup?
				bool pfieldNrSearch = false;
				bool pfieldNavnSearch = false;
				switch (type)
				{
					case PfeltTypeEnum.pfelt1:
						pfieldNrSearch  = projectSetupForPosition.Pfelt1NrSok;
						pfieldNavnSearch = projectSetupForPosition.Pfelt1NavnSok;
						break;
					case PfeltTypeEnum.pfelt2:
						pfieldNrSearch = projectSetupForPosition.Pfelt2NrSok;
						pfieldNavnSearch = projectSetupForPosition.Pfelt2NavnSok;
						break;
					case PfeltTypeEnum.pfelt3:
						pfieldNrSearch = projectSetupForPosition.Pfelt3NrSok;
						pfieldNavnSearch = projectSetupForPosition.Pfelt3NavnSok;
						break;
					case PfeltTypeEnum.pfelt4:
						pfieldNrSearch = projectSetupForPosition.Pfelt4NrSok;
						pfieldNavnSearch = projectSetupForPosition.Pfelt4NavnSok;
						break;
					case PfeltTypeEnum.pfelt5:
						pfieldNrSearch = projectSetupForPosition.Pfelt5NrSok;
						pfieldNavnSearch = projectSetupForPosition.Pfelt5NavnSok;
						break;
				}

				// Each enabled setting ORs one flag into NO_SEARCH. With both enabled the option
				// is nr | navn, and with neither it stays NO_SEARCH.
				var searchOption = PfeltSearchOptionEnum.NO_SEARCH;
				if (pfieldNrSearch)
				{
					searchOption |= PfeltSearchOptionEnum.nr;
				}
				if (pfieldNavnSearch)
				{
					searchOption |= PfeltSearchOptionEnum.navn;
				}

				// Selection from old/previous pfields
				PfeltNrOgVerdiListe prevSelDict = null;
				// Earlier selections narrow the list only in this selection mode, only when the
				// setup may not generate projects, and only when selections were supplied.
				// Otherwise prevSelDict stays null and no such narrowing is passed on.
				if (projectSetupForPosition.SeleksjonsModus == (int)ProjectSelectionMode.PfieldSearch && !projectSetupForPosition.AllowedToGenerateProjects && previousSelectedPfields != null)
				{
					prevSelDict = new PfeltNrOgVerdiListe();
					var pfieldTypes = new[] { PfeltTypeEnum.pfelt1, PfeltTypeEnum.pfelt2, PfeltTypeEnum.pfelt3, PfeltTypeEnum.pfelt4, PfeltTypeEnum.pfelt5 };
					// Array index i maps to level i+1. An array longer than five entries indexes
					// past pfieldTypes and throws IndexOutOfRangeException.
					for (int i = 0; i < previousSelectedPfields.Length; i++)
					{
						// Empty entries are skipped, and so is the level being listed, so the list
						// is not narrowed by its own current value.
						if (!string.IsNullOrEmpty(previousSelectedPfields[i]) && pfieldTypes[i] != type)
						{
							prevSelDict.Add(pfieldTypes[i], previousSelectedPfields[i]);
						}
					}
				}

				// The default is an empty array rather than null, so ListPfelt always receives a
				// filter array even when the position has no filter for this level.
				var activityMustBeSubsetOf = new string[0];

				// This technically gets all pfields, but in the idea of future proofing we handle it like this
				var pfieldFilter = ListPfeltOppsettPaaAnsattEllerBruker(positionId, null, t);
				if (pfieldFilter.ContainsKey(type.ToString()))
				{
					// The filter value is a comma-separated list. For example, "A,B" gives the
					// array ["A", "B"], and spaces around the commas are not trimmed.
					activityMustBeSubsetOf = pfieldFilter[type.ToString()].Split(',');//String en approvd filter kan virke som - Midlertidig lost med split via KOMMA
				}

				// The -1 and the HideInactivePfields setting from the position's setup are passed
				// through to ListPfelt unchanged.
				pfelter = ListPfelt(type, searchStrings, searchOption, take, activityMustBeSubsetOf, prevSelDict, t, -1, projectSetupForPosition.HideInactivePfields);

				return pfelter;
			});

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool IsExtraSearchEnabledInternal(ITransactionHelper transaction)
			=> transaction.TransactionWrapper(t =>
			{
				bool extraSearchEnabled = false;

				GrunndataService gService = new GrunndataService();
				string extraSearch = gService.HentWTSystemVerdi(wtSystemNokkelEnum.TillatÅBrukeExtraSokISokelistenUnderRegistrering, t);
				if (extraSearch != null)
				{
					// Only the exact string form of wtSystemSvar.Ja turns extra search on. Null or
					// any other value leaves it off.
					if (extraSearch == ((int)wtSystemSvar.Ja).ToString())
					{
						extraSearchEnabled = true;
					}
				}

				return extraSearchEnabled;
			});

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private long GetJobNrOrCreateJobByPFieldsWithoutProjectSetup(IPfeltFromCargo cargo, bool allowNewJobCreateIfNotExisting, ITransactionHelper transaction)
			=> GetJobNrOrCreateJobByPFields(cargo, allowNewJobCreateIfNotExisting, false, null, transaction);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private long GetJobNrOrCreateJobByPFieldsWithProjectSetup(IPfeltFromCargo cargo, bool allowNewJobCreateIfNotExisting, ProsjektOppsettCargo projectSetup, ITransactionHelper transaction)
			=> GetJobNrOrCreateJobByPFields(cargo, allowNewJobCreateIfNotExisting, true, projectSetup, transaction);

		/// <summary>
		/// The pfield filters for all positions are fetched in one call, so filtering needs a
		/// single lookup instead of one per position.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private List<JobbCargo> ListFilteredJobsForPositions(List<long> positionIds, string[] searchStrings, bool jobNavnSearch, bool jobNrSearch,
			bool pfelt1NavnSearch, bool pfelt1NrSearch, bool pfelt2NavnSearch, bool pfelt2NrSearch,
			bool pfelt3NavnSearch, bool pfelt3NrSearch, bool pfelt4NavnSearch, bool pfelt4NrSearch,
			bool pfelt5NavnSearch, bool pfelt5NrSearch, bool hideInactivePfields, ITransactionHelper transaction)
		=> transaction.TransactionWrapper(t =>
		{
			// get all pfield filters for the list of positions in one go
			StringIdOgStringListe filters = _ansattService.ListPfieldFiltersForPositionListAsStringIdList(positionIds, t);

			// get all jobs that are allowed by the given position and pfield filters
			return GetFilteredJobsFromPfieldFilters(filters, searchStrings, jobNavnSearch, jobNrSearch,
				pfelt1NavnSearch, pfelt1NrSearch, pfelt2NavnSearch, pfelt2NrSearch,
				pfelt3NavnSearch, pfelt3NrSearch, pfelt4NavnSearch, pfelt4NrSearch,
				pfelt5NavnSearch, pfelt5NrSearch, hideInactivePfields, t);
		});

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private JobSelectionSettings GetJobSelectionSettingsByProjectSetupId(int projectSetupId)
			=> GetJobSelectionSettingsByProjectSetup(projectSetupId, null);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private JobAdditionSettings GetJobAdditionSettingsByProjectSetupId(int projectSetupId, ITransactionHelper transaction)
			=> transaction.TransactionWrapper(t =>
			{
				var projectSetup = GetProjectSetupById(projectSetupId, t);
				return GetJobAdditionSettingsForProjectSetup(projectSetup, t);
			});

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private JobAdditionSettings GetJobAdditionSettingsForProjectSetup(ProsjektOppsettCargo projectSetup, ITransactionHelper transaction)
		=> transaction.TransactionWrapper(t =>
		{
			// The base settings decide first. If they are disabled, the project setup is never
			// consulted and they are returned as they are.
			var result = GetBaseJobAdditionSettings(t);

			if (!result.IsEnabled)
			{
				return result;
			}

			result.IsEnabled = false;
			// Job addition stays enabled only for the PfieldAddition mode. A null
			// project setup compares unequal and so disables it.
			result.IsEnabled = projectSetup?.SeleksjonsModus == (int)ProjectSelectionMode.PfieldAddition;

			if (!result.IsEnabled)
			{
				// When disabled, the remaining settings are cleared as well as switched off, so no
				// values from the base settings remain.
				result.DisableAndClear();
			}

			return result;
		});

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private JobSelectionSettings GetManagerJobSelectionSettings()
			=> GetJobSelectionSettingsForManager(null);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private long HandleJobSelectionByPfieldsForPosition(PfeltFromCargo pfieldCargo, long positionId, bool allowCreatingNewJobs, ITransactionHelper transaction)
			=> HandleJobSelectionByPfields(pfieldCargo, false, positionId, allowCreatingNewJobs, transaction);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private long HandleJobSelectionByPfieldsForProjectSetup(PfeltFromCargo pfieldCargo, long positionId, bool allowCreatingNewJobs, ITransactionHelper transaction)
			=> HandleJobSelectionByPfields(pfieldCargo, true, positionId, allowCreatingNewJobs, transaction);

		/// <summary>
		/// The values name the role of each wtsystem key for a pfield level: display name, number
		/// and type name.
		/// </summary>
		private enum WtSystemKeyType
		{
			Name = 0,
			Nr = 1,
			Type = 2,
		}
	}
}
