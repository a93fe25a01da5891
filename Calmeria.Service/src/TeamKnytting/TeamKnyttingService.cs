/*
 * Exposes reads, saves and deletes of shifts and team assignments over TeamKnyttingSqlDB, mostly
 * as pairs of a public overload passing a null transaction and an internal overload taking an
 * ITransactionHelper. An internal overload gets its transaction from
 * DataHelper.GetTransactionObject and, only when given none, aborts it on failure and finalizes it
 * afterwards, so calls that hand on one object share a unit of work. Batch saves walk a tracked
 * list's changed, new and deleted entries through the single-item overloads. Saving team
 * assignments checks the list against itself, then against stored assignments via
 * ValiderTeamknyttingListe, and may delete or report the stored ones that overlap.
 */
using System;
using System.Collections.Generic;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using log4net;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.TeamKnytting;
using Calmeria.DataAccess.TeamKnytting;

namespace Calmeria.Service.TeamKnytting
{
    /// <summary>
    /// Holds no state apart from the shared logger, and every operation creates a new
    /// TeamKnyttingSqlDB for its own call.
    /// </summary>
    public class TeamKnyttingService : AbstractService
    {
        /// <summary>
        /// Static trace logger shared by every instance and by the static overloads; the methods
        /// bracket their work with TraceEntry and TraceExit calls on it.
        /// </summary>
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof (TeamKnyttingService));

        /// <summary>
        /// The constructor only traces entry and exit, so instances are interchangeable and the
        /// static overloads need none.
        /// </summary>
        public TeamKnyttingService()
        {
            _log.TraceEntry();

            _log.TraceExit();
        }

        #region Consumer Methods
        /// <summary>
        /// Reads one team assignment by id in a transaction of its own, through the internal
        /// overload with a null transaction.
        /// </summary>
        public TeamKnyttingCargo HentTeamKnytting(int TeamKnyttingId)
        {
            return HentTeamKnytting(TeamKnyttingId, null);
        }

