using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Sikkerhet;

namespace Calmeria.Cargo.Fravaer
{
    /// <summary>
    /// Context passed through validation and saving of absences across the user's positions. Most
    /// members that read from a collection expect it to be assigned first and throw if it is null.
    /// </summary>
    [Serializable]
    public class AbsenceSaveHelper : AbsenceHandlingOptions
    {
        /// <summary>
        /// Cached on first read; see ActivePositionsAbsencePlansForValidating.
        /// </summary>
        private List<FravaersPlanCargo> _activePositionsAbsencePlansForValidating;

        /// <summary>
        /// The mapping has been performed and should not be performed again.
        /// </summary>
        public bool MappingGenerated { get; set; }

        /// <summary>
        /// Whether or not to send email for absence after save.
        /// </summary>
        public bool SendEmailPerAbsence { get; set; }

        /// <summary>
        /// Whether or not the SMTP Client failed to send the absence mail.
        /// </summary>
        public bool SMTPFailure { get; set; }

        /// <summary>
        /// Failure message and stacktrace from the SMTP result.
        /// </summary>
        public Exception SMTPException { get; set; }

        /// <summary>
        /// The dictionary containing the send to outlook flags at the time
        /// of the service call.
        /// </summary>
        public Dictionary<int, bool> ApplicationSetupSendToOutlookDictionary { get; set; }

        /// <summary>
        /// Causes absences to not be able to get rejected, regardless of if AllowApprovedToBeChanged e.g. EditApproved is set in the nsa code table (if vacation).
        /// This also causes illness to be stored to the nsa code table instead of the sykkode table.
        /// </summary>
        public bool OverrideRules { get; set; }

        /// <summary>
        /// Whether the absence rules are switched on for the customer.
        /// </summary>
        public bool IsFollowingRules { get; set; }

        /// <summary>
        /// Whether or not the user is handling one of his/her many positions. The IdentityEmployee is neither the ActivePosition nor account holder
        /// </summary>
        public bool HandlingMultiplePositions { get; set; }

        /// <summary>
        /// The id's of all the employees you can handle
        /// </summary>
        public List<long> SelectedPositionIds { get; set; }

        /// <summary>
        /// All your positions and whether or not.
        /// </summary>
        public Dictionary<long, EmployeeAssignmentCargoMini> PositionsAssignedToUser { get; set; }

        /// <summary>
        /// Gets the sick code as it should be set on the prospect sick absence.
        /// </summary>
        public int PendingSickCode => 
            int.TryParse(WtSystemCargoList.FirstOrDefault(x => x.Key == wtSystemNokkelEnum.avventende_syk_kode).Value?.Value ?? "", 
                out int i) ? i : 0;

        /// <summary>
        /// The id of the current position
        /// </summary>
        public long ActivePositionId { get; set; }

        /// <summary>
        /// The absence plans to update
        /// </summary>
        public List<AbsencePlanCargoUpdateModel> AbsencesToUpdate { get; set; }
        
        /// <summary>
        /// The absence code
        /// </summary>
        public FravaerskodeCargo AbsenceCodeCargo { get; set; }

        /// <summary>
        /// The employee to which the absence code should be updated.
        /// </summary>
        public EmployeeCargo EmployeeCargo { get; set; }

        /// <summary>
        /// The wt system cargo list.
        /// </summary>
        public Dictionary<wtSystemNokkelEnum, WtSystemCargo> WtSystemCargoList { get; set; }

        /// <summary>
        /// The old registrations for each positon the user holds
        /// </summary>
        public Dictionary<long, RegistreringsListe> RegistrationsMap { get; set; }
        
        /// <summary>
        /// The map of absence plans filtered per position(for the list of positions the user holds)
        /// and holiday year that contains (at least 10 weekdays) of the holiday year set on the
        /// vacation absence code (Only used for vacation codes, otherwise the map is empty).
        /// </summary>
        public List<FravaersPlanCargo> AbsencePlansAcrossPositions { get; set; }

        /// <summary>
        /// The map of schema dates per position (for the list of position the user holds)
        /// and holiday year that contains (at least 10 weekdays) of the holiday year set on the
        /// vacation absence code (Only used for vacation codes, otherwise the map is empty).
        /// </summary>
        public List<AnsattAvvikKalenderCargo> DeviationsMapAcrossPositions { get; set; }

        /// <summary>
        /// The calculation schema used by the position(s).
        /// </summary>
        public List<BeregningsskjemaCargo> CalculationSchemasMap { get; set; }

        /// <summary>
        /// The map of schema dates for the positions used as a variation factor.
        /// </summary>
        public List<AnsattDatoCargo> AnsattDatoMap { get; set; }

        /// <summary>
        /// The Absence Check Cargo.
        /// </summary>
        public AbsenceCheckCargo AbsenceCheckCargo { get; set; }

