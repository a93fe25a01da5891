/*
 * Exposes absence-record lookups and one validation step as thin overloads, each handing its
 * arguments unchanged to a matching Core method and returning that result. Public overloads take
 * no transaction, while internal ones add an ITransactionHelper and pass it on to the Core call.
 * No state is kept or changed here.
 */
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
        /// Henter ReturCargoFravaer med ulike steg og sjekker
        /// </summary>
        internal ReturCargoFravaerSjekk ValiderAnsattAvvik(AnsattAvvikCargo nyCargo, AnsattAvvikCargo gmlCargo, bool sletteOperasjon, Int32 firmaNr, ITransactionHelper transaction)
        {
            // Nothing is checked here; sletteOperasjon and firmaNr reach ValiderAvvikCore as
            // given.
            return ValiderAvvikCore(nyCargo, gmlCargo, sletteOperasjon, firmaNr, transaction);
        }

        public List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCode(List<long> positionsIdList, List<int> absenceCode)
        {
            // No date range applies in this overload; the four-argument overloads below add
            // optional from and to dates.
            return ListAvvikByPositionAndAbsenceCodeCore(positionsIdList, absenceCode);
        }

        /// <summary>
        /// Takes employee numbers, while the public overload above takes position ids, although
        /// both go to ListAvvikByPositionAndAbsenceCodeCore.
        /// </summary>
        [Log]
        internal List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCode(List<long> ansattNrListe, List<int> absenceCode, ITransactionHelper transaction)
        {
            return ListAvvikByPositionAndAbsenceCodeCore(ansattNrListe, absenceCode, transaction);
        }

        public List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCode(List<long> positionsIdList, List<int> absenceCodeIds, DateTime? fromDate, DateTime? toDate)
        {
            // Both dates are nullable and passed on as they are, so the Core method decides what a
            // null bound means.
            return ListAvvikByPositionAndAbsenceCodeCore(positionsIdList, absenceCodeIds, fromDate, toDate);
        }

        [Log]
        internal List<AnsattAvvikCargo> ListAvvikByPositionAndAbsenceCode(List<long> positionsIdList, List<int> absenceCodeIds, DateTime? fromDate, DateTime? toDate, ITransactionHelper transaction)
        {
            // Same as the public date-range overload, except the given transaction goes on to the
            // Core call.
            return ListAvvikByPositionAndAbsenceCodeCore(positionsIdList, absenceCodeIds, fromDate, toDate, transaction);
        }

        public List<AnsattAvvikCargo> ListAvviksForPositions(List<long> positionIds, DateTime date)
        {
            // Filters by a single date rather than a range; the internal overload below adds a
            // transaction.
            return ListAvviksForPositionsCore(positionIds, date);
        }

        internal List<AnsattAvvikCargo> ListAvviksForPositions(List<long> positionIds, DateTime date, ITransactionHelper transaction)
        {
            return ListAvviksForPositionsCore(positionIds, date, transaction);
        }

        public Dictionary<string, AnsattAvvikCargo> ListAvvikByExternalIdList(string[] externalIdList)
        {
            // Unlike the other lookups, no overload here takes a transaction.
            return ListAvvikByExternalIdListCore(externalIdList);
        }
    }
}
