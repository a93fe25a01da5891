using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Grunndata
{
    public partial class GrunndataService : AbstractService
    {
        /// <summary>
        /// Henter en GeneriskIdOgVerdiListe av Kategoritypene som kan eksistere i systemet.
        /// </summary>
        /// <param name="spraakKode">Språkkoden som typenavnene skal hentes på.</param>
        /// <returns> En liste av Typenavn og ID. </returns>
        public GeneriskIdOgVerdiListe<int, string> ListCategoryTypes(string spraakKode)
        {
            GeneriskIdOgVerdiListe<int, string> retval = null;
            var curr = Thread.CurrentThread.CurrentUICulture;

            try
            {
                // The language code must be a culture name that CultureInfo accepts. An unknown or
                // null code throws, is logged, and null is returned instead of the exception being
                // raised.
                var culture = new CultureInfo(spraakKode);
                // The resource strings below are read in the UI culture of the current thread.
                // This line changes that culture until the finally block restores it.
                Thread.CurrentThread.CurrentUICulture = culture;
                // The keys are the enum members' hash codes, which for an int-based enum equal
                // their numeric values.
                retval = new GeneriskIdOgVerdiListe<int, string>(new Dictionary<int, string>
                                                                     {
                                                                         {KategoriTypeEnum.fleksitid.GetHashCode(), WinTid.WinTid_Generell_Fleksitid},
                                                                         {KategoriTypeEnum.normaltid.GetHashCode(), WinTid.WinTid_Generell_NormalTid},
                                                                         {KategoriTypeEnum.overtid.GetHashCode(), WinTid.WinTid_Generell_Overtid},
                                                                         {KategoriTypeEnum.tillegg.GetHashCode(), WinTid.WinTid_Generell_Tillegg}
                                                                     });
            }
            catch (Exception ex)
            {
                // Errors are swallowed here, unlike in the other methods, so callers have to
                // handle a null result.
                Log.TraceCatch("En feil oppsto ved henting av kategori typer", ex);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = curr;
            }
            Log.TraceExit(retval);
            return retval;
        }

        /// <summary>
        /// Henter en liste av SumKategorier for hovedkategori med angitt id.
        /// </summary>
        /// <param name="hovedNr">Id på hovedkategori gruppen for å begrense utvalget til. Hvis denne er oppgitt bort eller har default verdi, blir hele listen hentet.</param>
        /// <returns>Liste av SumKategorier i relativ base, ferske.</returns>
        public RelationCargoList<SumKategoriCargo> ListSumKategori(int hovedNr)
        {
            return ListSumKategori(null, hovedNr);
        }

        /// <summary>
        /// Henter hele listen av SumKategorier.
        /// </summary>
        /// <returns>Liste av SumKategorier i relativ base, ferske.</returns>
        public RelationCargoList<SumKategoriCargo> ListSumKategori()
        {
            // int.MinValue means "no filter", so the whole list is fetched.
            return ListSumKategori(null, int.MinValue);
        }

        /// <summary>
        /// Henter en liste av SumKategorier for hovedkategori med angitt id.
        /// </summary>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Registreringene invalideres automatisk når transaksjonen sluttføres.</param>
        /// <param name="hovedNr">Id på hovedkategori gruppen for å begrense utvalget til. Hvis denne er oppgitt bort eller har default verdi, blir hele listen hentet.</param>
        /// <returns>Liste av SumKategorier i relativ base, ferske.</returns>
        internal static RelationCargoList<SumKategoriCargo> ListSumKategori(ITransactionHelper transaction, int hovedNr = int.MinValue)
        {
            Log.TraceEntry(transaction);

            // This is the pattern used in every method here. When transaction is null, a local
            // transaction is created, aborted on error and finalized in the finally block. A
            // transaction passed in by the caller is never aborted or finalized here; that stays
            // the caller's job.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            RelationCargoList<SumKategoriCargo> retval;

            try
            {
                retval = GrunndataSqlDb.ListSumKategori(t, hovedNr);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av SumKategori", ex);
                // Abort runs before finally calls FinalizeTransaction. The finalize step therefore
                // has to cope with a transaction that has already been aborted.
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        /// <summary>
        /// Sletter alle de gamle SumKategorier i databasen med gitt hovedkategoriId og saver de nye!
        /// </summary>
        /// <param name="hovedNr">HovedkategoriId</param>
        /// <param name="liste">Listen med nye SumKategorier som skal lagres i databasen.</param>
        public void SaveSumKategoriListe(int hovedNr, RelationCargoList<SumKategoriCargo> liste)
        {
            SaveSumKategoriListe(hovedNr, liste, null);
        }

        /// <summary>
        /// Sletter alle de gamle SumKategorier i databasen med gitt hovedkategoriId og saver de nye!
        /// </summary>
        /// <param name="hovedNr">HovedkategoriId</param>
        /// <param name="liste">Listen med nye SumKategorier som skal lagres i databasen.</param>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Denne må sluttføres av den som sender den inn. </param>
        internal static void SaveSumKategoriListe(int hovedNr, RelationCargoList<SumKategoriCargo> liste, ITransactionHelper transaction)
        {
            Log.TraceEntry(hovedNr, liste, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // All old rows for hovedNr are deleted before the new ones are inserted. A failure
                // part way through is only undone if the transaction is aborted. With a
                // caller-owned transaction, undoing it is left to the caller.
                GrunndataSqlDb.DeleteSumKategoriListe(hovedNr, t);
                // An empty list simply removes every category under hovedNr. A null list throws
                // after the delete has already run.
                foreach (var sumKategori in liste)
                {
                    GrunndataSqlDb.NewSumKategoriListe(sumKategori, t);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av SumKategori", ex);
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
        /// Slett lønnstilleggene til en ansatt.
        /// </summary>
        /// <param name="ansattNr">Ansattens id</param>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Denne må sluttføres av den som sender den inn.</param>
        internal void SlettAnsattLonntill(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                GrunndataSqlDb.SlettAnsattLonntill(ansattNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av lonntill for ansatt, PositionId =" + ansattNr, ex);
                if (transaction == null)
                    t.Abort();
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
        /// Henter RoundingOff med angitt berAvrNr
        /// </summary>
        /// <param name="berAvrNr">id som skal hentes</param>
        /// <returns>RoundingOff som har denne id'en</returns>
        public RoundingOffCargo GetRoundingOff(int berAvrNr)
        {
            return GetRoundingOff(berAvrNr, null);
        }

        /// <summary>
        /// Henter RoundingOff med angitt berAvrNr
        /// </summary>
        /// <param name="berAvrNr">id som skal hentes</param>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Registreringene invalideres automatisk når transaksjonen sluttføres.</param>
        /// <returns>RoundingOff som har denne id'en</returns>
        internal static RoundingOffCargo GetRoundingOff(int berAvrNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(berAvrNr, transaction);
            RoundingOffCargo retval;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retval = GrunndataSqlDb.GetRoundingOff(berAvrNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av RoundingOff, BerAvrNr =" + berAvrNr,
                               ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        /// <summary>
        /// Henter en liste av alle RoundingOff
        /// </summary>
        /// <returns>en liste med alle RoundingOff som finnes</returns>
        public GeneriskIdOgCargoListe<int, RoundingOffCargo> ListRoundingOff()
        {
            return ListRoundingOff(null);
        }

        /// <summary>
        /// Henter en liste av alle RoundingOff
        /// </summary>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Registreringene invalideres automatisk når transaksjonen sluttføres.</param>
        /// <returns>en liste med alle RoundingOff som finnes</returns>
        internal static GeneriskIdOgCargoListe<int, RoundingOffCargo> ListRoundingOff(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgCargoListe<int, RoundingOffCargo> retval;

            try
            {
                retval = GrunndataSqlDb.ListRoundingOff(t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av RoundingOff", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        /// <summary>
        /// lagrer en RoundingOff
        /// </summary>
        /// <param name="c">den RoundingOff som sakl lagres</param>
        /// <returns>nyopprettet/endret id.</returns>
        public int SaveRoundingOff(RoundingOffCargo c)
        {
            return SaveRoundingOff(c, null);
        }

        /// <summary>
        /// lagrer en RoundingOff
        /// </summary>
        /// <param name="c">den RoundingOff som sakl lagres</param>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Registreringene invalideres automatisk når transaksjonen sluttføres.</param>
        /// <returns>nyopprettet/endret id.</returns>
        internal static int SaveRoundingOff(RoundingOffCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, transaction);
            int retval;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The name check gets the current id as well, so an existing record presumably
                // does not clash with its own name. For a new record the id is still the value it
                // had before the next free id is fetched.
                if (GrunndataSqlDb.CheckIfRoundingOffNameExist(c.BerAvrNr, c.BerAvrNavn, t))
                {
                    throw new ConstraintException("Error: Rounding Off name=" + c.BerAvrNavn +
                                                     "  already exist. Id=" + c.BerAvrNr + " not saved.");
                }
                if (c.IsNew)
                {
                    // The incoming id on a new record is always overwritten. Callers must use the
                    // returned value, which is also written back onto the cargo object.
                    c.BerAvrNr = GetNextAvailableRoundingOffId(t);
                    // This guards against the next free id already being present, for example if
                    // the number source and the table have drifted apart. The record is refused
                    // rather than overwritten.
                    if (ListRoundingOff(t).FinnesId(c.BerAvrNr))
                    {
                        throw new ConstraintException("Error: Rounding Off Id=" + c.BerAvrNr +
                                                         "  already exist. Id=" + c.BerAvrNr + " not saved.");
                    }

                    GrunndataSqlDb.NewRoundingOff(c, t);
                    retval = c.BerAvrNr;
                }
                else
                {
                    GrunndataSqlDb.UpdateRoundingOff(c, t);
                    retval = c.BerAvrNr;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(
                    "En feil oppsto ved lagring  av RoundingOff, BerAvrNr =" + c.BerAvrNr, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        /// <summary>
        /// Sletter en RoundingOff .
        /// </summary>
        /// <param name="berAvrNr">id til den RoundingOff som skal slettes</param>
        /// <returns>Antall rader som er slettet</returns>
        public int DeleteRoundingOff(int berAvrNr)
        {
            return DeleteRoundingOff(berAvrNr, null);
        }

        /// <summary>
        /// Sletter en RoundingOff .
        /// </summary>
        /// <param name="berAvrNr">id til den RoundingOff som skal slettes</param>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Registreringene invalideres automatisk når transaksjonen sluttføres.</param>
        /// <returns>Antall rader som er slettet</returns>
        internal static int DeleteRoundingOff(int berAvrNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(berAvrNr, transaction);
            int retval;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A rounding rule that is still referenced is never deleted. The call throws
                // instead of returning 0.
                if (GrunndataSqlDb.CheckIfRoundingOffIsInUse(berAvrNr, t))
                {
                    throw new ConstraintException("Error: Rounding off  Id=" + berAvrNr +
                                                     "  is in use and can not be removed.");
                }
                retval = GrunndataSqlDb.SlettRoundingOff(berAvrNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av RoundingOff, BerAvrNr =" + berAvrNr,
                               ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        /// <summary>
        /// henter den neste tilgjengelige RoundingOff id.
        /// </summary>
        /// <returns></returns>
        public int GetNextAvailableRoundingOffId()
        {
            return GetNextAvailableRoundingOffId(null);
        }

        /// <summary>
        /// henter den neste tilgjengelige RoundingOff id.
        /// </summary>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Registreringene invalideres automatisk når transaksjonen sluttføres.</param>
        /// <returns></returns>
        internal static int GetNextAvailableRoundingOffId(ITransactionHelper transaction)
        {

            Log.TraceEntry(transaction);
            int retval;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retval = GrunndataSqlDb.GetNextAvailableRoundingOffId(t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        public BreakRestrictionsCargo GetBreakRestriction(int breakRestrictionNr)
        {
            return GetBreakRestriction(breakRestrictionNr, null);
        }

        internal static BreakRestrictionsCargo GetBreakRestriction(int breakRestrictionNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(breakRestrictionNr, transaction);
            BreakRestrictionsCargo retval;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retval = GrunndataSqlDb.GetBreakRestriction(breakRestrictionNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Pauseregel, PauseregelNr =" + breakRestrictionNr,
                               ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        public MinMaksCargo GetMinMaks(int minMaksNr)
        {
            return GetMinMaks(minMaksNr, null);
        }

        internal static MinMaksCargo GetMinMaks(int minMaksNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(minMaksNr, transaction);
            MinMaksCargo retval;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retval = GrunndataSqlDb.GetMinMaks(minMaksNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av MinMaks, MinMaksNr =" + minMaksNr,
                               ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        public int SaveBreakRestriction(BreakRestrictionsCargo cargo)
        {
            return SaveBreakRestriction(cargo, null);
        }

        internal static int SaveBreakRestriction(BreakRestrictionsCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            int retval;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                if (GrunndataSqlDb.CheckIfBreakRestrictionNameExist(cargo.PauseRegelNr, cargo.PauseRegelNavn, t))
                {
                    throw new ConstraintException("Error: Break restriction name=" + cargo.PauseRegelNavn +
                                                     "  already exist. Id=" + cargo.PauseRegelNr + " not saved.");
                }
                if (cargo.IsNew)
                {
                    cargo.PauseRegelNr = GetNextAvailableBreakRestrictionId(t);
                    // Same guard as for rounding rules: a freshly assigned id that is already
                    // present is refused.
                    if (ListBreakRestrictions(t).FinnesId(cargo.PauseRegelNr))
                    {
                        throw new ConstraintException("Error: Break Restriction Id=" + cargo.PauseRegelNr +
                                                         "  already exist. Id=" + cargo.PauseRegelNr + " not saved.");
                    }
                    GrunndataSqlDb.NewBreakRestriction(cargo, t);
                    retval = cargo.PauseRegelNr;
                }
                else
                {
                    GrunndataSqlDb.UpdateBreakRestriction(cargo, t);
                    retval = cargo.PauseRegelNr;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(
                    "En feil oppsto ved lagring  av Pauseregel, Pauseregel Nr =" + cargo.PauseRegelNr, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        public int SaveMinMaks(MinMaksCargo c)
        {
            return SaveMinMaks(c, null);
        }

        internal static int SaveMinMaks(MinMaksCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, transaction);
            int retval;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The name is checked against other min/max rules. The current id is passed so
                // that a rule being updated is not compared with itself.
                if (GrunndataSqlDb.CheckIfMinMaksNameExist(c.MinMaksNr, c.MinMaksNavn, t))
                {
                    throw new ConstraintException("Error: MinMax name=" + c.MinMaksNavn +
                                                     "  already exist. Id=" + c.MinMaksNr + " not saved.");
                }
                if (c.IsNew)
                {
                    // The assigned id is written back onto the cargo object and returned to the
                    // caller.
                    c.MinMaksNr = GetNextAvailableMinMaksId(t);
                    if (ListMinMaks(t).FinnesId(c.MinMaksNr))
                    {
                        throw new ConstraintException("Error: MinMax Id=" + c.MinMaksNr +
                                                         "  already exist. Id=" + c.MinMaksNr + " not saved.");
                    }
                    GrunndataSqlDb.NewMinMaks(c, t);
                    retval = c.MinMaksNr;
                }
                else
                {
                    GrunndataSqlDb.UpdateMinMaks(c, t);
                    retval = c.MinMaksNr;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(
                    "En feil oppsto ved lagring  av MinMaks, MinMaksNr =" + c.MinMaksNr, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        public int DeleteBreakRestriction(int restrictionNr)
        {
            return DeleteBreakRestriction(restrictionNr, null);
        }

        internal static int DeleteBreakRestriction(int restrictionNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(restrictionNr, transaction);
            int retval;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A break rule that is still in use is refused with an exception rather than
                // deleted.
                if (GrunndataSqlDb.CheckIfBreakRestrictionIsInUse(restrictionNr, t))
                {
                    throw new ConstraintException("Error: Break restriction Id=" + restrictionNr +
                                                     "  is in use and can not be removed.");
                }
                retval = GrunndataSqlDb.DeleteBreakRestriction(restrictionNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av Pauseregel, Pauseregel Nr =" + restrictionNr,
                               ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        public int DeleteMinMaks(int minMaksNr)
        {
            return DeleteMinMaks(minMaksNr, null);
        }

        internal static int DeleteMinMaks(int minMaksNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(minMaksNr, transaction);
            int retval;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A min/max rule that is still in use is refused with an exception rather than
                // deleted.
                if (GrunndataSqlDb.CheckIfMinMaksIsInUse(minMaksNr, t))
                {
                    throw new ConstraintException("Error: MinMax  Id=" + minMaksNr +
                                                     "  is in use and can not be removed.");
                }
                retval = GrunndataSqlDb.DeleteMinMaks(minMaksNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av MinMaks, MinMaksNr =" + minMaksNr,
                               ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        public int GetNextAvailableBreakRestrictionId()
        {
            return GetNextAvailableBreakRestrictionId(null);
        }

        internal static int GetNextAvailableBreakRestrictionId(ITransactionHelper transaction)
        {

            Log.TraceEntry(transaction);
            int retval;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retval = GrunndataSqlDb.GetNextAvailableBreakRestrictionId(t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        public int GetNextAvailableMinMaksId()
        {
            return GetNextAvailableMinMaksId(null);
        }

        internal static int GetNextAvailableMinMaksId(ITransactionHelper transaction)
        {

            Log.TraceEntry(transaction);
            int retval;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retval = GrunndataSqlDb.GetNextAvailableMinMaksId(t);
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        /// <summary>
        /// Henter en  GeneriskIdOgCargoListe av alle Hellidagsprofilene
        /// </summary>
        /// <returns>En  GeneriskIdOgCargoListe av Hellidagsprofilene.</returns>
        public GeneriskIdOgCargoListe<int, HellidagsprofilCargo> ListHellidagsprofil()
        {
            return ListHellidagsprofil(null);
        }

        /// <summary>
        /// Henter en  GeneriskIdOgCargoListe av alle Hellidagsprofilene
        /// </summary>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Denne må sluttføres av den som sender den inn.</param>
        /// <returns>En  GeneriskIdOgCargoListe av Hellidagsprofilene.</returns>
        internal GeneriskIdOgCargoListe<int, HellidagsprofilCargo> ListHellidagsprofil(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgCargoListe<int, HellidagsprofilCargo> retval;

            try
            {
                retval = GrunndataSqlDb.ListHellidagsprofil(t);
                //henter alle listene også
                foreach (var hellidagsprofil in retval)
                {
                    // Each profile's holiday rows are loaded in a separate query, one per profile.
                    // The profile is then marked unchanged, so loading the list does not count as
                    // an edit.
                    hellidagsprofil.KalHellidagsListe = GrunndataSqlDb.ListKalHellidagsprofil(hellidagsprofil.HellProfilNr, t);
                    hellidagsprofil.IsChanged = false;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Hellidagsprofil", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        /// <summary>
        /// Henter en liste av KalHellidagsprofilCargo som hører til aktuell hellidagsprofil
        /// </summary>
        /// <param name="hellidagsprofilId">Hellidagsprofil id</param>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Registreringene invalideres automatisk når transaksjonen sluttføres.</param>
        internal static RelationCargoList<KalHellidagsprofilCargo> ListKalHellidagsprofil(int hellidagsprofilId, ITransactionHelper transaction)
        {
            Log.TraceEntry(hellidagsprofilId, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            RelationCargoList<KalHellidagsprofilCargo> retval;

            try
            {
                retval = GrunndataSqlDb.ListKalHellidagsprofil(hellidagsprofilId, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av BrukerGruppeFunksjon", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(retval);

            return retval;
        }

        /// <summary>
        /// Henter alle tilgjengelige hellidagsskiftprofiler, etter hellidagsprofil
        /// </summary>
        public Dictionary<int, List<KalHellidagsprofilSkiftCargo>> ListHolidayShiftProfiles()
        {
            return ListHolidayShiftProfiles(null);
        }

        internal Dictionary<int, List<KalHellidagsprofilSkiftCargo>> ListHolidayShiftProfiles(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The profiles are grouped by holiday profile number. Each key maps to that
                // profile's shift rows.
                var dict = GrunndataSqlDb.ListHolidayShiftProfiles(t);

                // TraceExit is called inside the try block, before finally releases a local
                // transaction.
                Log.TraceExit(dict);
                return dict;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing holiday shift profiles", ex);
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
        /// Henter alle tilgjengelige hellidagsprofiler, etter profil
        /// </summary>
        public Dictionary<int, List<KalHellidagsprofilCargo>> ListHolidayProfiles()
        {
            return ListHolidayProfiles(null);
        }

        internal Dictionary<int, List<KalHellidagsprofilCargo>> ListHolidayProfiles(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var dict = GrunndataSqlDb.ListHolidayProfiles(t);

                Log.TraceExit(dict);
                return dict;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing holiday profiles", ex);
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
        /// Lagrer en Hellidagsprofil til databasen.
        /// </summary>
        /// <param name="c">Den Hellidagsprofil som skal lagres</param>
        public void LagreHellidagsprofil(HellidagsprofilCargo c)
        {
            LagreHellidagsprofil(c, null);
        }

        /// <summary>
        /// Lagrer en Hellidagsprofil til databasen.
        /// </summary>
        /// <param name="c">Den Hellidagsprofil som skal lagres</param>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Denne må sluttføres av den som sender den inn.</param>
        internal void LagreHellidagsprofil(HellidagsprofilCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                if (GrunndataSqlDb.CheckIfHellidagsprofilNameExist(c.HellProfilNr, c.HellProfilNavn, t))
                {
                    throw new ConstraintException("Error: Hellidagsprofil name=" + c.HellProfilNavn +
                                                     "  already exist. HellidagsprofilNr=" + c.HellProfilNr + " not saved.");
                }
                // The duplicate check runs before the profile gets a new number or is written. A
                // rejected list therefore leaves the database untouched.
                Dictionary<string, KalHellidagsprofilCargo> dict = new Dictionary<string, KalHellidagsprofilCargo>();
                foreach (var item in c.KalHellidagsListe)
                {
                    // Two rows with the same holiday type and the same clock time (hour and
                    // minute) count as duplicates. The date part and any seconds are ignored, so
                    // 07:30:00 and 07:30:45 on different days clash. The first duplicate found
                    // aborts the whole save before anything is written.
                    var key = item.HellTyperType.ToString() + "_" + item.KalHellTid.ToString("HH:mm");
                    if (!dict.ContainsKey(key))
                    {
                        dict.Add(key, item);
                    }
                    else
                    {
                        // The resource name lets the client show a translated message about the
                        // duplicate holiday type.
                        WinTidApplicationException oEx = new ValidationException("Duplicate rows");
                        oEx.ResourceName = "HolidayTypeNameAlreadyInUse";
                        throw oEx;
                    }
                }

                if (c.IsNew)
                {
                    // The new number is read inside the same transaction as the insert that
                    // follows. The check against the full list then guards against a number that
                    // is already taken.
                    c.HellProfilNr = GrunndataSqlDb.GetNextAvailableHellidagsprofilNr(t);
                    // Within a shared transaction this reloads every profile together with its
                    // holiday rows. It also clears their changed flags, which has a cost on large
                    // data sets.
                    if (ListHellidagsprofil(t).FinnesId(c.HellProfilNr))
                    {
                        throw new ConstraintException("Error: Hellidagsprofil Id=" + c.HellProfilNr +
                                                         "  already exist. Id=" + c.HellProfilNr + " not saved.");
                    }
                    GrunndataSqlDb.NyHellidagsprofil(c, t);
                    // The rows are written only after the profile row exists, using the newly
                    // assigned number.
                    LagreKalHellidagsprofilList(c.KalHellidagsListe, c.HellProfilNr, t);
                }
                else
                {
                    GrunndataSqlDb.EndreHellidagsprofil(c, t);
                    // An update rewrites all of the profile's holiday rows, under the rule in
                    // LagreKalHellidagsprofilList.
                    LagreKalHellidagsprofilList(c.KalHellidagsListe, c.HellProfilNr, t);
                }
            }
            catch
            {
                if (transaction == null)
                    t.Abort();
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
        /// Lagrer en liste med hellidags profiler til databasen.
        /// </summary>
        /// <param name="relationCargoList">Listen med hellidags profiler som skal lagres</param>
        /// <param name="hellidagsProfilNr">Den Hellidagsprofilen som listen hører til</param>
        /// <param name="transaction">For å kunne kjøre som en del av en større operasjon. Denne må sluttføres av den som sender den inn.</param>
        internal void LagreKalHellidagsprofilList(RelationCargoList<KalHellidagsprofilCargo> relationCargoList, int hellidagsProfilNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(relationCargoList, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A list that is new and empty is left alone, so the rows already stored for the
                // profile are kept. An existing list, even an empty one, clears all stored rows
                // first and then writes what it holds. Emptying a profile therefore needs a list
                // that is not flagged as new.
                if (!relationCargoList.IsNew || relationCargoList.Count > 0)
                {
                    GrunndataSqlDb.SlettKalHellidags(hellidagsProfilNr, t);
                    foreach (var kalHellidagsprofilCargo in relationCargoList)
                    {
                        // Every row is stamped with the owning profile number. This matters for a
                        // new profile, whose number was only assigned just before this call.
                        kalHellidagsprofilCargo.HellProfilNr = hellidagsProfilNr;

                        // int.MinValue serves as "not set" here. In that case the row takes
                        // SkjemaNr as its SkjemaNrProd before it is inserted.
                        if (kalHellidagsprofilCargo.SkjemaNrProd == int.MinValue)
                        {
                            kalHellidagsprofilCargo.SkjemaNrProd = kalHellidagsprofilCargo.SkjemaNr;
                        }

                        GrunndataSqlDb.NyKalHellidags(kalHellidagsprofilCargo, t);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av KalHellidagsprofilList", ex);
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
    }
}