        /// <summary>
        /// Gets schema dates for the active position.
        /// </summary>
        /// <returns></returns>
        public List<AnsattDatoCargo> GetActivePositionsAnsattDatoMap()
        {
            // Unlike the other active-position getters, this does not check that ActivePositionId
            // has been set; an id of 0 simply gives an empty list.
            return AnsattDatoMap.Where(x => x.AnsattNr == ActivePositionId).ToList();
        }

        /// <summary>
        /// Gets a registration list for the active position
        /// </summary>
        public RegistreringsListe ActivePositionsRegistrationsMap
        {
            get
            {
                // 0 means the active position has not been set, and reading its data is refused.
                if (ActivePositionId == 0)
                    throw new InvalidOperationException(
                        "Active position id not set when fetching active positions data from absence save helper!");

                // A position with no stored registrations gets an empty list instead of an error.
                if (!RegistrationsMap.ContainsKey(ActivePositionId))
                    return new RegistreringsListe();

                return RegistrationsMap[ActivePositionId];
            }
        }

        /// <summary>
        /// Gets a list of schema dates for the active position.
        /// </summary>
        /// <returns></returns>
        public List<AnsattAvvikKalenderCargo> GetActivePositionsSchemaDatesMap()
        {
            if (ActivePositionId == 0)
                throw new InvalidOperationException(
                    "Active position id not set when fetching active positions data from absence save helper!");

            return DeviationsMapAcrossPositions.Where(x => x.AnsattNr == ActivePositionId).ToList();;
        }

        /// <summary>
        /// Gets absences which are plans filtered to be asssigned to the active position.
        /// </summary>
        /// <returns></returns>
        public List<FravaersPlanCargo> GetActivePositionsAbsencePlans()
        {
            if (ActivePositionId == 0)
                throw new InvalidOperationException(
                    "Active position id not set when fetching active positions data from absence save helper!");

            return AbsencePlansAcrossPositions.Where(x => x.AnsattNr == ActivePositionId).ToList();
        }

        /// <summary>
        /// Gets a list of absence plans from the database that counts towards
        /// the active positions holiday year.
        /// </summary>
        public List<FravaersPlanCargo> ActivePositionsAbsencePlansForValidating
        {
            get
            {
                // The deep copy is made once and then reused, so validation can change it without
                // touching AbsencePlansAcrossPositions. Changing ActivePositionId afterwards does
                // not refresh it, unless the value is set back to null.
                _activePositionsAbsencePlansForValidating = _activePositionsAbsencePlansForValidating ?? GetActivePositionsAbsencePlans().DeepCopy();
                return _activePositionsAbsencePlansForValidating;
            }
            set { _activePositionsAbsencePlansForValidating = value; }
        }

        /// <summary>
        /// Gets the WtSystemCargo at the given key from the WtSystemCargoList
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public WtSystemCargo GetWtSystemCargoByKey(wtSystemNokkelEnum key)
        {
            // If the key is missing, FirstOrDefault on a dictionary returns a default pair, so
            // this gives null.
            return WtSystemCargoList.FirstOrDefault(x => x.Key == key).Value;
        }

        /// <summary>
        /// The employee performing operations in the database
        /// </summary>
        public EmployeeCargo IdentityEmployee { get; set; }

        /// <summary>
        /// The absence codes that the identity employee have access to view in WinTid.
        /// </summary>
        public IdOgStrengListe IdentityAccessableAbsenceCodes { get; set; }

        /// <summary>
        /// The first date we look at when checking the remaining vacation.
        /// </summary>
        public DateTime FirstDateForRemainingVacationYear {get;set;}

        /// <summary>
        /// Keeps track of absences already created when splitting across positions, to avoid
        /// creating the same absences twice, on the same date range.
        /// </summary>
        public Dictionary<long, FravaersPlanCargo> AbsencesCreatedWhenSplittingBetweenPositions { get; set; } =
            new Dictionary<long, FravaersPlanCargo>();

        /// <summary>
        /// Verifies that we are not trying to save an absence that has already been created
        /// when working across multiple positions for one user
        /// </summary>
        /// <param name="absence"></param>
        /// <param name="positionId"></param>
        /// <returns></returns>
        public bool TryingToAddAnAbsenceThatHasAlreadyBeenAddedWhenSplittingBetweenPositions(FravaersPlanCargo absence,
            long positionId)
        {
            // This matches only when the earlier absence for the position lies entirely inside the
            // new one's dates; a partial overlap is not treated as a duplicate. Each position
            // keeps only one earlier absence.
            return AbsencesCreatedWhenSplittingBetweenPositions.TryGetValue(positionId, out var prev) &&
                   (prev.FromDate >= absence.FromDate && prev.ToDate <= absence.ToDate);
        }
    }

    [Serializable]
    public class AbsenceHandlingOptions
    {
        /// <summary>
        /// Irrespective of any other settings, if this is set to true, the client will be able
        /// to reject an absence that is approved in the nsa code table
        /// </summary>
        public bool CanEditApprovedAbsences { get; set; }

        public bool CanHandleAbsencesWithExternalCodes { get; set; }
    }
}
