/*
 * Reads, saves and deletes configuration setups of several kinds: AML setups, application setups
 * with their related code lists, approval setups, follow-up setups, project setups, and generic
 * setups made of separate value rows. The work goes through two data-access members, _setupSqlDb
 * and _genericSetupSqlDb. The methods that call DataHelper.GetTransactionObject share one rule:
 * only when the caller passed no transaction do they abort t on failure and finalize it
 * afterwards, so nested internal calls can share one caller-owned transaction. Public overloads
 * pass null, and internal overloads take the caller's transaction. Changed relation lists are
 * deleted and reinserted after the parent row is written, because the parent save supplies the id
 * that keys them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Varsling;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.Resources;
using Calmeria.Service.Dashboard;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
    public partial class OppsettService : AbstractService
    {
        /// <summary>
        ///     Saves <param name="updatedSetup" /> while respecting any transaction on <param name="transaction" />
        /// </summary>
        internal AMLSetupCargo SaveAMLSetup(AMLSetupCargo updatedSetup, ITransactionHelper transaction)
        {
            Log.TraceEntry(updatedSetup, transaction);
            // When transaction is null this method owns t and must abort and finalize it below;
            // when a caller passes one, that transaction is reused and committing or rolling it
            // back is left to the caller.
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The current default setup is read before the default-reset step below, so
                // SaveExistingAMLSetup receives the state from before this save.
                var oldDefault = _setupSqlDb.GetDefaultAmlSetup(t);
                // The stored version is loaded so ValidateAmlSetup can compare it with the
                // incoming one; this lookup also runs for new setups, because IsNew is only
                // checked afterwards.
                var previous = GetAmlSetupById(updatedSetup.SetupId, t);

                ValidateAmlSetup(previous, updatedSetup);

                // The reset runs before the insert or update, so the setup being saved is written
                // after it within the same t.
                if (updatedSetup.DefaultSetup)
                    _setupSqlDb.ResetAMLSetupsDefaultState(t);

                // IsNew chooses between insert and update; only the update path receives the
                // previous version and the earlier default.
                if (updatedSetup.IsNew)
                    SaveNewAMLSetup(updatedSetup, t);
                else
                    SaveExistingAMLSetup(previous, updatedSetup, oldDefault, t);

                Log.TraceExit(updatedSetup);
                return updatedSetup;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure saving AML setup", ex);
                // Abort only when this method created t; a caller-supplied transaction is left
                // open for the caller, and the exception is rethrown in both cases.
                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                // Runs on success and also after Abort on the failure path, again only for a
                // transaction this method created.
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Removes the calendar with nr = calndarNr from all AML setups that contain it.
        /// </summary>
        public void DeleteCalendarFromAMLKalenderOppsett(int calendarNr)
        {
            // Passes null, so the internal overload obtains, finalizes and on failure aborts its
            // own transaction.
            DeleteCalendarFromAMLKalenderOppsett(calendarNr, null);
        }

        /// <summary>
        ///     Removes the calendar with nr = calndarNr from all AML setups that contain it,
        ///     while respecting any transaction on <param name="transaction" />.
        /// </summary>
        internal void DeleteCalendarFromAMLKalenderOppsett(int calndarNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(calndarNr, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // With a caller transaction, this removal commits or rolls back together with the
                // caller's other work; otherwise it stands alone.
                _setupSqlDb.DeleteCalendarFromAMLKalenderOppsett(calndarNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occured while deleting calendar nr from AML shift setup", ex);
                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            // Reached only on success, since the catch block always rethrows.
            Log.TraceExit();
        }

        /// <summary>
        ///     Saves the ApplicationSetup in <param name="cargo" />, while respecting any transaction
        ///     on <param name="transaction" />.
        /// </summary>
        private ApplikasjonOppsettMedRelasjonerCargo SaveApplicationSettingsWithRelations(
            ApplikasjonOppsettMedRelasjonerCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // Ownership of t follows the same rule as the other methods: abort and finalize only
            // when transaction is null.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Validation runs before any write, so a validation failure leaves the database
                // unchanged and aborts t when this method owns it.
                ValidateApplicationWithRelationsSetupBeforeSaving(cargo, t);
                int oppsettId;
                ApplikasjonOppsettMedRelasjonerCargo previous = null;

                // For an existing setup, the stored state is captured first for the audit log, and
                // then each related list flagged IsChanged is deleted in the database so it can be
                // rewritten from the cargo below. Unchanged lists keep their stored rows. A new
                // setup skips both steps, so previous stays null.
                if (!cargo.ApplikasjonOppsettCargoUtenRelasjoner.IsNew)
                {
                    oppsettId = cargo.ApplikasjonOppsettCargoUtenRelasjoner.OppsettId;
                    previous = GetApplicationSetupWithRelationsCargo(oppsettId, t);

                    if (cargo.FravaerKodeListe.IsChanged)
                        _setupSqlDb.SlettFravaersKodeOppsett(oppsettId, t);
                    if (cargo.OTKodeliste.IsChanged)
                        _setupSqlDb.SlettOTKodeOppsett(oppsettId, t);
                    if (cargo.StemplingTypeListe.IsChanged)
                        _setupSqlDb.SlettStemplingTypeOppsett(oppsettId, t);
                    if (cargo.VariableTilleggListe.IsChanged)
                        _setupSqlDb.SlettTilleggOppsett(oppsettId, t);
                    if (cargo.ResultatOppsettListe.IsChanged)
                        _setupSqlDb.SlettResultatOppsett(oppsettId, t);
                    if (cargo.ApplikasjonOppsettCargoUtenRelasjoner.MenyListe.IsChanged)
                        _setupSqlDb.SlettMenyOppsett(oppsettId, t);

                    // Available calculation schemes are deleted for every existing setup, with no
                    // change flag checked; they are written again below only when
                    // AllowEditCalculationScheme is true.
                    _setupSqlDb.DeleteAvailableCalculationSchemes(oppsettId, t);
                }

                // The parent row is saved before its relations so a new setup receives an id; that
                // returned id keys every related row written below. An existing setup keeps its
                // OppsettId.
                oppsettId = _setupSqlDb.LagreApplikasjonOppsett(cargo.ApplikasjonOppsettCargoUtenRelasjoner, t);
                if (cargo.ApplikasjonOppsettCargoUtenRelasjoner.IsNew)
                    cargo.ApplikasjonOppsettCargoUtenRelasjoner.OppsettId = oppsettId;

                // Each changed list is inserted in full from the cargo using its dictionary keys.
                // Together with the earlier delete, this replaces the stored list. For a new setup
                // no delete ran, so only lists flagged changed are written.
                if (cargo.FravaerKodeListe.IsChanged)
                    foreach (var k in cargo.FravaerKodeListe)
                        _setupSqlDb.LagreFravaersKodeOppsett(oppsettId, k.Key, t);

                if (cargo.OTKodeliste.IsChanged)
                    foreach (var k in cargo.OTKodeliste)
                        _setupSqlDb.LagreOTKodeOppsett(oppsettId, k.Key, t);

                if (cargo.StemplingTypeListe.IsChanged)
                    foreach (var k in cargo.StemplingTypeListe)
                        _setupSqlDb.LagreStemplingTypeOppsett(oppsettId, k.Key, t);

                if (cargo.VariableTilleggListe.IsChanged)
                    foreach (var k in cargo.VariableTilleggListe)
                        _setupSqlDb.LagreTilleggOppsett(oppsettId, k.Key, t);

                // Unlike the other lists, result setups are saved from the dictionary values
                // rather than the keys.
                if (cargo.ResultatOppsettListe.IsChanged)
                    foreach (var k in cargo.ResultatOppsettListe)
                        _setupSqlDb.LagreResultatOppsett(oppsettId, k.Value, t);

                if (cargo.ApplikasjonOppsettCargoUtenRelasjoner.MenyListe.IsChanged)
                    foreach (var m in cargo.ApplikasjonOppsettCargoUtenRelasjoner.MenyListe)
                        _setupSqlDb.LagreMenyOppsett(oppsettId, m.Key, t);

                // The scheme ids are written only when editing of calculation schemes is allowed;
                // otherwise an existing setup is left with none, because of the unconditional
                // delete above.
                if (cargo.ApplikasjonOppsettCargoUtenRelasjoner.AllowEditCalculationScheme)
                    _setupSqlDb.SaveAvailableCalculationSchemes(oppsettId, cargo.AvailableCalculationSchemeIds, t);

                // Notifications are not gated by IsChanged. Each one is stamped with the setup id;
                // an Id of -1 means it is inserted and gets the returned id written back, and any
                // other Id means it is updated in place.
                if (cargo.Notifications != null)
                    foreach (var n in cargo.Notifications)
                    {
                        n.SetupId = cargo.ApplikasjonOppsettCargoUtenRelasjoner.OppsettId;
                        if (n.Id == -1)
                            n.Id = _setupSqlDb.SaveApplicationSetupNotifications(n, t);
                        else
                            _setupSqlDb.UpdateApplicationSetupNotifications(n, t);
                    }

                // Called after all writes, with previous (null for a new setup), the saved cargo
                // and the manager flag.
                SaveApplicationSettingsWithRelationsAuditLogChanges(previous, cargo,
                    cargo.ApplikasjonOppsettCargoUtenRelasjoner.IsManagerSetup, transaction);

                // Clearing IsChanged marks the cargo as matching the database; this line is
                // skipped whenever an earlier step throws.
                cargo.IsChanged = false;
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av ApplikasjonOppsett", e);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Builds the full stored state of one setup, the parent row plus each related list and the
        /// notifications, all read on the given t. This method neither aborts nor finalizes t.
        /// SaveApplicationSettingsWithRelations uses the result as the earlier state for audit
        /// logging.
        /// </summary>
        private ApplikasjonOppsettMedRelasjonerCargo GetApplicationSetupWithRelationsCargo(int oppsettId,
            ITransactionHelper t)
        {
            var cargo = new ApplikasjonOppsettMedRelasjonerCargo
            {
                ApplikasjonOppsettCargoUtenRelasjoner = _setupSqlDb.HentApplikasjonOppsettData(oppsettId, t)
            };

            cargo.FravaerKodeListe = _setupSqlDb.HentFravaersKodeListe(oppsettId, t);
            cargo.OTKodeliste = _setupSqlDb.HentOTKodeListe(oppsettId, t);
            cargo.VariableTilleggListe = _setupSqlDb.HentVariableTilleggListe(oppsettId, t);
            cargo.StemplingTypeListe = ListRegistrationTypesForSetup(oppsettId, t);
            cargo.ResultatOppsettListe = _setupSqlDb.ListResultatOppsett(oppsettId, t);
            cargo.AvailableCalculationSchemeIds = ListAvailableCalculationSchemeIds(oppsettId, t);
            cargo.Notifications = _setupSqlDb.ListApplicationSetupNotifications(oppsettId, t);

            return cargo;
        }

        private void ValidateApplicationWithRelationsSetupBeforeSaving(ApplikasjonOppsettMedRelasjonerCargo setup,
            ITransactionHelper t)
        {
            // Only the setup row without relations is validated; the related lists themselves are
            // not checked here.
            ValidateApplicationSetupBeforeSaving(setup.ApplikasjonOppsettCargoUtenRelasjoner, t);
        }

        /// <summary>
        /// Validation shared by both application-setup save paths; it returns nothing and signals a
        /// failed rule by throwing.
        /// </summary>
        private void ValidateApplicationSetupBeforeSaving(ApplikasjonOppsettCargo applicationSetup, ITransactionHelper t)
        {
            // A non-manager setup that allows registration only from the internet must include
            // menu choice 1 in MenyListe, or a ValidationException is thrown. Manager setups are
            // exempt from this rule.
            if (applicationSetup.IsManagerSetup == false &&
                applicationSetup.AllowOnlyRegistrationFromInternet &&
                !applicationSetup.MenyListe.ContainsKey(1)) //Menyvalg 1 -> Merking
                throw new ValidationException(WinTid.CantSaveSetupWithRegistrationPageFlagIfRegistrationPageIsNotAccessible);

            // A default dashboard setup id is checked by DashboardService on the same t, so the
            // check runs inside this save's transaction.
            if (applicationSetup.DefaultDashboardSetup != null)
            {
                var dashboardService = new DashboardService(null);
                dashboardService.ValidateDashboardSetupIdCanBeMadeDefault(
                    applicationSetup.DefaultDashboardSetup.Value, t);
            }
        }

        /// <summary>
        /// Saves only the setup row, without relation lists. Validation always runs, but the write
        /// and the IsChanged reset happen only for a cargo marked changed; an unchanged cargo is
        /// returned as it came in.
        /// </summary>
        private ApplikasjonOppsettCargo LagreApplikasjonOppsett(ApplikasjonOppsettCargo aoc, ITransactionHelper transaction)
        {
            Log.TraceEntry(aoc, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                ValidateApplicationSetupBeforeSaving(aoc, t);

                if (aoc.IsChanged)
                {
                    // The returned id is copied into OppsettId only for a new setup; an existing
                    // setup keeps its own id.
                    var oppsettId = _setupSqlDb.LagreApplikasjonOppsett(aoc, t);
                    if (aoc.IsNew)
                        aoc.OppsettId = oppsettId;

                    aoc.IsChanged = false;
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed to save ApplikasjonOppsett", e);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(aoc);
            return aoc;
        }

        /// <summary>
        ///     Lagrer <param name="goc" /> og dets relasjoner til databasen,
        ///     med transaksjonshåndtering via <see cref="transaction" />.
        /// </summary>
        private GodkjenningOppsettCargo LagreGodkjenningOppsett(GodkjenningOppsettCargo goc, ITransactionHelper transaction)
        {
            Log.TraceEntry(goc, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                int id;
                // For an existing setup, the stored category setups are deleted only when the
                // cargo's category list is marked changed; they are reinserted after the parent
                // row is saved.
                if (!goc.IsNew)
                {
                    id = goc.OppsettId;
                    if (goc.KategoriOppsettListe.IsChanged)
                        _setupSqlDb.SlettKategoriOppsett(id, t);
                }

                // The id returned by the parent save keys the category rows below; it is copied
                // into OppsettId only for a new setup.
                id = _setupSqlDb.LagreGodkjenningOppsett(goc, t);
                if (goc.IsNew)
                    goc.OppsettId = id;

                // Category setups are written from the dictionary values; together with the
                // earlier delete, this replaces the stored list.
                if (goc.KategoriOppsettListe.IsChanged)
                    foreach (var categorySetup in goc.KategoriOppsettListe)
                        _setupSqlDb.LagreKategoriOppsett(id, categorySetup.Value, t);

                goc.IsChanged = false;
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av GodkjenningOppsett", e);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(goc);
            return goc;
        }

        /// <summary>
        ///     Saves <param name="ooc" /> and it's relations, requesting a <see cref="ITransactionHelper" /> if
        ///     <param name="transaction" /> is null.
        /// </summary>
        private OppfolgingOppsettCargo LagreOppfolgingOppsett(OppfolgingOppsettCargo ooc, ITransactionHelper transaction)
        {
            Log.TraceEntry(ooc, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                int id;
                // For an existing setup, stored category notifications are deleted only when their
                // list is marked changed; a new setup has nothing stored to remove.
                if (!ooc.IsNew)
                {
                    id = ooc.OppsettId;
                    if (ooc.KategoriVarslingDefinisjonListe.IsChanged)
                        _setupSqlDb.SlettKategoriVarsling(id, t);
                }

                // The parent row is saved first so its id can key the category notifications
                // written below.
                id = _setupSqlDb.LagreOppfolgingOppsett(ooc, t);
                if (ooc.IsNew)
                    ooc.OppsettId = id;

                // Each category notification definition is written from the dictionary values
                // under the parent id.
                if (ooc.KategoriVarslingDefinisjonListe.IsChanged)
                    foreach (var category in ooc.KategoriVarslingDefinisjonListe.Values)
                        _setupSqlDb.LagreKategoriVarsling(id, category, t);

                ooc.IsChanged = false;
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av OppfolgingOppsett", e);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(ooc);
            return ooc;
        }

        /// <summary>
        ///     Lagrer <c>ProsjektOppsetCargo</c> og dets relasjoner til databasen,
        ///     med transaksjonshåndtering via <see cref="transaction" />.
        /// </summary>
        private ProsjektOppsettCargo LagreProsjektOppsett(ProsjektOppsettCargo poc, ITransactionHelper transaction)
        {
            Log.TraceEntry(poc, transaction);

            int id;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Unlike the other save methods, the returned id is used directly for both new and
                // existing setups and is copied to OppsettId further down.
                id = _setupSqlDb.LagreProsjektOppsett(poc, t);

                // Stored categories are removed in two cases: an existing setup whose category
                // list reports a change, or any setup with KanAngiTimeType false. A null
                // SelectedCategories counts as unchanged through ?? false. For example,
                // KanAngiTimeType false with categories present deletes them, and the insert step
                // below then writes none.
                if ((!poc.IsNew && (poc.SelectedCategories?.IsChanged ?? false)) || !poc.KanAngiTimeType)
                    _setupSqlDb.DeleteSelectedCategoriesForSetup(id, t);

                // Categories are inserted only when time types may be set; each row stores the
                // category number and whether it is part of the total.
                if (poc.KanAngiTimeType && poc.SelectedCategories != null)
                    foreach (var selectedCategory in poc.SelectedCategories.Values)
                        _setupSqlDb.SaveSelectedCategoryForSetup(
                            id,
                            selectedCategory.CategoryNr,
                            selectedCategory.IsPartOfTotal,
                            t);
            }
            catch (Exception e)
            {
                // The failure log includes the setup's name.
                Log.TraceCatch("En feil oppsto ved lagring av prosjektoppsett med navn: " + poc.Navn, e);

                if (transaction == null)
                    t.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            // IsChanged and OppsettId are updated after the transaction block, so they change only
            // when every step succeeded; id is always assigned when this point is reached.
            poc.IsChanged = false;
            poc.OppsettId = id;
            Log.TraceExit(poc);
            return poc;
        }

        /// <summary>
        ///     Henter sjablongens generiske oppsett. Behandler transaksjoner utenfor funksjonen.
        /// </summary>
        public AbstractGeneriskOppsettCargo HentGeneriskOppsett(int oppsettId)
        {
            // Passes null, so the internal overload manages its own transaction.
            return HentGeneriskOppsett(oppsettId, null);
        }

        /// <summary>
        ///     Henter sjablongens generiske oppsett med respekt for transaksjon.
        /// </summary>
        internal AbstractGeneriskOppsettCargo HentGeneriskOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            AbstractGeneriskOppsettCargo cargo;

            try
            {
                cargo = _genericSetupSqlDb.HentGeneriskOppsett(oppsettId, t);
            }
            catch (Exception e)
            {
                // Here Abort runs before the exception is logged, the reverse of the setup save
                // methods; the exception is rethrown either way.
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        ///     Henter tilhørende generiske oppsett til sjablongen for den påloggede brukeren. Behandler transaksjoner utenfor funksjonen.
        /// </summary>
        public Dictionary<int, AbstractGeneriskOppsettCargo> ListGeneriskOppsett(string brukerId, Type oppsettType)
        {
            return ListGeneriskOppsett(brukerId, oppsettType, null);
        }

        public Dictionary<int, AbstractGeneriskOppsettCargo> ListGeneriskOppsett(Type oppsettType)
        {
            // Forwards a null user id and a null transaction; what a null user id selects is
            // decided by _genericSetupSqlDb.
            return ListGeneriskOppsett(null, oppsettType, null);
        }

        /// <summary>
        ///     Henter tilhørende generiske oppsett til sjablongen for den påloggede brukeren med respekt for transaksjon.
        /// </summary>
        internal Dictionary<int, AbstractGeneriskOppsettCargo> ListGeneriskOppsett(string brukerId, Type oppsettType,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, oppsettType, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            Dictionary<int, AbstractGeneriskOppsettCargo> cargo;

            try
            {
                // The data layer returns the setups keyed by an int, filtered by user id and setup
                // type.
                cargo = _genericSetupSqlDb.ListGeneriskOppsett(brukerId, oppsettType, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        ///     Lagrer det spesifiserte oppsettet og returnerer oppsettets id.
        /// </summary>
        /// <param name="oppsett"></param>
        /// <param name="brukerId">Den påloggede brukerens id.</param>
        public int LagreGeneriskOppsett(AbstractGeneriskOppsettCargo oppsett, string brukerId)
        {
            // Passes null, so the returned id comes from a save that commits or aborts on its own.
            return LagreGeneriskOppsett(oppsett, brukerId, null);
        }

        /// <summary>
        ///     Lagrer det spesifiserte oppsettet og returnerer oppsettets id. Passer på at oppsettets verdier blir lagret med respekt for transaksjon.
        /// </summary>
        /// <param name="oppsett"></param>
        /// <param name="brukerId">Den påloggede brukerens id.</param>
        internal int LagreGeneriskOppsett(AbstractGeneriskOppsettCargo oppsett, string brukerId,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsett, brukerId, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            int cargoOppsettId;

            try
            {
                // A new setup is created first and all of its values are inserted under the new
                // id. An existing setup is saved in place, and only its changed, deleted and new
                // values are written, in that order.
                if (oppsett.IsNew)
                {
                    // The id returned here keys every value row. A value whose ErListe is true is
                    // cast to GeneriskOppsettCargoVerdiListe and each element is inserted
                    // separately; any other value is inserted as a single
                    // GeneriskOppsettCargoVerdi.
                    var newOppsettId = _genericSetupSqlDb.NyGeneriskOppsett(oppsett, brukerId, t);

                    // Oppdater db med nye verdier
                    foreach (var kvp in oppsett.Verdier)
                        if (kvp.Value.ErListe)
                            foreach (var verdiConverted in (GeneriskOppsettCargoVerdiListe)kvp.Value)
                                _genericSetupSqlDb.NyGeneriskOppsettCargoVerdi(verdiConverted, newOppsettId, t);
                        else
                            _genericSetupSqlDb.NyGeneriskOppsettCargoVerdi((GeneriskOppsettCargoVerdi)kvp.Value,
                                newOppsettId, t);

                    cargoOppsettId = newOppsettId;
                }
                else
                {
                    // For an existing setup the id comes from the cargo, not from the data layer.
                    cargoOppsettId = oppsett.OppsettId;

                    _genericSetupSqlDb.LagreGeneriskOppsett(oppsett, brukerId, t);

                    //Oppdater verdier
                    foreach (var verdi in oppsett.Endrede())
                    {
                        // Each value from Endrede is cast to GeneriskOppsettCargoVerdi; any other
                        // runtime type throws InvalidCastException, which aborts an owned
                        // transaction.
                        var verdiConverted = (GeneriskOppsettCargoVerdi)verdi;
                        _genericSetupSqlDb.LagreGeneriskOppsettCargoVerdi(verdiConverted, t);
                    }

                    //Slett verdier
                    foreach (var verdi in oppsett.Slettede())
                    {
                        var verdiConverted = (GeneriskOppsettCargoVerdi)verdi;
                        // Deletion needs only the value's VerdiId.
                        _genericSetupSqlDb.SlettGeneriskOppsettCargoVerdi(verdiConverted.VerdiId, t);
                    }

                    //Ny verdier
                    foreach (var verdi in oppsett.Nye())
                    {
                        var verdiConverted = (GeneriskOppsettCargoVerdi)verdi;
                        // New values on an existing setup are attached to its current OppsettId.
                        _genericSetupSqlDb.NyGeneriskOppsettCargoVerdi(verdiConverted, oppsett.OppsettId, t);
                    }
                }
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            // Reached only on success; the returned id is the new id for a created setup or the
            // existing OppsettId otherwise.
            Log.TraceExit(cargoOppsettId);
            return cargoOppsettId;
        }

        /// <summary>
        ///     Sletter et generisk oppsett. Behandler transaksjoner utenfor funksjonen.
        /// </summary>
        public void SlettGeneriskOppsett(int oppsettId)
        {
            // Passes null, so the internal overload performs the usage check and delete in its own
            // transaction.
            SlettGeneriskOppsett(oppsettId, null);
        }

        /// <summary>
        ///     Sletter et generisk oppsett med respekt for transaksjon.
        /// </summary>
        internal void SlettGeneriskOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(oppsettId, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The usage count is read on the same t as the delete that follows.
                var antallBrukereMedOppsettId = _genericSetupSqlDb.FinnAntallBrukereMedAngittGeneriskOppsett(
                    oppsettId, t);

                // Any count above zero blocks deletion. For example, a count of 3 throws a
                // CouldNotDeleteDataException naming the id and the number 3, and no delete is
                // attempted.
                if (0 < antallBrukereMedOppsettId)
                {
                    var ex = new CouldNotDeleteDataException(
                        string.Format(
                            "Klarte ikke å slette DagligOppfoelgingOppsett (med id={0}. Oppsettet er i bruk av {1} brukere.",
                            oppsettId, antallBrukereMedOppsettId));
                    // The exception is logged here and then passes through the catch below, which
                    // aborts an owned t, logs it again and rethrows it.
                    Log.TraceThrow(ex);
                    throw ex;
                }

                _genericSetupSqlDb.SlettGeneriskOppsett(oppsettId, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        ///     Sjekker hvorvidt en id, tilhørende et eller flere generiske oppsett,
        ///     er i bruk av en eller flere brukere.
        ///     Håndterer transaksjon utenfor funksjonen.
        /// </summary>
        public bool SjekkOmIdErBruktAvGeneriskOppsett(int id, string tabellNavn)
        {
            // Forwards with a null transaction argument.
            return SjekkOmIdErBruktAvGeneriskOppsett(id, tabellNavn, null);
        }

        /// <summary>
        ///     Sjekker hvorvidt en id, tilhørende et eller flere generiske oppsett,
        ///     er i bruk av en eller flere brukere.
        ///     Håndterer transaksjon utenfor funksjonen.
        /// </summary>
        public bool SjekkOmIdErBruktAvGeneriskOppsett(string id, string tabellNavn)
        {
            // String-id variant of the check; it forwards with a null transaction argument.
            return SjekkOmIdErBruktAvGeneriskOppsett(id, tabellNavn, null);
        }

        /// <summary>
        ///     Sjekker hvorvidt en id, tilhørende et eller flere generiske oppsett,
        ///     er i bruk av en eller flere brukere.
        ///     Håndterer transaksjon med respekt via parameter.
        /// </summary>
        internal bool SjekkOmIdErBruktAvGeneriskOppsett(int id, string tabellNavn, ITransactionHelper transaction)
        {
            Log.TraceEntry(id, tabellNavn, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            bool erIBruk;

            try
            {
                // Integer ids go to SjekkOmIdErBruktAvGeneriskOppsett, while the string overload
                // calls a separate data-access method.
                erIBruk = _genericSetupSqlDb.SjekkOmIdErBruktAvGeneriskOppsett(id, tabellNavn, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(erIBruk);
            return erIBruk;
        }

        /// <summary>
        ///     Sjekker hvorvidt en id, tilhørende et eller flere generiske oppsett,
        ///     er i bruk av en eller flere brukere.
        ///     Håndterer transaksjon med respekt via parameter.
        /// </summary>
        internal bool SjekkOmIdErBruktAvGeneriskOppsett(string userId, string tabellNavn, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, tabellNavn, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            bool erIBruk;

            try
            {
                // The string id, named userId here, goes to the StringId variant of the
                // data-access check, with tabellNavn passed through unchanged.
                erIBruk = _genericSetupSqlDb.SjekkOmIdErBruktAvGeneriskOppsettStringId(userId, tabellNavn, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(erIBruk);
            return erIBruk;
        }

        public bool IsUserAllowedToEditSchemes(string userId)
        {
            // Forwards with a null transaction argument.
            return IsUserAllowedToEditSchemes(userId, null);
        }

        /// <summary>
        /// Unlike the other methods, this one has no explicit TraceEntry or TraceExit calls and
        /// carries the Log attribute instead; the catch block still calls TraceCatch.
        /// </summary>
        [Log]
        internal bool IsUserAllowedToEditSchemes(string userId, ITransactionHelper transaction)
        {
            var t = DataHelper.GetTransactionObject(transaction);
            bool retVal;

            try
            {
                // The answer comes straight from _setupSqlDb for the given user id.
                retVal = _setupSqlDb.IsUserAllowedToEditSchemes(userId, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                    t.Abort();

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            return retVal;
        }

        /// <summary>
        ///     Returns available ProsjektOppsett-, OppfolgingOppsett-, ApplicationOppsett-, GodkjenningOppsett- and AMLSetupCargo-instances
        ///     through their interface.
        /// </summary>
        public List<IOppsett> ListAllSetups()
        {
            // Forwards with a null transaction argument.
            return ListAllSetups(null);
        }
    }
}
