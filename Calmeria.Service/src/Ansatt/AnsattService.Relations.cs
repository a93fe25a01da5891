using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Ansatt
{
    /// <summary>
    /// A position's relation lists (fixed overtime codes, cost centers, pfield filters), the
    /// employees' free texts and list, and the deletion of a position with its data.
    /// </summary>
    public partial class AnsattService
    {
        internal static RelationCargoList<FastOvertidsKodeCargo> ListFastOvertidskode(long ansattNr, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => new AnsattSqlDB().ListFastOvertidskode(ansattNr, t));
        }

        internal Dictionary<long, List<FastOvertidsKodeCargo>> ListAllPositionsDefaultOvertimeCodes(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _ansattSqlDb.ListAllPositionsDefaultOvertimeCodes(t));
        }

        /// <summary>
        /// Replaces the position's fixed overtime codes with the list; each code is stored under
        /// the position.
        /// </summary>
        internal static void LagreFastOvertidskode(long ansattNr, RelationCargoList<FastOvertidsKodeCargo> liste, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                AnsattSqlDB sqlDb = new AnsattSqlDB();
                sqlDb.SlettFastOvertidskode(ansattNr, t);
                foreach (FastOvertidsKodeCargo code in liste)
                {
                    code.AnsattNr = ansattNr;
                    sqlDb.NyFastOvertidskode(code, t);
                }
            });
        }

        /// <summary>
        /// Replaces the position's cost centers with the list; each is stored under the position.
        /// </summary>
        internal static void LagreAnsattKsted(long ansattNr, RelationCargoList<AnsattKstedCargo> liste, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                AnsattSqlDB sqlDb = new AnsattSqlDB();
                sqlDb.SlettAnsattKsted(ansattNr, t);
                foreach (AnsattKstedCargo costCenter in liste)
                {
                    costCenter.AnsattNr = ansattNr;
                    sqlDb.NyAnsattKsted(costCenter, t);
                }
            });
        }

        /// <summary>
        /// Replaces the pfield filters of the list's position (ID); Second is the level, Third the
        /// filter.
        /// </summary>
        internal static void SaveEmployeePositionPfieldFilter(RelationValueList<long, string, string> liste, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                AnsattSqlDB sqlDb = new AnsattSqlDB();
                sqlDb.DeleteEmployeePositionPfieldFilter(liste.ID, t);
                foreach (Triple<long, string, string> filter in liste)
                {
                    sqlDb.NewEmployeePositionPfieldFilter(liste.ID, filter.Second, filter.Third, t);
                }
            });
        }

        /// <summary>
        /// Replaces the free texts of the list's employee (ID); Second is the free-text id, Third
        /// the text.
        /// </summary>
        internal void LagreAnsattFritekst(RelationValueList<int, string, string> liste, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                _ansattSqlDb.SlettAnsattFritekst(liste.ID, t);
                foreach (Triple<int, string, string> text in liste)
                {
                    _ansattSqlDb.NyAnsattFritekst(liste.ID, text.Second, text.Third, t);
                }
            });
        }

        /// <summary>
        /// All employees' position numbers (ansatt_nr) with their names.
        /// </summary>
        public GeneriskIdOgVerdiListe<long, string> ListAlleAnsatte()
        {
            return ListAlleAnsatte(null);
        }

        internal GeneriskIdOgVerdiListe<long, string> ListAlleAnsatte(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _ansattSqlDb.ListAlleAnsatte(t));
        }

        public GeneriskIdOgCargoListe<string, AuxiliaryInfoEmployeeCargo> ListAuxiliaryInfoEmployee()
        {
            return ListAuxiliaryInfoEmployee(null);
        }

        /// <summary>
        /// The free-text fields defined for employees, keyed by their id.
        /// </summary>
        internal static GeneriskIdOgCargoListe<string, AuxiliaryInfoEmployeeCargo> ListAuxiliaryInfoEmployee(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => new AnsattSqlDB().ListAuxiliaryInfoEmployee(t));
        }

        public bool CheckIfExternalEmployeeIdIsInUse(long externalEmployeeId)
        {
            return DataHelper.TransactionWrapper(null, t => _ansattSqlDb.CheckIfExternalEmployeeIdIsInUse(externalEmployeeId, t));
        }

        internal bool CheckIfPositionIdInUse(long positionId, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _ansattSqlDb.CheckIfPositionIdIsInUse(positionId, t));
        }

        /// <summary>
        /// Points the users that refer to the old employee number at the new one (long.MinValue
        /// clears the reference).
        /// </summary>
        internal void ChangeEmployeeIdInBruker(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _ansattSqlDb.ChangeEmployeeIDInBruker(oldAnsattNr, newAnsattNr, t));
        }

        /// <summary>
        /// Deletes the position: its planned absences, its time data over all dates, its rosters,
        /// calendars, wage groups, extras, notes, AML sums and other relation rows, the data the
        /// exports and imports keep for it, and then the position row. Unless
        /// allowDeleteAllPositions, an employee's only position is not deleted.
        /// </summary>
        internal void DeleteEmployeePosition(long positionId, bool allowDeleteAllPositions, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, allowDeleteAllPositions, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                ValidateDeleteEmployeePosition(positionId, allowDeleteAllPositions, t);

                // The plans go first: their notices and approval history are found through them,
                // and the period delete would remove the closed ones.
                SlettAllePlanlagtFravaer(positionId, t);
                SlettPeriodeTidsdataForAnsatt(positionId, PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900(), PublicConstants.DATETIME_MAXVALUE_FOR_WINTID(), false, t);
                _ansattSqlDb.DeletePositionTimeDataDeviations(positionId, t);
                DeleteAllDeviationDataForPosition(positionId, t);
                DeletePositionsShiftRequestsForFutureShifts(positionId, t);
                DeleteShiftsSubstitutingPositionThatHaveNoRequests(positionId, t);
                DeletePositionsCalendarAssignments(positionId, t);
                DeletePositionsWageGroup(positionId, t);
                SlettAnsattTilleggForAnsatt(positionId, t);

                _ansattSqlDb.SlettAnsattJobb(positionId, t);
                _ansattSqlDb.DeleteJobbAnsattForEmployee(positionId, t);
                _ansattSqlDb.SlettFastOvertidskode(positionId, t);
                _ansattSqlDb.SlettAnsattKsted(positionId, t);
                _ansattSqlDb.DeleteEmployeePositionPfieldFilter(positionId, t);
                _ansattSqlDb.DeleteEmployeePositionSubGroupsSelection(positionId, t);
                _ansattSqlDb.DeleteAnsattFrigruppeUtvalgForEmployee(positionId, t);
                _ansattSqlDb.DeleteAnsattFravaerBehandlingspunktForEmployee(positionId, t);
                _ansattSqlDb.DeleteAnsattFravaerSjekkpunktForEmployee(positionId, t);
                _ansattSqlDb.DeleteEmployeeInKroniskSyk(positionId, t);
                _ansattSqlDb.DeleteDialogForEmployee(positionId, t);
                _ansattSqlDb.DeleteWebberForEmployee(positionId, t);
                _ansattSqlDb.DeleteKampanjeForEmployee(positionId, t);
                _ansattSqlDb.DeleteAdgangStemplinger(positionId, t);
                new Calmeria.DataAccess.Ansatt.AnsattLoggSqlDB().DeleteAnsattLogg(positionId, t);
                _ansattSqlDb.DeleteBehandletVarsling(positionId, t);
                _ansattSqlDb.DeleteBeregningslogg(positionId, t);
                _ansattSqlDb.DeleteShiftReserveDatesForPosition(positionId, t);
                _ansattSqlDb.DeleteProjectAllocationsLogsForPosition(positionId, t);
                _ansattSqlDb.DeleteProjectAllocationsForPosition(positionId, t);
                _ansattSqlDb.DeletePersonligProsjektResultat(positionId, t);
                _ansattSqlDb.DeletePersonligProsjekt(positionId, t);
                _ansattSqlDb.DeleteMps(positionId, t);
                _ansattSqlDb.DeleteAntallVrakOverf(positionId, t);
                _ansattSqlDb.DeleteRappAnsutvalg(positionId, t);
                _ansattSqlDb.DeleteEmployeeProjectAllocationDayExports(positionId, t);
                _ansattSqlDb.DeleteEmployeeProjectAllocationExports(positionId, t);
                _ansattSqlDb.DeleteFravEksport(positionId, t);
                _ansattSqlDb.DeleteLonnEksport(positionId, t);
                _ansattSqlDb.DeleteLonnEksportBackup(positionId, t);
                _ansattSqlDb.DeleteProdEksport(positionId, t);
                _ansattSqlDb.DeleteAnsattImport(positionId, t);
                _ansattSqlDb.DeleteSaldiImport(positionId, t);
                _ansattSqlDb.DeleteImportBeregningsskjema(positionId, t);
                new AMLSqlDB().DeleteAllAmlCalculatedSumsByPosition(positionId, t);
                _employeeSqlDb.DeleteEmployeePositionFromDataMonitorPosition(positionId, t);

                _employeeSqlDb.DeleteEmployeePosition(positionId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(string.Format("Failure deleting position {0}", positionId), e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }
    }
}
