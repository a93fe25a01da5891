using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Registrering;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
    public partial class AvvikService : AbstractService
    {
        /// <summary>
        /// Each call builds a new AvvikMapping from the current BaseCargo and Repository. The
        /// overloads that take a transaction run their query inside the caller's transaction.
        /// </summary>
        [Log]
        internal Dictionary<string, AnsattAvvikCargo> ListAvvikByExternalIdList(IEnumerable<string> externalIdList, ITransactionHelper transaction)
        {
            return new AvvikMapping(BaseCargo, Repository).ListAvvikByExternalIdList(externalIdList, transaction);
        }


        /// <summary>
        /// Henter sykeavvik for gitt person i gitt periode
        /// </summary>
        [Log]
        public AnsattAvvikCargo HentAvvik(List<long> positionsIdList, DateTime startDato)
        {
            return new AvvikMapping(BaseCargo, Repository).HentAvvik(positionsIdList, startDato);
        }

        /// <summary>
        /// Henter sykeavvik for gitt person i gitt periode
        /// </summary>
        [Log]
        internal AnsattAvvikCargo HentAvvik(List<long> positionsIdList, DateTime startDato, ITransactionHelper transaction)
        {
            return new AvvikMapping(BaseCargo, Repository).HentAvvik(positionsIdList, startDato, transaction);
        }

        /// <summary>
        /// Hent siste dag med egenmelding/sykemelding i perioden
        /// </summary>
        [Log]
        public DateTime FindDateOfNewestSykemeldingInPeriod(List<long> positionsIdList, DateTime fromDate, DateTime toDate)
        {
            return new AvvikMapping(BaseCargo, Repository).FindDateOfNewestSykemeldingInPeriod(positionsIdList, fromDate, toDate);
        }

        /// <summary>
        /// Hent siste dag med egenmelding/sykemelding i perioden
        /// </summary>
        [Log]
        internal DateTime FindDateOfNewestSykemeldingInPeriod(List<long> positionsIdList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            return new AvvikMapping(BaseCargo, Repository).FindDateOfNewestSykemeldingInPeriod(positionsIdList, fromDate, toDate, transaction);
        }

        /// <summary>
        /// Hent første dag med egenmelding/sykemelding i perioden
        /// </summary>
        [Log]
        public DateTime FindDateOfOldestSykemeldingInPeriod(List<long> positionsIdList, DateTime fromDate, DateTime toDate)
        {
            return new AvvikMapping(BaseCargo, Repository).FindDateOfOldestSykemeldingInPeriod(positionsIdList, fromDate, toDate);
        }

        /// <summary>
        /// Hent første dag med egenmelding/sykemelding i perioden
        /// </summary>
        [Log]
        internal DateTime FindDateOfOldestSykemeldingInPeriod(List<long> positionsIdList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            return new AvvikMapping(BaseCargo, Repository).FindDateOfOldestSykemeldingInPeriod(positionsIdList, fromDate, toDate, transaction);
        }

        /// <summary>
        /// Throws when any employee returned by the rank lookup for the gmlDato to nyDato window
        /// has a day that counts as stamped. The exception message is shown to the user, so changes
        /// to it are visible.
        /// </summary>
        [Log]
        private void SjekkForStemplinger(long ansattNr, DateTime gmlDato, DateTime nyDato, ITransactionHelper transaction)
        {
            // The rank query holds exactly one employee entry, spanning gmlDato to nyDato. It runs
            // on the caller's transaction so that it sees uncommitted changes.
            var vaktListeC = new RankListeCargo { Transaction = transaction };
            vaktListeC.AnsattListe.Add(new RankAnsattListeCargo());
            vaktListeC.AnsattListe[0].PerId = ansattNr;
            vaktListeC.AnsattListe[0].Start = gmlDato;
            vaktListeC.AnsattListe[0].Slutt = nyDato;
            var rankService = new RankService(new CocCargo { CallCode = AccessInfo.SystemName, CompanyName = AccessInfo.DatabaseName });
            var rankAnsatt = rankService.GetRanks(vaktListeC).AnsattListe;

            // A nonzero result here makes every fixed shift (Fastvakt) on or after gmlDato block
            // the change, even when that shift has no stamps of its own.
            int hverdagsStempel = Repository.ListPositionsIdByStampCode(transaction, "4265");

            foreach (var ansatt in rankAnsatt)
            {
                int stemplerTaltOL = 0;
                // Only days up to nyDato's date are checked. Days the rank lookup returns after
                // that date are ignored, even if they carry stamps.
                var datoer = ansatt.DagListe.Where(w => w.Start.Date <= nyDato.Date).ToList();
                foreach (var dato in datoer)
                {
                    //Hvis dagen har stemplinger som teller i OL: Pass på å få med stemplinger i den spesifiserte perioden
                    //Hvis tidligere dato: dagen kan bli mindre enn 7,5 timer, og må stemples
                    if ((dato.Start.Date < gmlDato && dato.TimerTaltOL < 7.5M && dato.StempelListe.Any(w => w.Fra >= gmlDato))
                        || (dato.Start.Date >= gmlDato && dato.StempelListe.Any())
                        || (dato.Start.Date >= gmlDato && hverdagsStempel != 0 && dato.Fastvakt))
                    {
                        // The flag is only ever set, never reset, so a single matching day in the
                        // list is enough to block the change for that employee.
                        stemplerTaltOL = 1;
                    }
                }
                if (stemplerTaltOL != 0)
                    throw new Exception("Vakter i avvikstypen\nstemples med IKKE VELGER av avdelingsansvarlig.");
            }
        }


        /// <summary>
        /// Returns at once when the list is empty. Otherwise, for full-time employees, it only
        /// resets the first day's default times, and it skips that step when the change concerns
        /// the to-date. The change dates are not read.
        /// </summary>
        [Log]
        private void CheckModifiedDateAgainstApproval(AnsattDatoListe adl, DateTime changeFromDate, DateTime changeToDate, bool isToDate = false)
        {
            if (!adl.AnsattDatoCargoListe.Any())
                return;
            if (adl.Isfulltime && !isToDate)
            {
                adl.AnsattDatoCargoListe[0].SetupEnkelvaktDefaultTimes("FromDate");
            }
        }

        /// <summary>
        /// Returns true when some single shift in the list is linked to an approved period that
        /// starts on or before newToDate's date. Returns false for an empty list or when no periods
        /// are found.
        /// </summary>
        [Log]
        public bool CheckIfNewToDateInterferesApprovals(IEnumerable<AnsattDatoCargo> datoCargoList, DateTime newToDate)
        {
            bool belongsToGodkjentPeriode = false;
            var godkjentPeriodeDaoCargoList = Repository.ListGodkjentPeriodeFromEnkeltvakter(CurrentTransaction, datoCargoList.Select(w => w.Id).ToArray());
            if (godkjentPeriodeDaoCargoList.Any())
                foreach (var enkeltvakt in datoCargoList)
                    foreach (var gp in godkjentPeriodeDaoCargoList.Where(w => w.EnkeltvaktId == enkeltvakt.Id))
                    {
                        if (newToDate.Date >= gp.FromDate.Date)
                        {
                            belongsToGodkjentPeriode = true;
                            // This break only leaves the inner loop over periods. The outer loop
                            // keeps going, but the result cannot go back to false.
                            break;
                        }
                    }
            return belongsToGodkjentPeriode;
        }

        /// <summary>
        /// Runs one repository query per day in the list and stops at the first day that has an
        /// approved period. An empty list gives false.
        /// </summary>
        [Log]
        private bool CheckIfDaysInTheListAreApproved(AnsattDatoListe adl)
        {
            foreach (var dCargo in adl.AnsattDatoCargoListe)
            {
                if (Repository.GodkjentPeriodeByenkeltvaktId(CurrentTransaction, dCargo.Id).Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only at the in-memory Attested flag, with no database lookup. This differs from
        /// CheckIfDaysInTheListAreApproved, which queries approved periods.
        /// </summary>
        [Log]
        private bool HasApprovedDaysInList(List<AnsattDatoCargo> datoList)
        {
            foreach (var dCargo in datoList)
            {
                if (dCargo.Attested)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compares dates only, ignoring the time of day. A day matches only when it is both on
        /// that date and attested.
        /// </summary>
        [Log]
        private bool CheckIfDateIsApproved(AnsattDatoListe adl, DateTime dato)
        {
            foreach (var dCargo in adl.AnsattDatoCargoListe)
            {
                if (dCargo.FromDate.Date == dato.Date && dCargo.Attested)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hent syke avvik på gitt dato.
        /// </summary>
        /// <param name="positionId">The avdeling where sickness is reported</param>
        /// <param name="date">The date we check on</param>
        [Log]
        public AnsattAvvikCargo FindSickAbsenceOnDate(long positionId, DateTime date)
        {
            return new AvvikMapping(BaseCargo, Repository).FindSickAbsenceOnDate(positionId, date);
        }

        /// <summary>
        /// Hent syke avvik på gitt dato.
        /// </summary>
        /// <param name="positionId">The avdeling where sickness is reported</param>
        /// <param name="date">The date we check on</param>
        [Log]
        internal AnsattAvvikCargo FindSickAbsenceOnDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            return new AvvikMapping(BaseCargo, Repository).FindSickAbsenceOnDate(positionId, date, transaction);
        }
    }
}