        /// <summary>
        /// Shows the transaction pattern the internal overloads here follow: pass an existing
        /// ITransactionHelper to join the caller's unit of work, or null to let this method own the
        /// object that DataHelper returns.
        /// </summary>
        internal static TeamKnyttingCargo HentTeamKnytting(int TeamKnyttingId, ITransactionHelper transaction)
        {
            _log.TraceEntry(TeamKnyttingId, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);

            TeamKnyttingCargo item;

            try
            {
                item = new TeamKnyttingSqlDB().HentTeamKnytting(TeamKnyttingId, trans);
            }
            catch
            {
                // Only an owned transaction is aborted; a caller's transaction is left for the
                // caller to abort, and the exception is rethrown unchanged either way.
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                // Runs on success and on failure, so an owned transaction is finalized in both
                // cases, after Abort when the read failed, while a shared one stays open for the
                // caller's later steps.
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(item);
            return item;
        }

        /// <summary>
        /// Reads one shift by id in a transaction of its own.
        /// </summary>
        public SkiftCargo HentSkift(int SkiftId)
        {
            return HentSkift(SkiftId, null);
        }

        /// <summary>
        /// Same ownership rules as the team-assignment read: it aborts and finalizes only when no
        /// transaction is passed in.
        /// </summary>
        internal static SkiftCargo HentSkift(int SkiftId, ITransactionHelper transaction)
        {
            _log.TraceEntry(SkiftId, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);

            SkiftCargo item;

            try
            {
                item = new TeamKnyttingSqlDB().HentSkift(SkiftId, trans);
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(item);
            return item;
        }


        /// <summary>
        /// Lists team assignments for a date range within one team setup, in a transaction of its
        /// own.
        /// </summary>
        public GeneriskIdOgCargoListe<int, TeamKnyttingCargo> ListTeamKnytting(DateTime fraDato, DateTime tilDato, int teamSetupId)
        {
            return ListTeamKnytting(fraDato, tilDato, teamSetupId, null);
        }

        /// <summary>
        /// Passes the range and setup id straight to TeamKnyttingSqlDB.ListTeamKnytting;
        /// ValiderTeamknyttingListe reuses the same query with a widened range.
        /// </summary>
        internal static GeneriskIdOgCargoListe<int, TeamKnyttingCargo> ListTeamKnytting(DateTime fraDato, DateTime tilDato, int teamSetupId, ITransactionHelper transaction)
        {
            _log.TraceEntry(fraDato, tilDato, teamSetupId, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgCargoListe<int, TeamKnyttingCargo> list;

            try
            {
                list = new TeamKnyttingSqlDB().ListTeamKnytting(fraDato, tilDato, teamSetupId, trans);
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(list);
            return list;
        }


        /// <summary>
        /// Persists every tracked change in a shift list within one transaction.
        /// </summary>
        public void LagreSkift(GeneriskIdOgCargoListe<int, SkiftCargo> skift)
        {
            LagreSkift(skift, null);
        }

        /// <summary>
        /// The three sublists are taken before the try block, then written in the order changed,
        /// new, deleted. Each step passes trans on, so the single-shift saves and SlettSkift
        /// neither abort nor finalize it; a failure in any step, including a delete refused because
        /// the shift is in use, aborts the whole batch when this method owns the transaction.
        /// </summary>
        internal void LagreSkift(GeneriskIdOgCargoListe<int, SkiftCargo> skift, ITransactionHelper transaction)
        {
            _log.TraceEntry(skift, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);

            var endreteSkift = skift.ListEndrede();
            var nyttSkift = skift.ListNye();
            var slettetSkift = skift.ListSlettede();

            try
            {
                foreach (var kvPair in endreteSkift)
                {
                    LagreSkift(kvPair.Value, trans);
                }
                foreach (var ts in nyttSkift)
                {
                    LagreSkift(ts, trans);
                }
                foreach (var kvPair in slettetSkift)
                {
                    // Deletes by the SkiftId of the tracked entry, so the in-use checks in
                    // SlettSkift apply to every shift removed from the list.
                    SlettSkift(kvPair.Value.SkiftId, trans);
                }
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Saves one shift in its own transaction and returns its id.
        /// </summary>
        public int SaveShift(SkiftCargo skift)
        {
            return LagreSkift(skift, null);
        }

        /// <summary>
        /// Chooses update or insert from the id, with no validation of the shift's contents.
        /// </summary>
        internal static int LagreSkift(SkiftCargo skift, ITransactionHelper transaction)
        {
            _log.TraceEntry(skift, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            int id;

            try
            {
                var db = new TeamKnyttingSqlDB();
                // A SkiftId above zero updates the stored row and returns that same id; zero or a
                // negative id inserts and returns the id from NySkift. For example, a cargo with
                // SkiftId 0 goes to NySkift, and one with SkiftId 12 goes to EndreSkift and
                // returns 12.
                if (skift.SkiftId > 0)
                {
                    db.EndreSkift(skift, trans);
                    id = skift.SkiftId;
                }
                else
                {
                    id = db.NySkift(skift, trans);
                }
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(id);
            return id;
        }

        /// <summary>
        /// Saves a tracked list of team assignments without overwriting, so any overlap with stored
        /// assignments stops the save.
        /// </summary>
        public Dictionary<int, TeamKnyttingCargo> LagreTeamKnytting(GeneriskIdOgCargoListe<int, TeamKnyttingCargo> teamKnytting, int teamSetupId)
        {
            return LagreTeamKnytting(teamKnytting, false, teamSetupId, null);
        }

        /// <summary>
        /// Lets the caller choose whether stored assignments that overlap the list are deleted
        /// (overskriv true) or only reported.
        /// </summary>
        public Dictionary<int, TeamKnyttingCargo> LagreTeamKnytting(GeneriskIdOgCargoListe<int, TeamKnyttingCargo> teamKnytting, bool overskriv, int teamSetupId)
        {
            return LagreTeamKnytting(teamKnytting, overskriv, teamSetupId, null);
        }

        /// <summary>
        /// Returns the stored assignments that blocked the save when overskriv is false, the ones
        /// deleted when it is true, and an empty dictionary when nothing overlapped. Without
        /// overwrite a non-empty result means nothing was written, yet the method returns normally
        /// and finalizes its transaction, so callers must check the count.
        /// </summary>
        internal Dictionary<int, TeamKnyttingCargo> LagreTeamKnytting(GeneriskIdOgCargoListe<int, TeamKnyttingCargo> teamKnytting, bool overskriv, int teamSetupId, ITransactionHelper transaction)
        {
            _log.TraceEntry(teamKnytting, teamSetupId, transaction);
            Dictionary<int, TeamKnyttingCargo> returner;
            var trans = DataHelper.GetTransactionObject(transaction);

            var endreteTeamKnytter = teamKnytting.ListEndrede();
            var nyeTeamKnytter = teamKnytting.ListNye();
            var slettedeTeamKnytter = teamKnytting.ListSlettede();

            try
            {
#region Validering av listen av nye teamknyttinger
                {
                    // First check within the incoming list alone: copy, sort by process, date and
                    // start time, then compare each entry with the one directly before it. Entries
                    // on different processes are never compared. A failed ValiderMotForrige throws
                    // ArgumentException before any database write, and the catch below aborts an
                    // owned transaction.
                    List<TeamKnyttingCargo> sortertListe = new List<TeamKnyttingCargo>();
                    foreach (var tc in teamKnytting)
                    {
                        sortertListe.Add(tc);
                    }
                    sortertListe.Sort((tc1, tc2) =>
                                          {
                                              if (tc1.ProssesNr != tc2.ProssesNr)
                                              {
                                                  return tc1.ProssesNr.CompareTo(tc2.ProssesNr);
                                              }
                                              else
                                              {
                                                  if (tc1.Dato != tc2.Dato)
                                                  {
                                                      return tc1.Dato.CompareTo(tc2.Dato);
                                                  }
                                                  else
                                                  {
                                                      return tc1.SkiftFraKL.CompareTo(tc2.SkiftFraKL);
                                                  }
                                              }
                                          });

                    TeamKnyttingCargo forrige = null;
                    foreach (var tc in sortertListe)
                    {
                        if (forrige != null)
                        {
                            if (forrige.ProssesNr == tc.ProssesNr && !tc.ValiderMotForrige(forrige))
                            {
                                // The message embeds the string form of both entries so the
                                // clashing pair can be identified from the log and the exception.
                                var ex = new ArgumentException(String.Format("To av teamknytningene i teamKnytting validerer ikke mot hverandre:\n{0}\n{1}", AnyToString.GetStringRepresentation2(forrige), AnyToString.GetStringRepresentation2(tc)));
                                _log.TraceThrow(ex);
                                throw ex;
                            }
                        }
                        forrige = tc;
                    }
                }
                #endregion

                // The check against the database runs in the same transaction, so deletes made
                // below and the later saves commit or roll back together. Its result can also hold
                // entries of the incoming list itself, not only stored ones.
                var overlappendeTeamKnytter = ValiderTeamknyttingListe(teamKnytting, teamSetupId, trans);
                if (overlappendeTeamKnytter.Count > 0)
                {
#region Sletter overlappende teamknyttinger om de eksisterer i basen og ikke er med i den nye listen av teamknyttinger.
                    if (overskriv)
                    {
                        returner = new Dictionary<int, TeamKnyttingCargo>();
                        foreach (var overlapp in overlappendeTeamKnytter)
                        {
                            // Overlapping entries whose id is in the incoming list are neither
                            // deleted nor returned, since the incoming version is about to be
                            // saved; only stored assignments outside the list are removed and
                            // collected for the caller.
                            if (!teamKnytting.FinnesId(overlapp.Key))
                            {
                                if (_log.IsDebugEnabled)
                                {
                                    _log.Debug("Sletter en teamknytting som eksisterer i basen og som overlapper med teamknytting sendt inn til LagreTeamKnytting():");
                                    _log.Debug(AnyToString.GetStringRepresentation2(overlapp.Value));
                                }
                                SlettTeamKnytting(overlapp.Key, trans);
                                returner.Add(overlapp.Key, overlapp.Value);
                            }
                        }
                    }
                    #endregion
                    else
                    {
                        // Without overwrite the full overlap set is handed back and the write step
                        // below is skipped.
                        returner = overlappendeTeamKnytter;
                    }
                }
                else
                {
                    returner = new Dictionary<int, TeamKnyttingCargo>();
                }

                // Writes happen only when overwriting or when nothing overlapped. Deletions run
                // first, then updates, then inserts, each passing trans so the single-item
                // overloads stay inside this transaction.
                if (overskriv || overlappendeTeamKnytter.Count == 0)
                {
                    foreach (var kvPair in slettedeTeamKnytter)
                    {
                        SlettTeamKnytting(kvPair.Value.TeamKnyttingId, trans);
                    }
                    foreach (var kvPair in endreteTeamKnytter)
                    {
                        LagreTeamKnytting(kvPair.Value, trans);
                    }
                    foreach (var tc in nyeTeamKnytter)
                    {
                        LagreTeamKnytting(tc, trans);
                    }
                }
            }
            catch (Exception)
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            return returner;
        }

        /// <summary>
        /// Saves one team assignment in its own transaction and returns its id, with no overlap
        /// checks.
        /// </summary>
        public int SaveTeamConnection(TeamKnyttingCargo teamKnytting)
        {
            return LagreTeamKnytting(teamKnytting, null);
        }

        /// <summary>
        /// Same insert-or-update rule as the shift save: a TeamKnyttingId above zero updates and
        /// returns that id, otherwise NyTeamKnytting inserts and supplies the new id. Unlike the
        /// list save, no validation runs here.
        /// </summary>
        internal static int LagreTeamKnytting(TeamKnyttingCargo teamKnytting, ITransactionHelper transaction)
        {
            _log.TraceEntry(teamKnytting, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            int id;

            try
            {
                var db = new TeamKnyttingSqlDB();
                if (teamKnytting.TeamKnyttingId > 0)
                {
                    db.EndreTeamKnytting(teamKnytting, trans);
                    id = teamKnytting.TeamKnyttingId;
                }
                else
                {
                    id = db.NyTeamKnytting(teamKnytting, trans);
                }
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(id);
            return id;
        }


        /// <summary>
        /// Deletes one shift in its own transaction.
        /// </summary>
        public int SlettSkift(int SkiftId)
        {
            return SlettSkift(SkiftId, null);
        }

        /// <summary>
        /// Refuses the delete when the shift is referenced, checking first through OppsettService
        /// with the type name "Skift" and then through ErSkiftiBruk. Either hit throws
        /// CouldNotDeleteDataException, which the catch below treats like any other failure. The
        /// return value is whatever TeamKnyttingSqlDB.SlettSkift returns.
        /// </summary>
        internal static int SlettSkift(int SkiftId, ITransactionHelper transaction)
        {
            _log.TraceEntry(SkiftId, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            int id;

            try
            {
                var oppsettService = new OppsettService();
                if (oppsettService.SjekkOmIdErBruktAvGeneriskOppsett(SkiftId, "Skift", trans))
                {
                    throw new CouldNotDeleteDataException("Klarte ikke slette Skift fordi det er i bruk. SkiftId = " + SkiftId);
                }

                var db = new TeamKnyttingSqlDB();
                if (db.ErSkiftiBruk(SkiftId, trans))
                {
                    throw new CouldNotDeleteDataException("Klarte ikke slette Skift fordi det er i bruk. SkiftId = " + SkiftId);
                }

                id = db.SlettSkift(SkiftId, trans);
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(id);
            return id;
        }

        /// <summary>
        /// Deletes one team assignment in its own transaction.
        /// </summary>
        public int SlettTeamKnytting(int TeamKnyttingId)
        {
            return SlettTeamKnytting(TeamKnyttingId, null);
        }

        /// <summary>
        /// Unlike the shift delete, no in-use check runs before the row is removed;
        /// LagreTeamKnytting uses this for both tracked deletions and overwritten overlaps.
        /// </summary>
        internal static int SlettTeamKnytting(int TeamKnyttingId, ITransactionHelper transaction)
        {
            _log.TraceEntry(TeamKnyttingId, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            int id;

            try
            {
                id = new TeamKnyttingSqlDB().SlettTeamKnytting(TeamKnyttingId, trans);
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(id);
            return id;
        }

        /// <summary>
        /// Lists all shifts in a transaction of its own.
        /// </summary>
        public GeneriskIdOgCargoListe<int, SkiftCargo> ListSkift()
        {
            return ListSkift(null);
        }

        /// <summary>
        /// No filter is applied; the list comes as is from TeamKnyttingSqlDB.ListSkift.
        /// </summary>
        internal static GeneriskIdOgCargoListe<int, SkiftCargo> ListSkift(ITransactionHelper transaction)
        {
            _log.TraceEntry(transaction);
            var trans = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgCargoListe<int, SkiftCargo> list;

            try
            {
                list = new TeamKnyttingSqlDB().ListSkift(trans);
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Merk at denne metoden henter teamknyttinger selv om de er før datoen man har sendt inn.
        /// Denne metoden returnerer alle teamknyttinger som inneholder skiftstart etter den gitte dato.
        /// </summary>
        public GeneriskIdOgCargoListe<int, TeamKnyttingCargo> HentLBSSkiftInfo(DateTime dato)
        {
            return HentLBSSkiftInfo(dato, null);
        }

        /// <summary>
        /// Passes dato unchanged to ListTeamKnyttingFraDatoSkiftStart, so its time of day is part
        /// of the query value.
        /// </summary>
        internal static GeneriskIdOgCargoListe<int, TeamKnyttingCargo> HentLBSSkiftInfo(DateTime dato, ITransactionHelper transaction)
        {
            _log.TraceEntry(dato, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            var list = new GeneriskIdOgCargoListe<int, TeamKnyttingCargo>();

            try
            {
                list = new TeamKnyttingSqlDB().ListTeamKnyttingFraDatoSkiftStart(dato, trans);
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Passes the process number and the given start date to
        /// TeamKnyttingSqlDB.HentForrigeTeamKnytning in a transaction of its own.
        /// </summary>
        public TeamKnyttingCargo HentForrigeTeamKnytning(string prosessNr, DateTime nesteSkiftStartDato)
        {
            return HentForrigeTeamKnytning(prosessNr, nesteSkiftStartDato, null);
        }

        /// <summary>
        /// On failure it aborts an owned transaction, logs the exception through TraceCatch and
        /// rethrows it.
        /// </summary>
        internal TeamKnyttingCargo HentForrigeTeamKnytning(string prosessNr, DateTime nesteSkiftStartDato, ITransactionHelper transaction)
        {
            _log.TraceEntry(prosessNr, nesteSkiftStartDato, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            TeamKnyttingCargo teamKnyttingCargo;

            try
            {
                teamKnyttingCargo = new TeamKnyttingSqlDB().HentForrigeTeamKnytning(prosessNr, nesteSkiftStartDato, trans);
            }
            catch (Exception ex)
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                _log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(teamKnyttingCargo);
            return teamKnyttingCargo;
        }

        /// <summary>
        /// Finds the team number on a process at a given moment, or null when no fetched assignment
        /// covers it.
        /// </summary>
        public string HentTeamFraDatoProssesNr(DateTime dato, string ProssesNr)
        {
            return HentTeamFraDatoProssesNr(dato, ProssesNr, null);
        }

        internal static string HentTeamFraDatoProssesNr(DateTime dato, string ProssesNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(dato, ProssesNr, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            string teamNr = null;

            try
            {
                // Candidates are fetched with dato.Date, the midnight of that day, while the full
                // dato is kept for the time test below.
                var teamKnyttingListe = new TeamKnyttingSqlDB().ListTeamKnyttingFraDatoProssesNr(dato.Date, ProssesNr, trans);
                foreach (var tk in teamKnyttingListe)
                {
                    // Start is Dato plus the SkiftFraKL hours and minutes; end is Dato plus
                    // SkiftTilDag days and the SkiftTilKl hours and minutes, with seconds ignored
                    // in both. For a Dato at midnight, SkiftFraKL 22:00, SkiftTilDag 1 and
                    // SkiftTilKl 06:00, the shift runs from 22:00 to 06:00 the next day.
                    var skiftStartTid = tk.Dato.AddHours(tk.SkiftFraKL.Hour).AddMinutes(tk.SkiftFraKL.Minute);
                    var skiftSluttTid = tk.Dato.AddDays(tk.SkiftTilDag).AddHours(tk.SkiftTilKl.Hour).AddMinutes(tk.SkiftTilKl.Minute);
                    // The interval is half-open: in that example 05:59 the next day matches but
                    // 06:00 does not, so back-to-back shifts never both claim the boundary minute.
                    // The first matching entry in query order wins.
                    if (dato >= skiftStartTid && dato < skiftSluttTid)
                    {
                        teamNr = tk.TeamNr;
                        break;
                    }
                }
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(teamNr);
            return teamNr;
        }

        #endregion Consumer Methods

        #region Private methods

        /// <summary>
        /// Validerer om teamknyttingene i listen overlapper med men teamknyttinger som allerede finnes. Dette gjelder både teamer i ulike
        /// posisjoner på prosesser og teamer i rotere-posisjonen.
        /// </summary>
        /// <param name="liste"></param>
        /// <param name="teamSetupId"></param>
        /// <returns>Listen av overlappende teamknyttinger som eksisterte fra før.</returns>
        public Dictionary<int, TeamKnyttingCargo> ValiderTeamknyttingListe(GeneriskIdOgCargoListe<int, TeamKnyttingCargo> liste, int teamSetupId)
        {
            // Public entry point for the overlap check, usable on its own before saving; it runs
            // in a transaction of its own.
            return ValiderTeamknyttingListe(liste, teamSetupId, null);
        }

        /// <summary>
        /// Returns, keyed by TeamKnyttingId, the entries of the merged incoming and stored list
        /// that were found in overlapping pairs on their process. An empty list returns at once,
        /// before any transaction is obtained.
        /// </summary>
        internal Dictionary<int, TeamKnyttingCargo> ValiderTeamknyttingListe(GeneriskIdOgCargoListe<int, TeamKnyttingCargo> liste, int teamSetupId, ITransactionHelper transaction)
        {
            _log.TraceEntry(liste, teamSetupId, transaction);
            if (liste.Count == 0)
            {
                return new Dictionary<int, TeamKnyttingCargo>();
            }

            var trans = DataHelper.GetTransactionObject(transaction);
            Dictionary<int, TeamKnyttingCargo> overlappendeTeamknytter = new Dictionary<int, TeamKnyttingCargo>();

            try
            {
                // Finner første dato og siste skiftslutt blant teamknyttingene i listen.
                DateTime firstDate = DateTime.MaxValue;
                // lastDate tracks the latest shift end, seconds included, not the latest Dato. For
                // entries dated on two consecutive days where the later one ends at 06:00 the day
                // after, the query range ends at that 06:00.
                DateTime lastDate = DateTime.MinValue;
                foreach (TeamKnyttingCargo teamKnytting in liste)
                {
                    if (teamKnytting.Dato < firstDate)
                    {
                        firstDate = teamKnytting.Dato;
                    }
                    DateTime skiftSluttKl = teamKnytting.Dato.AddDays(teamKnytting.SkiftTilDag).AddHours(teamKnytting.SkiftTilKl.Hour).AddMinutes(teamKnytting.SkiftTilKl.Minute).AddSeconds(teamKnytting.SkiftTilKl.Second);
                    if (skiftSluttKl > lastDate)
                    {
                        lastDate = skiftSluttKl;
                    }
                }
                // Vi finner dagen før for å få med rotere
                firstDate = firstDate.AddDays(-1);
                // Stored assignments in that window for the same team setup; this is the list
                // pruned below.
                var list = new TeamKnyttingSqlDB().ListTeamKnytting(firstDate, lastDate, teamSetupId, trans);

                // Fjerner alle endrede teamknyttinger fra listen hentet fra basen, siden de nye versjonene ligger i listen som sendes inn.
                foreach (var tk in liste)
                {
                    // Stored rows with a non-new id are dropped so the incoming version replaces
                    // them; otherwise an edited assignment would be compared with its own old
                    // version and reported as an overlap.
                    if (tk.IsNew == false)
                    {
                        list.Remove(tk.TeamKnyttingId);
                    }
                }
                // Fjerner også slettede teamknyttinger som ikke er nye.
                foreach (var kvPair in liste.ListSlettede())
                {
                    // Removing these by key means stored rows that are about to be deleted cannot
                    // block the save.
                    if (kvPair.Value.IsNew == false)
                    {
                        list.Remove(kvPair.Key);
                    }
                }
                // Lager ny liste med teamknyttingene fra listen og fra basen, og sorterer den.
                List<TeamKnyttingCargo> sortertListe = new List<TeamKnyttingCargo>();
                foreach (var tk in liste)
                {
                    sortertListe.Add(tk);
                }
                foreach (var tk in list)
                {
                    sortertListe.Add(tk);
                }
                // Ordering by process, then date, then start time lets each assignment be checked
                // below against the earlier one on the same process that ends latest, which is
                // enough to find every overlap.
                sortertListe.Sort((tc1, tc2) =>
                {
                    if (tc1.ProssesNr != tc2.ProssesNr)
                    {
                        return tc1.ProssesNr.CompareTo(tc2.ProssesNr);
                    }
                    else
                    {
                        if (tc1.Dato != tc2.Dato)
                        {
                            return tc1.Dato.CompareTo(tc2.Dato);
                        }
                        else
                        {
                            return tc1.SkiftFraKL.CompareTo(tc2.SkiftFraKL);
                        }
                    }
                });
                
                TeamKnyttingCargo forrige = null;
                foreach (var tc in sortertListe)
                {
                    if (forrige != null)
                    {
                        // Each assignment is tested against the earlier one on the same process
                        // that ends latest. Both members of a failing pair are recorded under their
                        // TeamKnyttingId. The ContainsKey guards let one assignment that clashes
                        // more than once be added only once.
                        if (forrige.ProssesNr == tc.ProssesNr && !tc.ValiderMotForrige(forrige)) // Hvis teamknyttingene har samme prosess så sjekker vi mot hverandre, og henter ut alle overlappene.
                        {
                            if (overlappendeTeamknytter.ContainsKey(forrige.TeamKnyttingId) == false)
                            {
                                overlappendeTeamknytter.Add(forrige.TeamKnyttingId, forrige);
                            }
                            if (overlappendeTeamknytter.ContainsKey(tc.TeamKnyttingId) == false)
                            {
                                overlappendeTeamknytter.Add(tc.TeamKnyttingId, tc);
                            }
                        }
                    }
                    // forrige moves on when the process changes or when tc ends strictly later; on
                    // equal ends the earlier entry is kept. For example, with A 06:00-18:00, B
                    // 08:00-10:00 and C 12:00-14:00 on one process and day, B and C are each
                    // tested against A, because B's 10:00 end does not pass A's 18:00.
                    if (forrige == null || forrige.ProssesNr != tc.ProssesNr || SkiftSlutt(tc) > SkiftSlutt(forrige))
                    {
                        forrige = tc;
                    }
                }
            }
            catch (Exception ex)
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                _log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(overlappendeTeamknytter);
            return overlappendeTeamknytter;
        }

        /// <summary>
        /// Henter teamknyttingene gjeldende på stemplingstidspunktet for den gitte prosessen
        /// </summary>
        /// <param name="stemplingsTidspunkt">Datoen ansatt stempler mot</param>
        /// <param name="prosessNr">Nummeret til prosessen ansatte stempler mot</param>
        /// <returns>Liste av teamknyttingene gjelende på stemplingstidspunktet</returns>
        public List<TeamKnyttingCargo> HentTeamKnytting(DateTime stemplingsTidspunkt, string prosessNr)
        {
            return HentTeamKnytting(stemplingsTidspunkt, prosessNr, null);
        }

        /// <summary>
        /// Delegates to HentTeamKnyttingByDate with the full timestamp and process number and
        /// returns its list as given.
        /// </summary>
        internal List<TeamKnyttingCargo> HentTeamKnytting(DateTime stemplingsTidspunkt, string prosessNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(stemplingsTidspunkt, prosessNr, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);

            List<TeamKnyttingCargo> teamknyttinger;
            try
            {
                teamknyttinger = new TeamKnyttingSqlDB().HentTeamKnyttingByDate(stemplingsTidspunkt, prosessNr, trans);
            }
            catch (Exception ex)
            {
                _log.TraceCatch(ex);
                if (transaction == null)
                {
                    trans.Abort();
                }
                _log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit(teamknyttinger);
            return teamknyttinger;
        }

        /// <summary>
        /// Removes the team assignments tied to one employee number via SlettAnsattTeamKnytting;
        /// only this internal overload exists, and a null transaction still makes it own one.
        /// </summary>
        internal void SlettAnsattTeamKnytting(long ansattNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(ansattNr, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);

            try
            {
                new TeamKnyttingSqlDB().SlettAnsattTeamKnytting(ansattNr, trans);
            }
            catch
            {
                if (transaction == null)
                {
                    trans.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            _log.TraceExit();
        }

        /// <summary>
        /// Computes the end of a shift the same way as the range loop in ValiderTeamknyttingListe,
        /// seconds included. A Dato at midnight with SkiftTilDag 1 and SkiftTilKl 06:30:00 gives
        /// 06:30:00 the next day; SkiftTilDag 0 keeps the end on the same day.
        /// </summary>
        private static DateTime SkiftSlutt(TeamKnyttingCargo tk)
        {
            return tk.Dato.AddDays(tk.SkiftTilDag).AddHours(tk.SkiftTilKl.Hour).AddMinutes(tk.SkiftTilKl.Minute).AddSeconds(tk.SkiftTilKl.Second);
        }
        #endregion Private methods

    }
}
