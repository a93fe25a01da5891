using System;
using System.Collections.Generic;
using System.Globalization;
using SupportLibrary;
using SupportLibrary.Logging;
using Cargo = Calmeria.Cargo;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using Calmeria.DataAccess.Jobb;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
namespace Calmeria.Service.Jobb
{
	public partial class JobbService:AbstractService
    {
		#region Public Methods

        /// <summary>
        /// Søk på pfelter med gitt type og navn-streng. Sammenligningen svarer til LIKE '%searchString%'. 
        /// </summary>
        /// <param name="type">PfeltTypeEnum.pfelt1 eller PfeltTypeEnum.pfelt2</param>
        /// <param name="searchString">Pfeltets navn. Vil finne alle pfelt der navn inneholder strengen.</param>
        /// <param name="ansattNr">Nummeret til ansatt.</param>
        /// <param name="brukerId">Brukerens brukerId</param>
        /// <param name="transaction">Valgfritt transaction.</param>
        /// <param name="searchType">Type søk: Inneholder/begynner på/stemmer med</param>
        /// <returns>Cargo med liste over funnet pfelter. Rekkefølgen er den samme som i databasen hvis ingen annen oppsortering er gjort.</returns>
        internal PfeltListe ListPfeltMedFiltrering(PfeltTypeEnum type, string[] searchStrings, long ansattNr, string brukerId, ITransactionHelper transaction, Cargo.PfeltSearchOptionEnum searchType = Cargo.PfeltSearchOptionEnum.navn, int count = -1)
        {
            Log.TraceEntry(type, searchStrings, brukerId, transaction, count);
            PfeltListe result;

            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The filter setup for this employee or user is looked up first, so the search
                // only sees allowed codes. An entry is keyed by the type name, such as "Pfelt1",
                // and holds a comma-separated list of codes.
                StringIdOgStringListe pfieldFiltreList = ListPfeltOppsettPaaAnsattEllerBruker(ansattNr, brukerId, transactionHelper);

                // Without a filter entry for this type, null is passed and no code restriction
                // applies. With the entry "A,B" the allowed codes become ["A","B"]. The caller's
                // transaction is passed here, not the helper, so the inner call opens its own when
                // none was given.
                result = ListPfelt(type, searchStrings
                                    , searchType
                                    , null
                                    , pfieldFiltreList.ContainsKey(type.ToString()) ? pfieldFiltreList[type.ToString()].Split(',') : null
                                    , null //pfeltNrOgVerdiListe
                                    , transaction, count, false);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved søking på pfelter med navn: " + String.Join(", ", searchStrings), ex);
                // A transaction passed in by the caller belongs to the caller, which decides on
                // rollback; only one created here is aborted. This rule holds for every catch
                // block in this class.
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                // Finalizing runs on success and after an abort alike, and only for a transaction
                // this method created. A caller-owned transaction is left open for the caller to
                // complete.
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        public PfeltListe ListPfieldLevelWithFiltersForUser(PfeltTypeEnum type, string[] searchStrings, long positionId, string userId, PfeltSearchOptionEnum searchType, int numberOfItemsToTake)
        {
            // The public entry point always runs without an outer transaction, so the internal
            // overload creates and finishes its own.
            return ListPfieldLevelWithFiltersForUser(type, searchStrings, positionId, userId, searchType, numberOfItemsToTake, null);
        }

        internal PfeltListe ListPfieldLevelWithFiltersForUser(PfeltTypeEnum type, string[] searchStrings, long positionId, string userId, PfeltSearchOptionEnum searchType, int numberOfItemsToTake, ITransactionHelper transaction)
        {
            Log.TraceEntry(type, searchStrings, positionId, searchType, userId, transaction, numberOfItemsToTake);
            PfeltListe result;

            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                StringIdOgStringListe pfieldFiltreList = ListPfeltOppsettPaaAnsattEllerBruker(positionId, userId, transactionHelper);

                // Unlike the method above, the item limit goes in the fourth argument and the
                // later count is fixed at -1, with the final flag true.
                result = ListPfelt(type, searchStrings
                                    , searchType
                                    , numberOfItemsToTake
                                    , pfieldFiltreList.ContainsKey(type.ToString()) ? pfieldFiltreList[type.ToString()].Split(',') : null
                                    , null //pfeltNrOgVerdiListe
                                    , transaction, -1, true);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing pfield level data with filters per user", ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }
        }


        #region Jobs filters

        /// <summary>
        /// Liste jobber med gitte pfelt1_nr, pfelt2_nr, pfelt3_nr, pfelt4_nr og pfelt5_nr. Jobben viser alle der et gitt valg på pfelt samsvarer med gitt parameterverdi.
        /// Det vil si at pfelt x blir vist hvis verdien er lik pfeltXNr eller er </string> hvis pfeltXNr ikke er angitt.
        /// Eksempel:
        /// (WHERE pfelt1_nr = pfelt1_nr OR pfelt1_nr = '</string>') AND (pfelt2_nr = pfelt2_nr OR pfelt2_nr = '</string>')
        /// </summary>
        /// <param name="pfelt1Nr">pfelt1_nr. Parameter settes til '</string>' hvis pfelt1 ikke er angitt. </param>
        /// <param name="pfelt2Nr">pfelt2_nr. Parameter settes til '</string>' hvis pfelt2 ikke er angitt. </param>
        /// <param name="pfelt3Nr">pfelt3_nr. Parameter settes til '</string>' hvis pfelt3 ikke er angitt. </param>
        /// <param name="pfelt4Nr">pfelt4_nr. Parameter settes til '</string>' hvis pfelt4 ikke er angitt. </param>
        /// <param name="pfelt5Nr">pfelt5_nr. Parameter settes til '</string>' hvis pfelt5 ikke er angitt. </param>
        /// <param name="transaction">Valgfritt transaction.</param>
        /// <returns></returns>
        internal LongIdOgStrengListe ListJobberMed5Pfelter(string pfelt1Nr, string pfelt2Nr, string pfelt3Nr, string pfelt4Nr, string pfelt5Nr, ITransactionHelper transaction)
        {
            Log.TraceEntry(pfelt1Nr, pfelt2Nr, pfelt3Nr, pfelt4Nr, pfelt5Nr, transaction);
            LongIdOgStrengListe result;

            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The true argument fixes the null-matching mode for this and the other
                // fixed-arity lists. Fields beyond the given arity are passed as null.
                result = new JobbSqlDB().ListJobberMedPfelter(pfelt1Nr, pfelt2Nr, pfelt3Nr, pfelt4Nr, pfelt5Nr, true, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av jobber med pfelt1_nr=" + pfelt1Nr + " pfelt2_nr=" + pfelt2Nr + " pfelt3_nr=" + pfelt3Nr + " pfelt4_nr=" + pfelt4Nr + " pfelt5_nr=" + pfelt5Nr, ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Liste jobber med gitte pfelt1_nr, pfelt2_nr, pfelt3_nr og pfelt4_nr. CheckForNull = parameter med verdien <b>true</b> innebærer at for gitte pfelt vises alle der verdien er lik pfeltXNr eller er <b>NULL</b>. Eksempel:
        /// (WHERE pfelt1_nr = pfelt1_nr OR pfelt1_nr = NULL) AND (pfelt2_nr = pfelt2_nr OR pfelt2_nr = NULL)
        /// 
        /// CheckForNull = parameter satt til <b>false</b> innebærer at for de gitte pfelt1_nrene vises alle der verdien er lik pfeltXNr eller er *. Eksempel:
        /// (WHERE pfelt1_nr = pfelt1_nr OR pfelt1_nr = '*') AND (pfelt2_nr = pfelt2_nr OR pfelt2_nr = '*')
        /// 
        /// </summary>
        /// <param name="pfelt1Nr">pfelt1_nr. Parameter settes til '</string>' hvis pfelt1 ikke er angitt. </param>
        /// <param name="pfelt2Nr">pfelt2_nr. Parameter settes til '</string>' hvis pfelt2 ikke er angitt. </param>
        /// <param name="pfelt3Nr">pfelt3_nr. Parameter settes til '</string>' hvis pfelt3 ikke er angitt. </param>
        /// <param name="pfelt4Nr">pfelt4_nr. Parameter settes til '</string>' hvis pfelt4 ikke er angitt. </param>
        /// <param name="transaction">Valgfritt transaction.</param>
        /// <returns>Liste med jobber</returns>
        internal LongIdOgStrengListe ListJobberMed4Pfelter(string pfelt1Nr, string pfelt2Nr, string pfelt3Nr, string pfelt4Nr, ITransactionHelper transaction)
        {
            Log.TraceEntry(pfelt1Nr, pfelt2Nr, pfelt3Nr, pfelt4Nr, transaction);
            LongIdOgStrengListe result;

            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Field 5 is passed as null, so it is left to the data layer's null handling.
                result = new JobbSqlDB().ListJobberMedPfelter(pfelt1Nr, pfelt2Nr, pfelt3Nr, pfelt4Nr, null, true, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av jobber med pfelt1_nr=" + pfelt1Nr + " pfelt2_nr=" + pfelt2Nr + " pfelt3_nr=" + pfelt3Nr + " pfelt4_nr=" + pfelt4Nr, ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Liste jobber med gitte pfelt1_nr, pfelt2_nr og pfelt3_nr. CheckForNull = parameter med verdien <b>true</b> innebærer at for gitte pfelt vises alle der verdien er lik pfeltXNr eller er <b>NULL</b>. Eksempel:
        /// (WHERE pfelt1_nr = pfelt1_nr OR pfelt1_nr = NULL) AND (pfelt2_nr = pfelt2_nr OR pfelt2_nr = NULL)
        /// 
        /// CheckForNull = parameter satt til <b>false</b> innebærer at for de gitte pfelt1_nrene vises alle der verdien er lik pfeltXNr eller er *. Eksempel:
        /// (WHERE pfelt1_nr = pfelt1_nr OR pfelt1_nr = '*') AND (pfelt2_nr = pfelt2_nr OR pfelt2_nr = '*')
        /// 
        /// </summary>
        /// <param name="pfelt1Nr">pfelt1_nr. Parameter settes til '</string>' hvis pfelt1 ikke er angitt. </param>
        /// <param name="pfelt2Nr">pfelt2_nr. Parameter settes til '</string>' hvis pfelt2 ikke er angitt. </param>
        /// <param name="pfelt3Nr">pfelt3_nr. Parameter settes til '</string>' hvis pfelt3 ikke er angitt. </param>
        /// <param name="transaction">Valgfritt transaction.</param>
        /// <returns>Liste med jobber</returns>
        internal LongIdOgStrengListe ListJobberMed3Pfelter(string pfelt1Nr, string pfelt2Nr, string pfelt3Nr, ITransactionHelper transaction)
        {
            Log.TraceEntry(pfelt1Nr, pfelt2Nr, pfelt3Nr, transaction);
            LongIdOgStrengListe result;

            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Fields 4 and 5 are passed as null.
                result = new JobbSqlDB().ListJobberMedPfelter(pfelt1Nr, pfelt2Nr, pfelt3Nr, null, null, true, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av jobber med pfelt1_nr=" + pfelt1Nr + " pfelt2_nr=" + pfelt2Nr + " pfelt3_nr=" + pfelt3Nr, ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Liste jobber med gitte pfelt1_nr og pfelt2_nr. CheckForNull = parameter med verdien <b>true</b> innebærer at for gitte pfelt vises alle der verdien er lik pfeltXNr eller er <b>NULL</b>. Eksempel:
        /// (WHERE pfelt1_nr = pfelt1_nr OR pfelt1_nr = NULL) AND (pfelt2_nr = pfelt2_nr OR pfelt2_nr = NULL)
        /// 
        /// CheckForNull = parameter satt til <b>false</b> innebærer at for de gitte pfelt1_nrene vises alle der verdien er lik pfeltXNr eller er *. Eksempel:
        /// (WHERE pfelt1_nr = pfelt1_nr OR pfelt1_nr = '*') AND (pfelt2_nr = pfelt2_nr OR pfelt2_nr = '*')
        /// 
        /// </summary>
        /// <param name="pfelt1Nr">pfelt1_nr. Parameter settes til '</string>' hvis pfelt1 ikke er angitt. </param>
        /// <param name="pfelt2Nr">pfelt2_nr. Parameter settes til '</string>' hvis pfelt2 ikke er angitt. </param>
        /// <param name="transaction">Valgfritt transaction.</param>
        /// <returns>Liste med jobber</returns>
        internal LongIdOgStrengListe ListJobberMed2Pfelter(string pfelt1Nr, string pfelt2Nr, ITransactionHelper transaction)
        {
            Log.TraceEntry(pfelt1Nr, pfelt2Nr, transaction);
            LongIdOgStrengListe result;

            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Fields 3 to 5 are passed as null.
                result = new JobbSqlDB().ListJobberMedPfelter(pfelt1Nr, pfelt2Nr, null, null, null, true, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av jobber med pfelt1_nr=" + pfelt1Nr + " pfelt2_nr=" + pfelt2Nr, ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Liste jobber med gitte pfelt1_nr. CheckForNull = parameter med verdien <b>true</b> innebærer at for gitte pfelt vises alle der verdien er lik pfelt1_nr eller er <b>NULL</b>. Eksempel:
        /// (WHERE pfelt1_nr = pfelt1_nr OR pfelt1_nr = NULL)
        /// 
        /// CheckForNull = parameter satt til <b>false</b> innebærer at for de gitte pfelt1_nrene vises alle der verdien er lik pfelt1_nr eller er *. Eksempel:
        /// (WHERE pfelt1_nr = pfelt1_nr OR pfelt1_nr = '*')
        /// 
        /// </summary>
        /// <param name="pfelt1Nr">pfelt1_nr. Parameter settes til '</string>' hvis pfelt1 ikke er angitt. </param>
        /// <param name="transaction">Valgfritt transaction.</param>
        /// <returns>Liste med jobber</returns>
        internal LongIdOgStrengListe ListJobberMedPfelt(string pfelt1Nr, ITransactionHelper transaction)
        {
            Log.TraceEntry(pfelt1Nr, transaction);
            LongIdOgStrengListe result;

            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Only field 1 is given; fields 2 to 5 are passed as null.
                result = new JobbSqlDB().ListJobberMedPfelter(pfelt1Nr, null, null, null, null, true, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av jobber med pfelt1_nr=" + pfelt1Nr, ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }
            
            Log.TraceExit(result);
            return result;
        }

        #endregion Jobs filters

        public JobbCargo HentJobb(Int64 jobbNr)
        {
            // Runs without an outer transaction; the overload called here handles it.
            return HentJobb(jobbNr, null);
        }

        /// <summary>
        /// Lagre en jobb
        /// </summary>
        /// <param name="cargo">Jobbcargo med jobbens data (jobb_nr, navn osv.)</param>
        /// <param name="transaction">Valgfritt transaction</param>
        internal void SaveJob(JobbCargo cargo, ITransactionHelper transaction, bool useProjectSetup = false, ProsjektOppsettCargo projectSetup = null)
        {
            Log.TraceEntry(cargo, transaction);
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            var sqlDb = new JobbSqlDB();

            try
            {
                // Existing jobs are only updated: the project field codes are neither checked nor
                // created on this path, and an empty name is not replaced, so both steps apply to
                // new jobs alone.
                if (!cargo.IsNew)
                {
                    //Oppdater eksisterende jobb
                    sqlDb.UpdateJob(cargo, transactionHelper);
                }
                else
                {
                    //Opprett pfelt hvis de ikke finnes
                    if (!string.IsNullOrEmpty(cargo.Pfelt1Nr)) CreateMissingPField(cargo.Pfelt1Nr, PfeltTypeEnum.pfelt1, transactionHelper);
                    if (!string.IsNullOrEmpty(cargo.Pfelt2Nr)) CreateMissingPField(cargo.Pfelt2Nr, PfeltTypeEnum.pfelt2, transactionHelper);
                    if (!string.IsNullOrEmpty(cargo.Pfelt3Nr)) CreateMissingPField(cargo.Pfelt3Nr, PfeltTypeEnum.pfelt3, transactionHelper);
                    if (!string.IsNullOrEmpty(cargo.Pfelt4Nr)) CreateMissingPField(cargo.Pfelt4Nr, PfeltTypeEnum.pfelt4, transactionHelper);
                    if (!string.IsNullOrEmpty(cargo.Pfelt5Nr)) CreateMissingPField(cargo.Pfelt5Nr, PfeltTypeEnum.pfelt5, transactionHelper);

                    //Sett jobbens navn
                    if (cargo.Navn.Length == 0)
                    {
                        // The five null arguments leave the name to be built from the cargo and,
                        // when useProjectSetup is true, from projectSetup.
                        cargo.Navn = CreateJobNameBySetup(cargo, transactionHelper , null , null , null , null , null , useProjectSetup , projectSetup );
                    }

                    //Opprett jobb
                    if (cargo.Navn.Length > 400) cargo.Navn = cargo.Navn.Substring(0, 400); //Sikre at navnet ikke er mer enn 400 tegn
                    // A new job is saved through the list method as a one-element list, so it
                    // follows the same insert path as bulk saves.
                    SaveJobList(new List<JobbCargo> {cargo}, transactionHelper);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av jobb", ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// <para>Hent spesifisert pfelt.</para>
        /// <para>Dersom pfelt av en eller annen grunn ikke finnes, opprettes den.</para>
        /// </summary>
        /// <param name="pFieldNr">Pfeltets nummer.</param>
        /// <param name="pFieldType">Pfeltets type.</param>
        public void CreateMissingPField(string pFieldNr, PfeltTypeEnum pFieldType) { CreateMissingPField(pFieldNr, pFieldType, null); }

        /// <summary>
        /// <para>Hent spesifisert pfelt.</para>
        /// <para>Dersom pfelt av en eller annen grunn ikke finnes, opprettes den.</para>
        /// </summary>
        /// <param name="pFieldNr">Pfeltets nummer.</param>
        /// <param name="pFieldType">Pfeltets type.</param>
        /// <param name="transaction">Valgfritt transaction.</param>
        internal void CreateMissingPField(string pFieldNr, PfeltTypeEnum pFieldType, ITransactionHelper transaction)
        {
            Log.TraceEntry(pFieldNr, pFieldType, transaction);
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                JobbSqlDB sqlDb = new JobbSqlDB();
                GrunndataService grunndataService = new GrunndataService();

                // Nothing is done when the field already exists; the method then returns without
                // reading any settings.
                if (!PFieldExists(pFieldNr, pFieldType, transactionHelper))
                {
                    // Creation depends on a per-type setting. When it is off, a missing field is
                    // an error rather than being skipped silently, which stops the calling save.
                    if (PFieldAutoCreationAllowed(pFieldType, transactionHelper))
                    {
                        wtSystemNokkelEnum pfieldSystemNokkelEnum;
                        // Every type not listed, including Pfelt5 itself, falls to the Pfelt5 key
                        // through default.
                        switch (pFieldType)
                        {
                            case PfeltTypeEnum.pfelt1:
                                pfieldSystemNokkelEnum = wtSystemNokkelEnum.pfelt1;
                                break;
                            case PfeltTypeEnum.pfelt2:
                                pfieldSystemNokkelEnum = wtSystemNokkelEnum.pfelt2;
                                break;
                            case PfeltTypeEnum.pfelt3:
                                pfieldSystemNokkelEnum = wtSystemNokkelEnum.pfelt3;
                                break;
                            case PfeltTypeEnum.pfelt4:
                                pfieldSystemNokkelEnum = wtSystemNokkelEnum.pfelt4;
                                break;
                            default:
                                pfieldSystemNokkelEnum = wtSystemNokkelEnum.pfelt5;
                                break;
                        }
                        // The default name is the stored short name for this field type, a space,
                        // then the code. With a stored value "Proj" and code "123" the name
                        // becomes "Proj 123".
                        string createdPFieldDefaultName = grunndataService.HentWTSystemVerdi(pfieldSystemNokkelEnum, transactionHelper) + " " + pFieldNr; //Automatisk opprettet pfelt 123

                        // The three zeros, the true flag and the nulls are the fixed values every
                        // automatically created field gets; only type, code and name vary.
                        PfeltCargo newPFeltCargo = new PfeltCargo(pFieldType, pFieldNr, createdPFieldDefaultName
                                                                , 0, 0, 0
                                                                , true, null, null, false);

                        sqlDb.NewPField(newPFeltCargo, transactionHelper);
                    }
                    else
                    {
                        // The message gives the type as its integer value, so for the second field
                        // type it names the setting opprette_pfelt2 (with the value of Pfelt2 in
                        // the enum).
                        var ex = new OperationNotAllowedException(string.Format("Pfield {0} does not exist, but unable to create new since the operation is not allowed. wt_system must contain 'opprette_pfelt{1}' with the value 1 in order to automatically create new pfields of this type.", pFieldNr, (int)pFieldType));
                        Log.TraceThrow("Unable to Create a missing PField. Operation aborted.", ex);
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// <para>Hent spesifisert pfelt.</para>
        /// <para>Dersom pfelt av en eller annen grunn ikke finnes, opprettes den.</para>
        /// </summary>
        /// <param name="pFieldNr">Pfeltets nummer.</param>
        /// <param name="pFieldName">Pfeltets navn. For eksempel for busskoden til pfelt 1.</param>
        /// <param name="pFieldType">Pfeltets type.</param>
        public void CreateMissingPField(string pFieldNr, string pFieldName, PfeltTypeEnum pFieldType) { CreateMissingPField(pFieldNr, pFieldName, pFieldType, null); }

        /// <summary>
        /// <para>Hent spesifisert pfelt.</para>
        /// <para>Dersom pfelt av en eller annen grunn ikke finnes, opprettes den.</para>
        /// </summary>
        /// <param name="pFieldNr">Pfeltets nummer.</param>
        /// <param name="pFieldName">Pfeltets navn. For eksempel for busskoden til pfelt 1.</param>
        /// <param name="pFieldType">Pfeltets type.</param>
        /// <param name="transaction">Valgfritt transaction.</param>
        internal void CreateMissingPField(string pFieldNr, string pFieldName, PfeltTypeEnum pFieldType, ITransactionHelper transaction)
        {
            Log.TraceEntry(pFieldNr, pFieldName, pFieldType, transaction);
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                JobbSqlDB sqlDb = new JobbSqlDB();

                // Same flow as the overload above, but the caller supplies the name, so no setting
                // is read to build one.
                if (!PFieldExists(pFieldNr, pFieldType, transactionHelper))
                {
                    if (PFieldAutoCreationAllowed(pFieldType, transactionHelper))
                    {
                        PfeltCargo newPFeltCargo = new PfeltCargo(pFieldType, pFieldNr, pFieldName
                                                                , 0, 0, 0
                                                                , true, null, null, false);

                        sqlDb.NewPField(newPFeltCargo, transactionHelper);
                    }
                    else
                    {
                        var ex = new OperationNotAllowedException(string.Format("Pfield {0} does not exist, but unable to create new since the operation is not allowed. wt_system must contain 'opprette_pfelt{1}' with the value 1 in order to automatically create new pfields of this type.", pFieldNr, (int)pFieldType));
                        Log.TraceThrow("Unable to Create a missing PField. Operation aborted.", ex);
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        public bool JobAutoCreationAllowed()
        {
            // Reads the setting in a transaction of its own.
            return JobAutoCreationAllowed(null);
        }

        /// <summary>
        /// Er det tillatt å opprette jobber automatisk? Status settes i grunndatatabellen wt_system, nøkkelen opprette_nye_jobber. 1 = ja, 0 = nei.
        /// </summary>
        /// <returns>Er det tillatt å opprette jobber automatisk?</returns>
        [LogAttribute]
        internal bool JobAutoCreationAllowed(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

            bool result;
            try
            {
                // Only the exact text "1" counts as allowed. Any other stored value, including
                // "0", an empty string or " 1", gives false. The 1 is formatted with the invariant
                // culture so the comparison text does not depend on the thread's culture.
                result = new GrunndataService().HentWTSystemVerdi(wtSystemNokkelEnum.opprette_nye_jobber, transactionHelper) == ((int)wtSystemSvar.Ja).ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        public bool PFieldAutoCreationAllowed(PfeltTypeEnum pFieldType)
        {
            // Reads the setting in a transaction of its own.
            return PFieldAutoCreationAllowed(pFieldType, null);
        }

        /// <summary>
        /// Er det tillatt å opprette pfelt automatisk? Status settes i grunndatatabellen wt_system, nøkkelen opprette_pfelt1_feilrettingsschema_kl7. 1 = ja, 0 = nei.
        /// </summary>
        /// <returns>Er det tillatt å opprette pfelt automatisk?</returns>
        internal bool PFieldAutoCreationAllowed(PfeltTypeEnum pFieldType, ITransactionHelper transaction)
        {
            Log.TraceEntry(pFieldType, transaction);
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

            bool result;
            try
            {
                // The per-type setting is read by the data layer, so the exact key checked for
                // each type is decided there.
                result = new JobbSqlDB().PFieldAutoCreationAllowed(pFieldType, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        public bool PFieldExists(string pFieldNr, PfeltTypeEnum pFieldType)
        {
            // Checks in a transaction of its own.
            return PFieldExists(pFieldNr, pFieldType, null);
        }

        /// <summary>
        /// Sjekker om eksisterende pfelt finnes
        /// </summary>
        /// <param name="pFieldNr">Pfeltets nummer</param>
        /// <param name="pFieldType">Pfeltets type</param>
        /// <returns>Returnerer boolean ut ifra om pfelt finnes eller ikke i databasen. </returns>
        internal bool PFieldExists(string pFieldNr, PfeltTypeEnum pFieldType, ITransactionHelper transaction)
        {
            Log.TraceEntry(pFieldNr, pFieldType, transaction);
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

            bool result;
            try
            {
                result = new JobbSqlDB().PFieldExists(pFieldNr, pFieldType, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }
            
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Liste jobber med gitt navn og gitte pfelt1-5-navn
        /// </summary>
        /// <param name="navn">Jobbens navn</param>
        /// <param name="pfelt1Navn">Pfelt1-navn</param>
        /// <param name="pfelt2Navn">Pfelt2-navn</param>
        /// <param name="pfelt3Navn">Pfelt3-navn</param>
        /// <param name="pfelt4Navn">Pfelt4-navn</param>
        /// <param name="pfelt5Navn">Pfelt5-navn</param>
        /// <returns>Liste med jobber</returns>
        internal LongIdOgStrengListe ListJobberMedNavnOgPfelter(string navn, string pfelt1Navn, string pfelt2Navn, string pfelt3Navn, string pfelt4Navn, string pfelt5Navn, StringIdOgStringListe pfieldNrList, bool excludeFinished, ITransactionHelper transaction)
        {
            Log.TraceEntry(navn, pfelt1Navn, pfelt2Navn, pfelt3Navn, pfelt4Navn, pfelt5Navn, transaction);
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

            LongIdOgStrengListe result;
            try
            {
                result = new JobbSqlDB().ListJobberMedNavnOgPfelter(navn, pfelt1Navn, pfelt2Navn, pfelt3Navn, pfelt4Navn, pfelt5Navn, pfieldNrList, excludeFinished, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Klarte ikke å hente jobber. FullName:" + navn + " Pfelt1:" + pfelt1Navn + " Pfelt2:" + pfelt2Navn + " pfelt3:" + pfelt3Navn + " pfelt4:" + pfelt4Navn +
                           " pfelt5:" + pfelt5Navn, ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }


        /// <summary>
        /// Search for filtered pfields
        /// </summary>
        /// <param name="type">Pfield type</param>
        /// <param name="searchStrings">list of strings to search for</param>
        /// <param name="positionId">The employee position Id from which to retrieve the pfields filter setups</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>All the filtered list of pfields matching the search criteria</returns>
        [LogAttribute]
        internal PfeltListe SearchFilteredPfields(PfeltTypeEnum type, string[] searchStrings, long positionId, int? projectOptionsNr, ITransactionHelper transaction, string [] previousSelectedPfields = null , int? take = null )
        {
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            PfeltListe result = null;
            AnsattService ansattService = new AnsattService();
            GrunndataService grunndataService = new GrunndataService();
            try
            {
                // The filters are tied to the employee position, not to the user id.
                StringIdOgStringListe pfieldFilterList = ansattService.ListPfieldFiltersForPositionAsStringIdList(positionId, transactionHelper);
                var usePfieldUserFilter = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.skjul_ferdig_jobb, transactionHelper);
                // The user filter applies only when the stored value is exactly "1"; a missing
                // value (null) or any other text turns it off.
                bool lookForPfeltByUserName = (usePfieldUserFilter != null) && (usePfieldUserFilter == ((int)wtSystemSvar.Ja).ToString(CultureInfo.InvariantCulture));
                // Picking out the position's filter for the requested type is left to
                // ListPfeltForPositionInternal, which reads it for the position itself.
                result = ListPfeltForPositionInternal(type, searchStrings, positionId, projectOptionsNr, transactionHelper , previousSelectedPfields , take );
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }


        /// <summary>
        /// Liste jobber med navn og pfelter som er angitt.
        /// </summary>
        /// <param name="navn">Jobbens navn eller del av navn</param>
        /// <param name="pfelt1Navn">Pfelt1-navn eller del av navn</param>
        /// <param name="pfelt2Navn">Pfelt2-navn eller del av navn</param>
        /// <param name="pfelt3Navn">Pfelt3-navn eller del av navn</param>
        /// <param name="pfelt4Navn">Pfelt4-navn eller del av navn</param>
        /// <param name="pfelt5Navn">Pfelt5-navn eller del av navn</param>
        /// <param name="positionId">The employee position Id from which to retrieve the pfields filter setups</param>
        /// <returns>Liste med jobber</returns>
        public LongIdOgStrengListe ListJobberMedNavnOgPfelterMedFiltrering(string navn, string pfelt1Navn, string pfelt2Navn, string pfelt3Navn, string pfelt4Navn, string pfelt5Navn, long positionId) { return ListJobberMedNavnOgPfelterMedFiltrering(navn, pfelt1Navn, pfelt2Navn, pfelt3Navn, pfelt4Navn, pfelt5Navn, positionId, null); }

        /// <summary>
        /// Liste jobber med navn og pfelter som er angitt.
        /// </summary>
        /// <param name="navn">Jobbens navn eller del av navn</param>
        /// <param name="pfelt1Navn">Pfelt1-navn eller del av navn</param>
        /// <param name="pfelt2Navn">Pfelt2-navn eller del av navn</param>
        /// <param name="pfelt3Navn">Pfelt3-navn eller del av navn</param>
        /// <param name="pfelt4Navn">Pfelt4-navn eller del av navn</param>
        /// <param name="pfelt5Navn">Pfelt5-navn eller del av navn</param>
        /// <param name="positionId">The employee position Id from which to retrieve the pfields filter setups</param>
        /// <param name="transaction">The transaction</param>
        /// <returns>Liste med jobber</returns>
        internal LongIdOgStrengListe ListJobberMedNavnOgPfelterMedFiltrering(string navn, string pfelt1Navn, string pfelt2Navn, string pfelt3Navn, string pfelt4Navn, string pfelt5Navn, long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(navn, pfelt1Navn, pfelt2Navn, pfelt3Navn, pfelt4Navn, pfelt5Navn, positionId, transaction);
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

            LongIdOgStrengListe result = null;
            AnsattService ansattService = new AnsattService();
            GrunndataService grunndataService = new GrunndataService();
            try
            {
                StringIdOgStringListe pfieldFilterList = ansattService.ListPfieldFiltersForPositionAsStringIdList(positionId, transactionHelper);
                var usePfieldUserFilter = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.skjul_ferdig_jobb, transactionHelper);
                // Same rule as the pfield search: only a stored "1" turns on the lookup by user
                // name.
                bool lookForPfeltByUserName = (usePfieldUserFilter!=null) && (usePfieldUserFilter == ((int)wtSystemSvar.Ja).ToString(CultureInfo.InvariantCulture));
                // The boolean is passed into the excludeFinished position of
                // ListJobberMedNavnOgPfelter, so the user filter setting is what decides that
                // argument.
                result = ListJobberMedNavnOgPfelter(navn, pfelt1Navn, pfelt2Navn, pfelt3Navn, pfelt4Navn, pfelt5Navn, pfieldFilterList, lookForPfeltByUserName, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Klarte ikke å hente jobber. FullName:" + navn + " Pfelt1:" + pfelt1Navn + " Pfelt2:" + pfelt2Navn + " pfelt3:" + pfelt3Navn + " pfelt4:" + pfelt4Navn +
                           " pfelt5:" + pfelt5Navn, ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }


        /// <summary>
        /// List jobber med gitte pfelter
        /// </summary>
        /// <param name="pfeltListe">Liste med pfelt1-, pfelt2-, pfelt3-, pfelt4- og pfelt5-navn. Dersom disse pfeltene er satt til NULL, legges disse til som <b>NULL</b> i søket. Dersom disse pfeltene er de tomme strengen '', legges disse til som </string> i søket.</param>
        /// <param name="checkForNull">Jobben viser alle der et gitt valg på pfelt samsvarer med gitt parameterverdi, eller at verdien er <b>NULL</b>. Det vil si at pfelt x blir vist hvis pfeltXverdi er lik pfeltXNr, enten verdien er <b>NULL</b> eller </string>.<br/>Verdien må settes til false hvis du ønsker at søket skal regne </string> og NULL som alle verdier. Parameteren settes til <b>true hvis du vil at søket utelukkende skal gi resultat på NULL.</b></param>
        /// <param name="transaction">Valgfritt transaction.</param>
        /// <returns>Liste med jobber</returns>
        internal LongIdOgStrengListe ListJobberMedPfeltListe(PfeltNrOgVerdiListe pfeltListe, bool checkForNull, ITransactionHelper transaction)
        {
            Log.TraceEntry(pfeltListe, checkForNull, transaction);
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);

            LongIdOgStrengListe result;
            try
            {
                JobbSqlDB jobbSqlDB = new JobbSqlDB();
                // Slots stay null for types that have no entry in the list, and those nulls are
                // passed on as missing codes.
                string[] pfeltNr = new string[5];

                // The array order matches the positional parameters of ListJobberMedPfelter, so
                // index 0 is field 1 through index 4, which is field 5.
                PfeltTypeEnum[] pfeltType = { PfeltTypeEnum.pfelt1, PfeltTypeEnum.pfelt2, PfeltTypeEnum.pfelt3, PfeltTypeEnum.pfelt4, PfeltTypeEnum.pfelt5 };

                for (int i = 0; i < 5; i++)
                {
                    // TryGetValue writes null into the slot when the key is absent, so unset
                    // fields reach the query as null, not as an empty string.
                    pfeltListe.TryGetValue(pfeltType[i], out pfeltNr[i]);
                }

                // checkForNull is passed through unchanged, unlike the fixed-arity variants above,
                // which always pass true.
                result = jobbSqlDB.ListJobberMedPfelter(pfeltNr[0], pfeltNr[1], pfeltNr[2], pfeltNr[3], pfeltNr[4], checkForNull, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Feil under henting av jobber med angitte pfelter", ex);
                if (transaction == null)
                {
                    //Rollback the transaction
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    //Mark the transaction as completed
                    transactionHelper.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        #endregion // Public Methods

    }
}
