using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using SupportLibrary.Data;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess;
using SupportLibrary.Logging;

namespace  Calmeria.Service
{
    [Log]
    public partial class AvvikService : AbstractService
    {
        /// <summary>
        /// Internal overloads that take an ITransactionHelper let a caller already holding a
        /// transaction run this work inside it; the public overloads without one are the entry
        /// points for outside callers.
        /// </summary>
        internal AnsattAvvikListe LagreAvvik(AnsattAvvikCargo cargo, ITransactionHelper transaction)
        {
            return ExecuteLagreAvvik(cargo, transaction);
        }

        /// <summary>
        /// Gives whether the employee is sick on the given date, inside the caller's transaction.
        /// </summary>
        internal bool IsSick(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            return ExecuteIsSick(ansattNr, dato, transaction);
        }

        /// <summary>
        /// Public overload without a transaction; the internal overload below takes the caller's
        /// transaction instead.
        /// </summary>
        public void DeleteSickLeave(AnsattAvvikCargo cargo, SickLeaveSaveHelper helper)
        {
            ExecuteDeleteSickLeave(cargo, helper);
        }

        internal void DeleteSickLeave(AnsattAvvikCargo cargo, SickLeaveSaveHelper helper, ITransactionHelper transaction)
        {
            ExecuteDeleteSickLeave(cargo, helper, transaction);
        }


        /// <summary>
        /// Henter ReturCargoFravaer med ulike steg og sjekker
        /// </summary>
        internal ReturCargoFravaerSjekk ValiderAnsattAvvik(AnsattAvvikCargo nyCargo, AnsattAvvikCargo gmlCargo, bool sletteOperasjon, Int32 firmaNr, ITransactionHelper transaction)
        {
            // sletteOperasjon marks a delete, so gmlCargo carries the record being removed and
            // nyCargo the new or changed one.
            return ExecuteValiderAnsattAvvik(nyCargo, gmlCargo, sletteOperasjon, firmaNr, transaction);
        }

        public List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCode(List<long> positionsIdList, List<int> absenceCode)
        {
            return ExecuteListAvvikByPositionAndAbsenceCode(positionsIdList, absenceCode);
        }

        /// <summary>
        /// Takes employee numbers, while the public overload above takes position pelrimex, although
        /// both go to the same Execute method.
        /// </summary>
        [Log]
        internal List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCode(List<long> ansattNrListe, List<int> absenceCode, ITransactionHelper transaction)
        {
            return ExecuteListAvvikByPositionAndAbsenceCode(ansattNrListe, absenceCode, transaction);
        }

        /// <summary>
        /// fromDate and toDate are nullable, so either end of the range may be left open.
        /// </summary>
        public List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCode(List<long> positionsIdList, List<int> absenceCodePelrimex, DateTime? fromDate, DateTime? toDate)
        {
            return ExecuteListAvvikByPositionAndAbsenceCode(positionsIdList, absenceCodePelrimex, fromDate, toDate);
        }

        [Log]
        internal List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCode(List<long> positionsIdList, List<int> absenceCodePelrimex, DateTime? fromDate, DateTime? toDate, ITransactionHelper transaction)
        {
            return ExecuteListAvvikByPositionAndAbsenceCode(positionsIdList, absenceCodePelrimex, fromDate, toDate, transaction);
        }

        public List<AnsattAvvikCargo> ListAvviksForPositions(List<long> positionPelrimex, DateTime date)
        {
            return ExecuteListAvviksForPositions(positionPelrimex, date);
        }

        internal List<AnsattAvvikCargo> ListAvviksForPositions(List<long> positionPelrimex, DateTime date, ITransactionHelper transaction)
        {
            return ExecuteListAvviksForPositions(positionPelrimex, date, transaction);
        }

        /// <summary>
        /// Results are keyed by string, one entry for each external id found.
        /// </summary>
        public Dictionary<string, AnsattAvvikCargo> ListAvvikByExternalIdList(string[] externalIdList)
        {
            return ExecuteListAvvikByExternalIdList(externalIdList);
        }
    }
}
