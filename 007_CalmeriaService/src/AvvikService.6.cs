using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Tid;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

namespace Calmeria.Service
{
    public partial class AvvikService : AbstractService
    {
        /// <summary>
        ///     Henter sykemelding eller permisjonsdata for en ansatt på en gitt dag.
        /// </summary>
        /// <param name="positionId">PositionsId til ansatt</param>
        /// <param name="date">Dato ansatt er syk eller har permisjon</param>
        /// <returns>AnsattAvvikCargo med informasjon om permisjon eller sykemelding.</returns>
        [DebuggerStepThrough]
        public AnsattAvvikCargo GetSickOrLeaveOfAbsenceOnDate(long positionId, DateTime date)
        {
            using (var transaction = new TransactionHelper())
            {
                return GetSickOrLeaveOfAbsenceOnDate(positionId, date, transaction);
            }
        }

        /// <summary>
        ///     Henter sykemelding eller permisjonsdata for en ansatt på en gitt dag.
        /// </summary>
        /// <param name="positionId">PositionsId til ansatt</param>
        /// <param name="date">Dato ansatt er syk eller har permisjon</param>
        /// <param name="transaction">Database transaksjon</param>
        /// <returns>AnsattAvvikCargo med informasjon om permisjon eller sykemelding.</returns>
        [Log]
        [DebuggerStepThrough]
        internal AnsattAvvikCargo GetSickOrLeaveOfAbsenceOnDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // The absence code decides which query runs. Any code other than leave or absence
            // returns null.
            var kode = GetSickOrLeaveOfAbsenceCodeOnDate(positionId, date, transaction);

            if (kode == FravaerKodeEnumCargo.Permisjon)
            {
                var permQuery = new AvvikByPermissionOnDayQuery(positionId, date);
                return permQuery.ProcessOne(transaction.GetTransaction());
            }
            else if (kode == FravaerKodeEnumCargo.Fravær)
            {
                var avvikQuery = new AvvikByFravaerOnDateQuery(date, positionId);
                return avvikQuery.ProcessOne(transaction.GetTransaction());
            }
            return null;
        }

        /// <summary>
        ///     Setter am_slutt til dagen før sykefraværet startet, eller til startdatoen hvis det begynte samme dag.
        /// </summary>
        /// <param name="positionId">PositionsId til ansatt</param>
        /// <param name="employeeToDate">Sykefraværets startdato, nåværende der am_slutt skal settes.</param>
        [DebuggerStepThrough]
        public void SetSickLeaveEndDate(long positionId, DateTime employeeToDate)
        {
            using (var transaction = new TransactionHelper())
            {
                SetSickLeaveEndDate(positionId, employeeToDate, transaction);
                transaction.CompleteTransaction();
            }
        }

        /// <summary>
        ///     Setter am_slutt til dagen før sykefraværet startet, eller til startdatoen hvis det begynte samme dag.
        /// </summary>
        /// <param name="positionId">PositionsId til ansatt</param>
        /// <param name="employeeToDate">Sykefraværets startdato, nåværende der am_slutt skal settes.</param>
        /// <param name="transaction">Transaksjonsobjektet.</param>
        [DebuggerStepThrough]
        internal void SetSickLeaveEndDate(long positionId, DateTime employeeToDate, ITransactionHelper transaction)
        {
            var todaysAvvikQuery = new AvvikByFravaerOnDateQuery(DateTime.Today, positionId);
            var todaysAvvik = todaysAvvikQuery.ProcessOne(transaction.GetTransaction());
            // Only a fully sick-listed absence found today is updated. Partial grades, or no
            // absence today, leave am_slutt as it is.
            if (todaysAvvik != null && todaysAvvik.Fravaersandel == SykemeldingsGrad.Helsykemeldt)
            {
                // The end date is the later of employeeToDate and yesterday. With today the 10th,
                // an employeeToDate of the 5th gives the 9th, and an employeeToDate of the 12th
                // gives the 12th. The date is never earlier than yesterday.
                var dateTwo = employeeToDate > DateTime.Today.AddDays(-1) ? employeeToDate : DateTime.Today.AddDays(-1);
                // The update keeps the grade read from today's absence. Fravaersandel is known to
                // be non-null here because it equalled Helsykemeldt.
                var updateQuery = new UpdateAnsattAvvikAmSluttQuery(positionId, todaysAvvik.Fravaersandel.Value, dateTwo);
                updateQuery.Process(transaction.GetTransaction());
            }
        }

        /// <summary>
        ///     Sjekker om det finnes overlappende sykemeldinger. Dersom dette er rullering, figurerer ikke den gamle sykemeldingen
        ///     i overlappet.
        /// </summary>
        /// <param name="editedCargo">Redigerte cargoen med oppdaterte verdier.</param>
        /// <param name="helper">Instans av klassen SickLeaveSaveHelper. Må inneholde innlogget ansatt form/filialkode, satsdatoer og reserverte koder.</param>
        /// <param name="originalCargo">Valgfri cargo med det opprinnelige avviket.</param>
        [DebuggerStepThrough]
        private void CheckSickLeaveCargoOverlap(AnsattAvvikCargo editedCargo, SickLeaveSaveHelper helper, AnsattAvvikCargo originalCargo = null)
        {
            using (var t = new TransactionHelper())
            {
                // A missing original becomes an empty cargo, so a new absence is compared against
                // no earlier version.
                var v = new SickLeaveSaveOverlappingValidator
                {
                    CargoFromDb = originalCargo ?? new AnsattAvvikCargo(),
                    EditedCargo = editedCargo,
                    Helper = helper
                };

                v.ValidateAndThrow();
                t.CompleteTransaction();
            }
        }

        [DebuggerStepThrough]
        private void SjekkOverlappendeAnsattAvvik(AnsattAvvikCargo aac, AnsattAvvikCargo aacGammelt, ITransactionHelper transaction)
        {
            AnsattAvvikCargo fastTimeanModus = SjekkFastTimeanModus(aac);
            AnsattAvvikCargo fastTimeanModusById = GetAnsattAvvikById(transaction, aac.Id);

            // Døgnet settes til tilsvarende avvik, verdi trengs ikke å hentes i fra GUI
            aac.AnsattAvvikDogn = AnsattAvvikDogn.Get(aac.FraDato);
            var request = new GetOverlappingQueryRequest(aac, new PaabegyntePerioderQuery());
            var response = request.Process(transaction.GetTransaction());
            // A night-shift absence that ends on or after the new start date counts as an overlap.
            // The only exception is when it is the same record, as happens when an absence is
            // edited.
            if (response.SisteFravaerEllerPermisjon != null && response.SisteFravaerEllerPermisjon.AnsattAvvikDogn == AnsattAvvikDogn.DOGN_Natt &&
                response.SisteFravaerEllerPermisjon.TilDato.Date >= aac.FraDato.Date)
            {
                if (aac.Id != response.SisteFravaerEllerPermisjon.Id)
                {
                    throw OverlappendeException.AvvikErOverlappendeException(response.SisteFravaerEllerPermisjon, "avviket");
                }
            }

            var filter = new AnsattAvvikFilter(aac.PositionsId)
            {
                FromDate = aac.FraDato,
                ToDate = aac.TilDato
            };
            var typeFilter = new[]
            {
                AvvikType.Avviksgrunn,
                AvvikType.Sykemelding,
                AvvikType.Permisjon,
                AvvikType.Egenmelding
            };
            var avvikliste = new AnsattAvvikQuery(filter).ProcessAnsattAvvikGetList(transaction.GetTransaction());
            if (avvikliste != null)
            {
                // Only these four types take part in the overlap check. Other absence types in the
                // period are ignored.
                avvikliste = avvikliste.Where(x => typeFilter.Contains(x.AvvikType)).ToArray();

                if (aac.Granskningslogg != null)
                {
                    if (avvikliste?.Count() == 0)
                    {
                        foreach (var avvik in avvikliste)
                        {
                            if (aac.Id != avvik.Id)
                            {
                                // An entry on the same date as the fixed-hour mode record is
                                // skipped. This applies only when the derived and the stored
                                // fixed-hour records have equal dates.
                                if (fastTimeanModus != null && fastTimeanModusById != null &&
                                    fastTimeanModus.AnsattAvvikDato == fastTimeanModusById.AnsattAvvikDato &&
                                    avvik.AnsattAvvikDato.Date == fastTimeanModus.AnsattAvvikDato.Date &&
                                    avvik.AnsattAvvikDato.Date == fastTimeanModusById.AnsattAvvikDato.Date)
                                {
                                    continue;
                                }
                                if (avvik != null)
                                {
                                    if (avvik.AvvikType == AvvikType.Avviksgrunn)
                                    {
                                        if (avvik.FraDato == avvik.TilDato)
                                        {
                                            // A single-day avviksgrunn is let through in either of
                                            // two cases. One is when the edited absence lies on
                                            // the fixed-hour date. The other is when the old
                                            // version started that day and both absences count
                                            // toward absence. Any other single-day avviksgrunn is
                                            // an overlap.
                                            if ((fastTimeanModus != null && aac.AnsattAvvikDato == fastTimeanModus.AnsattAvvikDato) || aacGammelt != null && aacGammelt.AnsattAvvikDato == avvik.FraDato && aac.FravarBeregnes && avvik.FravarBeregnes)
                                            {
                                                continue;
                                            }
                                            throw OverlappendeException.AvvikErOverlappendeException(avvik);
                                        }
                                    }
                                    else
                                    {
                                        // A night-shift absence is checked only when it ends on
                                        // the new start day, since its night part reaches into
                                        // that day.
                                        if (avvik.AnsattAvvikDogn == AnsattAvvikDogn.DOGN_Natt)
                                        {
                                            if (avvik.TilDato.Date == aac.FraDato.Date)
                                            {
                                                KontrollerNyereAvvik(avvik, aac);
                                            }
                                        }
                                        else if (avvik.AnsattAvvikDogn == AnsattAvvikDogn.DOGN)
                                        {
                                            KontrollerNyereAvvik(avvik, aac);
                                            KontrollerNyereDatoer(avvik, aac);
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else if (fastTimeanModus == null)
                    {
                        var query = new AvvikByIdQuery(aac.Id)
                        {
                            IncludeKlasse = true,
                            Include = { Documents = true }
                        };
                        var originalAvvik = query.ProcessOne(transaction.GetTransaction());
                        // The type is converted by name into AnsattAvvikType. Enum.Parse throws
                        // ArgumentException if that name does not exist there.
                        var avvikType = ((AnsattAvvikType)Enum.Parse(typeof(AnsattAvvikType), originalAvvik.AvvikType.ToString())).ToString();
                        switch (avvikType)
                        {
                            case "Permisjon":
                                var valName = "avviket";
                                // For a leave with a stored id and a class, the message names the
                                // translated class text instead of the generic "avviket".
                                if (aac.Id != 0 && aac.Klasse != null)
                                {
                                    valName = DropDownTextTranslationHelper.GetTextFromId(aac.Klasse.Id);
                                    valName = TranslateValidationMessages(valName);
                                }
                                throw OverlappendeException.AvvikErOverlappendeException(originalAvvik, valName);
                            default:
                                throw OverlappendeException.AvvikErOverlappendeException(originalAvvik);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Sjekker om sykefraværsoppfølging er aktivert.
        /// </summary>
        /// <param name="transaction">Databasetransaksjon.</param>
        /// <param name="landCargo">Valgfri cargo, dersom den allerede finnes kan nok databasespørringen unngås.</param>
        /// <returns>Verdien til innstillingen Avsnitt 4 som bool, eller false dersom land er tomt.</returns>
        [DebuggerStepThrough]
        private bool IsSickLeaveFollowUpEnabled(ITransactionHelper transaction, WtSystemCargo landCargo = null)
        {
            // The system row is queried only when the caller did not pass one.
            landCargo = landCargo ?? new WtSystemQuery().ProcessOne(transaction.GetTransaction());
            // An empty country returns false before the override is read, so the override cannot
            // enable follow-up without a country.
            if (string.IsNullOrEmpty(landCargo.Land))
            {
                return false;
            }

            // A true override parameter enables follow-up whatever the country setting says. The
            // cast throws if the parameter value is not a bool.
            var sykefravarsoppfOverridePar = transaction.GetParameter("@sykefravarsoppfOverride");
            var overrideSykefravarsoppfolging = false;
            if (sykefravarsoppfOverridePar != null)
            {
                overrideSykefravarsoppfolging = (bool)sykefravarsoppfOverridePar.Value;
            }

            // bool.Parse throws FormatException unless Verdi is "True" or "False", ignoring case
            // and surrounding spaces.
            return overrideSykefravarsoppfolging ||
                   bool.Parse(new LandValgQuery(landCargo.Land, "Avsnitt4").ProcessOne(transaction.GetTransaction()).Verdi);
        }

        [DebuggerStepThrough]
        public void SjekkOverlappendeAnsattAvvik(AnsattAvvikCargo aac, AnsattAvvikCargo aacGammelt)
        {
            using (var transaction = new TransactionHelper())
            {
                SjekkOverlappendeAnsattAvvik(aac, aacGammelt, transaction);
            }
        }

        [DebuggerStepThrough]
        public AnsattAvvikListe ListAvvikBetweenDates(DateTime startDate, DateTime endDate)
        {
            using (var transaction = new TransactionHelper())
            {
                return ListAvvikBetweenDates(startDate, endDate, transaction);
            }
        }

        [DebuggerStepThrough]
        internal AnsattAvvikListe ListAvvikBetweenDates(DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            // No position is set on the filter, so absences for all positions in the period are
            // listed.
            AnsattAvvikFilter filter = new AnsattAvvikFilter
            {
                FromDate = startDate,
                ToDate = endDate,
            };

            var liste = new AnsattAvvikQuery(filter).ProcessAnsattAvvikGetList(transaction.GetTransaction());

            return new AnsattAvvikListe(liste);
        }

        /// <summary>
        /// Delete one positions deviations styled for accepted historical dates.
        /// </summary>
        /// <param name="positionId">Positions Id.</param>
        /// <param name="dateList">Dates to be deleted.</param>
        [DebuggerStepThrough]
        public void DeleteOnePositionsDeviationCalendarEntriesAndSaveToHistoricalForDatesInList(long positionId, List<DateTime> dateList)
        {
            using (var transaction = new TransactionHelper())
            {
                // The calendar entries for the dates are deleted before reinsertion, so the
                // history for these dates is rebuilt from the current absences only. Reversing the
                // order would delete the fresh rows.
                var deleteQuery = new DeleteAnsattAvvikCalendarRivitidsQuery(dateList, positionId);

                deleteQuery.Process(transaction.GetTransaction());

                var avvikTypes = new[]
                {
                    AvvikType.Avviksgrunn,
                    AvvikType.Sykemelding,
                    AvvikType.Permisjon,
                    AvvikType.Egenmelding
                };

                // Only the same four absence types are copied into history.
                var query = new AvvikByDatesQuery(positionId, dateList, avvikTypes);
                var cargos = query.Process(transaction.GetTransaction());

                foreach (var cargo in cargos)
                {
                    var insertQuery = new InsertOrUpdateAnsattAvvikCalendarRivitidsQuery(cargo);
                    insertQuery.Process(transaction.GetTransaction());
                }

                transaction.CompleteTransaction();
            }
        }

        /// <summary>
        /// Delete positions deviations styled for accepted historical dates.
        /// </summary>
        /// <param name="positionsList">Positions Id list.</param>
        /// <param name="dateList">Dates to be deleted.</param>
        [DebuggerStepThrough]
        public void DeletePositionsDeviationCalendarEntriesAndSaveToHistoricalForDatesInList(List<long> positionsList, List<DateTime> dateList)
        {
            using (var transaction = new TransactionHelper())
            {
                DeletePositionsDeviationCalendarEntriesAndSaveToHistoricalForDatesInList(positionsList, dateList, transaction);
                transaction.CompleteTransaction();
            }
        }

        /// <summary>
        /// Delete positions deviations styled for accepted historical dates.
        /// </summary>
        /// <param name="positionsList">Positions Id list.</param>
        /// <param name="dateList">Dates to be deleted.</param>
        /// <param name="transaction">Transkasjonshelper.</param>
        [DebuggerStepThrough]
        internal void DeletePositionsDeviationCalendarEntriesAndSaveToHistoricalForDatesInList(List<long> positionsList, List<DateTime> dateList,
            ITransactionHelper transaction)
        {
            // The nested helper wraps the same database transaction, so all positions are deleted
            // and reinserted as one unit.
            using (var transaction2 = new TransactionHelper(transaction.GetTransaction()))
            {
                foreach (var ansatt in positionsList)
                {
                    // The same delete-then-insert order as in the single-position method applies
                    // per position.
                    var deleteQuery = new DeleteAnsattAvvikCalendarRivitidsQuery(dateList, ansatt);

                    deleteQuery.Process(transaction.GetTransaction());

                    var avvikTypes = new[]
                    {
                        AvvikType.Avviksgrunn,
                        AvvikType.Sykemelding,
                        AvvikType.Permisjon,
                        AvvikType.Egenmelding
                    };

                    var query = new AvvikByDatesQuery(ansatt, dateList, avvikTypes);
                    var cargos = query.Process(transaction.GetTransaction());

                    foreach (var cargo in cargos)
                    {
                        var insertQuery = new InsertOrUpdateAnsattAvvikCalendarRivitidsQuery(cargo);
                        insertQuery.Process(transaction.GetTransaction());
                    }
                }

                transaction2.CompleteTransaction();
            }
        }

        /// <summary>
        /// Finner den tidligste datoen for sykemelding etter arbeidsgiverperioden for de angitte posisjonene.
        /// </summary>
        /// <param name="positionsIdList">Posisjonsid som sjekkene skal utføres for.</param>
        /// <param name="startDato">Datoen det sjekkes fra.</param>
        /// <param name="arbeidsgiverPeriode">Lengden på arbeidsgiverperioden.</param>
        /// <param name="fravaersKoder">Fraværskodene som skal tas med.</param>
        /// <returns>Den tidligste datoen, eller DateTime.MaxValue dersom ingen finnes.</returns>
        [DebuggerStepThrough]
        public DateTime FindDateOfOldestSykemeldingFollowingKarens(
            List<long> positionsIdList,
            DateTime startDato,
            int arbeidsgiverPeriode,
            List<int> fravaersKoder)
        {
            using (var transaction = new TransactionHelper())
            {
                var tmpDateTime =
                    FindDateOfOldestSykemeldingFollowingKarens(positionsIdList, startDato, arbeidsgiverPeriode, fravaersKoder, transaction);
                transaction.CompleteTransaction();

                return tmpDateTime;
            }
        }

        /// <summary>
        /// Finner den tidligste datoen for sykemelding etter arbeidsgiverperioden for de angitte posisjonene.
        /// </summary>
        /// <param name="positionsIdList">Posisjonsid som sjekkene skal utføres for.</param>
        /// <param name="startDato">Datoen det sjekkes fra.</param>
        /// <param name="arbeidsgiverperiode">Lengden på arbeidsgiverperioden.</param>
        /// <param name="sickLeaveCodes">Fraværskodene som skal tas med.</param>
        /// <param name="transaction">Transaksjonsobjektet.</param>
        /// <returns>Den tidligste datoen, eller DateTime.MaxValue dersom ingen finnes.</returns>
        [DebuggerStepThrough]
        internal DateTime FindDateOfOldestSykemeldingFollowingKarens(
            List<long> positionsIdList,
            DateTime startDato,
            int arbeidsgiverperiode,
            List<int> sickLeaveCodes, ITransactionHelper transaction)
        {
            // DateTime.MaxValue is the sentinel for "no date found". A null or empty position list
            // returns it unchanged.
            var result = DateTime.MaxValue;
            if (positionsIdList != null)
            {
                foreach (var consultant in positionsIdList)
                {
                    var ind = FindMostRelevantDateOfSickLeaveOutOfArbgPer(consultant, startDato, arbeidsgiverperiode, sickLeaveCodes, transaction);
                    // The intervals are collapsed before they are counted and read, so overlapping
                    // pieces are merged into one.
                    ind.CollapseIntervalTable();
                    if (ind.Intervals.Count > 0)
                    {
                        // Across positions the smallest of each position's latest from-date is
                        // kept. If position A gives 3 March and B gives 1 March, the result is 1
                        // March. Positions with no intervals do not affect the result.
                        if (result == DateTime.MaxValue || ind.GetMaxFromDate() < result)
                        {
                            result = ind.GetMaxFromDate();
                        }
                    }
                }
            }

            return result;
        }
    }
}
