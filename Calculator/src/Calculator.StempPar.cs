/*
 * Builds a day's registration pairs from its registrations and hands the scheme values those pairs
 * overlap to uof_SumStempPar. ue_stemp_par_monst takes the B1–B5 registrations, adds registrations
 * when the day starts or ends in absence, and passes the time-sorted list to makeRegistrationPairs
 * with 0. ue_stemp_par_prod does the same for B and F types with 1, after filling in job numbers.
 * ue_stemp_par_res_ksted takes the pairs in _registrationPairList whose record type is not MN, and
 * ue_stemp_par_res_monst takes the MN pairs; both sum the overlapping scheme rows into categories.
 * State passes between calls through fields such as _lastUsedJob, _projectAllocationDone and
 * _hasTakenTimeOff, and scheme rows and registrations are changed in place.
 */
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using SupportLibrary.Logging;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Calculator
{
    public partial class Calculator
    {
        /// <summary>
        /// Sums the scheme rows for every pair whose record type is not MN, passing the pair's job
        /// number with each sum. For each row that overlaps a pair, a normal row (StempKode 1)
        /// gives Norm in category 1 or Ot in any other category. An absence row (StempKode above 1)
        /// gives Frav plus optional step-down sums. Every row, whatever its StempKode, is then
        /// matched against the extras list by zone number.
        /// </summary>
        void ue_stemp_par_res_ksted()
        {
            // With neither registrations nor absence nothing is summed; ue_stemp_par_res_monst has
            // no such early return.
            if (_noRegistrationsAndNoAbsence)
            {
                return;
            }

            // The rows are fetched once and reused for every pair. A row that overlaps two pairs
            // is summed once for each of them.
            List<BerBeregningCargo> listOfBerBeregningCargoRowsCustomizedByRegistrations = _musteringSchemeCustomizedByRegistrations.GetAllRows();

            // When the filter finds no pair, the method ends without calling uof_SumStempPar.
            var registrationPairsForMusteringCalc = _registrationPairList.Where(x => x.RecordType != "MN");
            if (registrationPairsForMusteringCalc.Any())
            {
                foreach (StempParCargo registrationPair in registrationPairsForMusteringCalc)
                {
                    // The job number is the one pair value that ue_stemp_par_res_monst replaces
                    // with 0, so the sums made here carry a job.
                    long registrationPairJobNo = registrationPair.JobbNr;
                    var registrationPairStartDateAndTime = registrationPair.StempParInntid;
                    int registrationPairStartCardDayStart = registrationPair.StempParStartDag;

                    // Hent kortstart til p,kortslutt til p, klokkestart til k, kl slutt til k i den komposite indeks fra BER-begege.
                    // Kan defineres som intervall [P..K] eller [K..P] avhengig av om vi ønsker gjenstående arbeidstid, eller kommet-fram-akkumulert arbeidstid
                    var registrationPairStartTime = RemoveSecondsFromDateTime(registrationPair.StempParInntid);
                    var registrationPairEndTime = RemoveSecondsFromDateTime(registrationPair.StempParUttid);

                    // A row counts for the pair it overlaps. With a pair of 08:00–08:15, the row
                    // 08:15–08:30 only touches its edge and is left to the next pair.
                    IEnumerable<BerBeregningCargo> listOfMusteringSchemeRowsForRegistrationPair =
                        listOfBerBeregningCargoRowsCustomizedByRegistrations.Where(x =>
                                x.FraKlokke < registrationPairEndTime && x.TilKlokke > registrationPairStartTime);

                    // A row's values go to uof_SumStempPar as stored on the row. Nothing here
                    // scales them by how much of the row lies inside the pair.
                    foreach (var musteringSchemeRow in listOfMusteringSchemeRowsForRegistrationPair)
                    {
                        // Rows with StempKode 0 take neither this branch nor the absence branch,
                        // but they still reach the extras loop below.
                        if (musteringSchemeRow.StempKode == 1)  // Normal record
                        {
                            // Category 1 receives the row's Norm value and any other category
                            // receives Ot, so exactly one of the two is summed for a normal row.
                            if (musteringSchemeRow.KategoriNr == 1)
                            {
                                uof_SumStempPar(registrationPairJobNo, registrationPairStartDateAndTime,
                                    registrationPairStartCardDayStart, musteringSchemeRow.Norm,
                                    musteringSchemeRow.BerTidsTypeNr, 0, musteringSchemeRow.KategoriNr, 0, 0, 0,
                                    DateTime.MinValue,
                                    musteringSchemeRow.ForEtterFravaerSone, musteringSchemeRow.FleksSoneLor,
                                    musteringSchemeRow.SoneNr, musteringSchemeRow.MertidSone,
                                    musteringSchemeRow.NormOverTil, musteringSchemeRow.PauseSone, int.MinValue);
                            }
                            else
                            {
                                // Ot is summed with the row's own KategoriNr, just as Norm is for
                                // category 1.
                                uof_SumStempPar(registrationPairJobNo,
                                    registrationPairStartDateAndTime, registrationPairStartCardDayStart,
                                    musteringSchemeRow.Ot, musteringSchemeRow.BerTidsTypeNr, 0,
                                    musteringSchemeRow.KategoriNr, 0, 0, 0, DateTime.MinValue,
                                    musteringSchemeRow.ForEtterFravaerSone, musteringSchemeRow.FleksSoneLor,
                                    musteringSchemeRow.SoneNr, musteringSchemeRow.MertidSone,
                                    musteringSchemeRow.NormOverTil, musteringSchemeRow.PauseSone, int.MinValue);
                            }
                        }

                        // The absence sum uses FravKategoriNr rather than KategoriNr. The
                        // step-down sums below reuse KategoriNr for the same row.
                        if (musteringSchemeRow.StempKode > 1)  // Absence record
                        {
                            uof_SumStempPar(registrationPairJobNo, registrationPairStartDateAndTime,
                                registrationPairStartCardDayStart,
                                musteringSchemeRow.Frav,
                                musteringSchemeRow.BerTidsTypeNr,
                                0,  // sk_tilleggsnr_spes
                                musteringSchemeRow.FravKategoriNr,
                                0, 0, 0, DateTime.MinValue, musteringSchemeRow.ForEtterFravaerSone,
                                musteringSchemeRow.FleksSoneLor, musteringSchemeRow.SoneNr,
                                musteringSchemeRow.MertidSone, musteringSchemeRow.NormOverTil,
                                musteringSchemeRow.PauseSone, int.MinValue);

                            // A step-down into the norm category needs both ONorm 1 and
                            // BerTidsTypeNr 1 or 20. ONorm 1 with BerTidsTypeNr 12, for example,
                            // sums nothing here.
                            if (musteringSchemeRow.ONorm == 1)  // Some absences "steps down" into Norm category
                            {
                                if (musteringSchemeRow.BerTidsTypeNr == 1 || musteringSchemeRow.BerTidsTypeNr == 20)
                                {
                                    uof_SumStempPar(registrationPairJobNo, registrationPairStartDateAndTime,
                                        registrationPairStartCardDayStart,
                                        musteringSchemeRow.Norm,
                                        musteringSchemeRow.BerTidsTypeNr,
                                        0,  // sk_tilleggsnr_spes
                                        musteringSchemeRow.KategoriNr,
                                        0, 0, 0, DateTime.MinValue,
                                        musteringSchemeRow.ForEtterFravaerSone,
                                        musteringSchemeRow.FleksSoneLor,
                                        musteringSchemeRow.SoneNr, musteringSchemeRow.MertidSone,
                                        musteringSchemeRow.NormOverTil, musteringSchemeRow.PauseSone, int.MinValue);
                                }
                            }

                            // BerTidsTypeNr must lie strictly between 10 and 16, that is 11 to 15.
                            // The norm step-down needs 1 or 20, so the two step-downs can never
                            // both fire for the same row.
                            if (musteringSchemeRow.OOt == 1 &&
                                musteringSchemeRow.BerTidsTypeNr > 10 &&
                                musteringSchemeRow.BerTidsTypeNr < 16)   // Some absences "step down" into OT
                            {
                                uof_SumStempPar(registrationPairJobNo, registrationPairStartDateAndTime,
                                    registrationPairStartCardDayStart,
                                    musteringSchemeRow.Ot,
                                    musteringSchemeRow.BerTidsTypeNr,
                                    0,  // sk_tilleggsnr_spes
                                    musteringSchemeRow.KategoriNr,
                                    0, 0, 0, DateTime.MinValue,
                                    musteringSchemeRow.ForEtterFravaerSone,
                                    musteringSchemeRow.FleksSoneLor,
                                    musteringSchemeRow.SoneNr, musteringSchemeRow.MertidSone,
                                    musteringSchemeRow.NormOverTil, musteringSchemeRow.PauseSone, int.MinValue);
                            }
                        }

                        // Extras are matched on the row's SoneNr. A row whose zone has no entry in
                        // _musteringSchemeExtrasList gets no extra sums.
                        var tillSoneTimeZoneNumber = musteringSchemeRow.SoneNr;

                        // Each matching extras entry posts on its own, so two entries with the
                        // same SkTidssoneNr both receive the row's Till value.
                        foreach (var musteringScheme2ndRow in _musteringSchemeExtrasList)
                        {
                            int hoursIntoExtraCategory = 0;
                            if (musteringScheme2ndRow.SkTidssoneNr == tillSoneTimeZoneNumber)
                            {
                                hoursIntoExtraCategory = musteringSchemeRow.Till;
                                int ExtraCategoryNumber = 0;
                                // ErstattTillegg 1 replaces the entry's SkKategori with its
                                // ErstattKategoriNr. A negative ErstattKategoriNr becomes 0, and a
                                // category of 0 or below posts nothing at the check below.
                                if (musteringSchemeRow.ErstattTillegg == 1)
                                {
                                    ExtraCategoryNumber = musteringScheme2ndRow.ErstattKategoriNr;
                                    if (ExtraCategoryNumber < 0)
                                    {
                                        ExtraCategoryNumber = 0;
                                    }
                                }
                                else
                                {
                                    ExtraCategoryNumber = musteringScheme2ndRow.SkKategori;
                                }

                                if (ExtraCategoryNumber > 0)
                                {
                                    // Extras pass 0 where the other calls pass BerTidsTypeNr, the
                                    // entry's SkTillTypeNr in the next slot, and the entry's
                                    // SkDagtype in place of int.MinValue as the last argument.
                                    uof_SumStempPar(registrationPairJobNo,
                                        registrationPairStartDateAndTime,
                                        registrationPairStartCardDayStart,
                                        hoursIntoExtraCategory,
                                        0,      // akkumul_bertyp
                                        musteringScheme2ndRow.SkTillTypeNr,
                                        ExtraCategoryNumber,
                                        0, 0, 0, DateTime.MinValue,
                                        musteringSchemeRow.ForEtterFravaerSone,
                                        musteringSchemeRow.FleksSoneLor,
                                        musteringSchemeRow.SoneNr,
                                        musteringSchemeRow.MertidSone,
                                        musteringSchemeRow.NormOverTil,
                                        musteringSchemeRow.PauseSone,
                                        musteringScheme2ndRow.SkDagtype);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Prepares the mustering registrations for pairing. It selects B1–B5 registrations whose
        /// overtime code type is 0, sorted by registration time. When the day starts or ends in
        /// absence, it adds registrations that bound the absence by the absence zone or the break
        /// zone. It then rebuilds the list from _registrationsWithOvertimeAndAbsenceInfo, calls
        /// makeRegistrationPairs with 0, and always returns 1.
        /// </summary>
        int ue_stemp_par_monst()
        {
            // The sort is by RegistrationDateAndTime, so index 0 and the last index below are the
            // day's first and last registrations. Ties keep the collection's order because OrderBy
            // is stable.
            var registrationsWithRegistrationTypesB1toB5AndOtCodeZero =
                _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => (x.StemplingsData.RegistrationType == "B1" ||
                                                                       x.StemplingsData.RegistrationType == "B2" ||
                                                                       x.StemplingsData.RegistrationType == "B3" ||
                                                                       x.StemplingsData.RegistrationType == "B4" ||
                                                                       x.StemplingsData.RegistrationType == "B5") &&
                                                                      x.OtKodeInfo.TypeKode == 0).OrderBy(x => x.StemplingsData.RegistrationDateAndTime).ToList();

            // When the flag is set, no registrations are added, but the pairs are still built at
            // the end.
            if (!_noRegistrationsAndNoAbsence)   // Handle registrations with "no-registration" and absences
            {
                var absenceZoneFromTime = DateTime.MinValue;
                var absenceZoneToTime = DateTime.MinValue;
                var dayStartedWithAbsence = false;
                // Both the start-of-day and end-of-day handling index into the list, so both sit
                // inside this non-empty test.
                if (registrationsWithRegistrationTypesB1toB5AndOtCodeZero.Any())
                {
                    string firstRegistrationType = registrationsWithRegistrationTypesB1toB5AndOtCodeZero[0].StemplingsData.RegistrationType;
                    // The start check uses RegistrationTimeCountedAs; the end-of-day check further
                    // down uses RegistrationDateAndTime.
                    var stempDatoTid = registrationsWithRegistrationTypesB1toB5AndOtCodeZero[0].StemplingsData
                        .RegistrationTimeCountedAs;
                    // B3 and B4 always mean the day starts in absence. B1 does so only when the
                    // scheme shows it. B2 and B5 start without absence.
                    switch (firstRegistrationType)
                    {
                        case "B3":
                        case "B4":
                            dayStartedWithAbsence = true;
                            break;
                        case "B1":
                            dayStartedWithAbsence = false;
                            // Only a positive absenteeism code can turn a B1 start into an absence
                            // start; otherwise the flag stays false.
                            if (_absenteeismAbsenceCode != null &&
                                _absenteeismAbsenceCode.FravaerskodeNr > 0)
                            {
                                // The scheme must have a row that starts at the registration's
                                // minute. AddSeconds(-Second) drops the seconds, so 07:45:30 is
                                // matched against a row starting at 07:45:00.
                                var matchedInMusteringScheme =
                                    _musteringSchemeCustomizedByRegistrations.FirstOrDefault(x =>
                                        x.FraKlokke == stempDatoTid.AddSeconds(stempDatoTid.Second * -1));
                                if (matchedInMusteringScheme != null)
                                {
                                    // Only the existence of an earlier row carrying the
                                    // absenteeism code is tested. Which row LastOrDefault returns
                                    // does not matter.
                                    var lastRegistration = _musteringSchemeCustomizedByRegistrations.LastOrDefault(x =>
                                        x.FraKlokke < stempDatoTid &&
                                        x.StempKode.Equals(_absenteeismAbsenceCode.FravaerskodeNr));
                                    if (lastRegistration != null)
                                    {
                                        dayStartedWithAbsence = true;
                                    }
                                }
                            }

                            break;
                        default:
                            dayStartedWithAbsence = false; // Weekend, start on time
                            break;
                    }

                    if (dayStartedWithAbsence)
                    {
                        int absenceCode = registrationsWithRegistrationTypesB1toB5AndOtCodeZero[0].StemplingsData.RegistrationAbsenceCode;
                        Log.Debug($"PositionId: {PositionId} on date: {BerDato}. Date startes with an absence. Absence code: {absenceCode}");
                        FravaerskodeCargo absenceInfo = _globalData.FravaerskodeListe[absenceCode];
                        // absenceInfo picks the path. KunIKtid 1 uses the break-zone handling with
                        // uof_HentKtidSone; any other value takes its bounds from GetAbsenceZone.
                        if (absenceInfo.KunIKtid == 1)  // Only calculated between two breaks from mustering scheme. 
                        {
                            // The out bounds are filled before the break test, so the zone check
                            // after this block applies even when the scheme has no break day type.
                            uof_HentKtidSone(out absenceZoneFromTime, out absenceZoneToTime);
                            if (uof_ErPausesoneISkjema(false))// Does the mustering scheme have a break day type
                            {
                                foreach (var calculationRoundingRow in _calculationRoundingList)
                                {
                                    // Each break row of type P is handled on its own, so a scheme
                                    // with several break zones gets this treatment once per zone.
                                    if (calculationRoundingRow.TypeTid == 'P')  // Day break zone
                                    {
                                        var absenceEndsAfterBreakEnd = false;
                                        // Example with a break from 11:30 to 12:00: a start at
                                        // 12:15 is after TilTid, so a B1 is placed at 12:00.
                                        // Because it is also after FraTid, a B4 follows at 11:30
                                        // and a B2 at 11:30:01.
                                        if (stempDatoTid > calculationRoundingRow.TilTid) // If "arbeidstidenes start" is after "pausesonens sluttid"
                                        {
                                            AddRegistration(1, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B1", calculationRoundingRow.TilTid, BerDato, absenceInfo, 0, false);
                                            absenceEndsAfterBreakEnd = true;
                                        }

                                        if (stempDatoTid > calculationRoundingRow.FraTid)
                                        {
                                            // The seventh argument runs 0, 1, 2 across the B1, B4
                                            // and B2 when the B1 was added first, and 0, 1 across
                                            // the B4 and B2 otherwise.
                                            if (absenceEndsAfterBreakEnd)
                                            {
                                                AddRegistration(absenceCode, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B4", calculationRoundingRow.FraTid, BerDato, absenceInfo, 1, false);
                                                AddRegistration(0, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B2", calculationRoundingRow.FraTid.AddSeconds(1), BerDato, absenceInfo, 2, false);
                                            }
                                            else
                                            {
                                                AddRegistration(absenceCode, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B4", calculationRoundingRow.FraTid, BerDato, absenceInfo, 0, false);
                                                AddRegistration(0, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B2", calculationRoundingRow.FraTid.AddSeconds(1), BerDato, absenceInfo, 1, false);
                                            }

                                            // When the start lies inside the break, say 11:45 for
                                            // a break from 11:30 to 12:00, no B1 is added at
                                            // TilTid. Instead the first registration itself
                                            // becomes a normal B1 start with StempKode 1.
                                            if (!absenceEndsAfterBreakEnd)
                                            {
                                                registrationsWithRegistrationTypesB1toB5AndOtCodeZero[0].StemplingsData.StempKode = 1;
                                                registrationsWithRegistrationTypesB1toB5AndOtCodeZero[0].StemplingsData.RegistrationType = "B1";
                                            }
                                        }

                                        // Break-zone rows that end no later than the start get
                                        // StempKode 0, so the result methods take neither their
                                        // normal nor their absence branch for them. This runs for
                                        // every P row, even when neither test above added
                                        // anything.
                                        var listOfMusteringSchemeRows = _musteringSchemeCustomizedByRegistrations.GetAllRows();
                                        var matchedRowsInMusteringScheme =
                                            listOfMusteringSchemeRows.Where(x =>
                                                x.PauseSone == 1 && x.TilKlokke <= stempDatoTid);
                                        foreach (var musteringSchemeLine in matchedRowsInMusteringScheme)
                                        {
                                            musteringSchemeLine.StempKode = 0;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Outside the break-zone path the bounds come from GetAbsenceZone with
                            // false; ue_stemp_par_prod calls it with true.
                            GetAbsenceZone(false, out absenceZoneFromTime, out absenceZoneToTime);
                        }

                        // A DateTime.MinValue bound means no zone was found, and nothing is added.
                        // Example: a zone starting at 08:00 and a first registration counted as
                        // 09:10 add a B1 at 08:00 and a B5 with the absence code at 08:00:01. The
                        // day then opens at the zone start, and the absence runs from one second
                        // later.
                        if (registrationsWithRegistrationTypesB1toB5AndOtCodeZero[0].StemplingsData.RegistrationTimeCountedAs > absenceZoneFromTime &&
                            absenceZoneFromTime != DateTime.MinValue)
                        {
                            AddRegistration(absenceCode, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B5", absenceZoneFromTime.AddSeconds(1), BerDato, absenceInfo, 0, false);
                            AddRegistration(1, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B1", absenceZoneFromTime, BerDato, absenceInfo, 0, false);
                        }
                    }

                    // The count is at least 1 because the list passed the Any test, so the
                    // last-index reads are in range.
                    var numberOfRegistrationsOnDay = registrationsWithRegistrationTypesB1toB5AndOtCodeZero.Count;
                    int lastRegistrationStempKode = registrationsWithRegistrationTypesB1toB5AndOtCodeZero[numberOfRegistrationsOnDay - 1].StemplingsData.StempKode;
                    // stempDatoTid now holds the last registration's RegistrationDateAndTime, and
                    // every end-of-day comparison below uses it.
                    stempDatoTid = registrationsWithRegistrationTypesB1toB5AndOtCodeZero[numberOfRegistrationsOnDay - 1].StemplingsData.RegistrationDateAndTime;

                    // A last registration with StempKode below 1 may still end the day in absence
                    // when the scheme row starting in that minute carries the absenteeism code. In
                    // that case the code is copied onto the registration.
                    if (_absenteeismAbsenceCode != null && _absenteeismAbsenceCode.FravaerskodeNr > 0 && lastRegistrationStempKode < 1)
                    {
                        // A day that ends with registration but last registration is an absence
                        List<BerBeregningCargo> listOfBerBeregningCargoRows = _musteringSchemeCustomizedByRegistrations.GetAllRows();
                        for (int i = 1; i < listOfBerBeregningCargoRows.Count; i++)
                        {
                            if (RemoveSecondsFromDateTime(listOfBerBeregningCargoRows[i].FraKlokke) == RemoveSecondsFromDateTime(stempDatoTid))
                            {
                                if (listOfBerBeregningCargoRows[i].StempKode == _absenteeismAbsenceCode.FravaerskodeNr)
                                {
                                    lastRegistrationStempKode = _absenteeismAbsenceCode.FravaerskodeNr;
                                    registrationsWithRegistrationTypesB1toB5AndOtCodeZero[numberOfRegistrationsOnDay - 1].StemplingsData.StempKode = lastRegistrationStempKode;
                                }
                            }
                        }
                    }

                    // Codes above 1 count as absence, matching the StempKode test in the result
                    // methods. A code raised by the copy above also qualifies.
                    if (lastRegistrationStempKode > 1) // Absence at end of day
                    {
                        FravaerskodeCargo absenceInfo = _globalData.FravaerskodeListe[lastRegistrationStempKode];
                        if (absenceInfo.KunIKtid == 1)   // Only calculated between two breaks from mustering scheme. 
                        {
                            uof_HentKtidSone(out absenceZoneFromTime, out absenceZoneToTime);
                            if (uof_ErPausesoneISkjema(false))// Does the mustering scheme have a break day type
                            {
                                foreach (var calculationRoundingRow in _calculationRoundingList)
                                {
                                    if (calculationRoundingRow.TypeTid == 'P')  // Day break zone
                                    {
                                        // Example with the zone starting at 13:00: a last
                                        // registration at 10:00 is before 13:00, so it becomes a
                                        // B2 with StempKode 0. A B1 is then placed at 13:00 and a
                                        // B5 with the absence code at 13:00:01.
                                        if (stempDatoTid < absenceZoneFromTime) // If "arbeidstidenes slutt" is before next break zone
                                        {
                                            registrationsWithRegistrationTypesB1toB5AndOtCodeZero[numberOfRegistrationsOnDay - 1].StemplingsData.StempKode = 0;
                                            registrationsWithRegistrationTypesB1toB5AndOtCodeZero[numberOfRegistrationsOnDay - 1].StemplingsData.RegistrationType = "B2";
                                            AddRegistration(1, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B1", absenceZoneFromTime, BerDato, absenceInfo, 0, true);
                                            AddRegistration(lastRegistrationStempKode, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B5", absenceZoneFromTime.AddSeconds(1), BerDato, absenceInfo, 0, true);
                                        }

                                        // A last registration before the break start also gets a
                                        // B2 at FraTid, a B1 at TilTid and a B5 one second after
                                        // TilTid, which bounds the break. The last registration
                                        // itself is not changed here.
                                        if (stempDatoTid < calculationRoundingRow.FraTid)
                                        {
                                            AddRegistration(0, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B2", calculationRoundingRow.FraTid, BerDato, absenceInfo, 0, true);
                                            AddRegistration(1, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B1", calculationRoundingRow.TilTid, BerDato, absenceInfo, 0, true);
                                            AddRegistration(lastRegistrationStempKode, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B5", calculationRoundingRow.TilTid.AddSeconds(1), BerDato, absenceInfo, 0, true);
                                        }

                                        // A last registration strictly inside the break ends there
                                        // as a B2, and the absence resumes from the break end: a
                                        // B1 at TilTid and a B5 one second later. A time exactly
                                        // at FraTid or TilTid matches neither this test nor the
                                        // one above.
                                        if (stempDatoTid > calculationRoundingRow.FraTid && stempDatoTid < calculationRoundingRow.TilTid)
                                        {
                                            registrationsWithRegistrationTypesB1toB5AndOtCodeZero[numberOfRegistrationsOnDay - 1].StemplingsData.StempKode = 0;
                                            registrationsWithRegistrationTypesB1toB5AndOtCodeZero[numberOfRegistrationsOnDay - 1].StemplingsData.RegistrationType = "B2";
                                            AddRegistration(1, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B1", calculationRoundingRow.TilTid, BerDato, absenceInfo, 0, true);
                                            AddRegistration(lastRegistrationStempKode, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B5", calculationRoundingRow.TilTid.AddSeconds(1), BerDato, absenceInfo, 0, true);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            GetAbsenceZone(false, out absenceZoneFromTime, out absenceZoneToTime);
                        }

                        // Example: a last registration at 14:00 with absence code 5 and a zone
                        // ending at 16:00 gets a B4 at 16:00 and a B2 at 16:00:01, both carrying
                        // code 5. A registration at or after the zone end adds nothing.
                        if (absenceZoneToTime != DateTime.MinValue && stempDatoTid < absenceZoneToTime)
                        {
                            AddRegistration(lastRegistrationStempKode, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B4", absenceZoneToTime, BerDato, absenceInfo, 0, true);
                            AddRegistration(lastRegistrationStempKode, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B2", absenceZoneToTime.AddSeconds(1), BerDato, absenceInfo, 0, true);
                        }
                    }
                }
            }

            // The list is rebuilt with the same filter and sort rather than reused. The pairs then
            // come from the collection's contents after the AddRegistration calls and the
            // StempKode and type changes above.
            registrationsWithRegistrationTypesB1toB5AndOtCodeZero =
                _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => (x.StemplingsData.RegistrationType == "B1" ||
                                                                       x.StemplingsData.RegistrationType == "B2" ||
                                                                       x.StemplingsData.RegistrationType == "B3" ||
                                                                       x.StemplingsData.RegistrationType == "B4" ||
                                                                       x.StemplingsData.RegistrationType == "B5") &&
                                                                      x.OtKodeInfo.TypeKode == 0).OrderBy(x => x.StemplingsData.RegistrationDateAndTime).ToList();

            // Pairs are made with 0 here and with 1 in ue_stemp_par_prod.
            makeRegistrationPairs(0, registrationsWithRegistrationTypesB1toB5AndOtCodeZero);

            return 1;
        }

        /// <summary>
        /// Sums the scheme rows for pairs of record type MN, always with job number 0. It follows
        /// ue_stemp_par_res_ksted for normal rows, step-downs and extras. It adds flex values to
        /// the category-1 normal and absence sums, deductions for absence, and the absence limit.
        /// It has no early return for a day without registrations and always returns 1.
        /// </summary>
        int ue_stemp_par_res_monst()
        {
            List<BerBeregningCargo> listOfBerBeregningCargoRowsCustomizedByRegistrations = _musteringSchemeCustomizedByRegistrations.GetAllRows();
            // This takes only MN pairs, the complement of the filter in ue_stemp_par_res_ksted.
            // Between them, the two filters cover every pair once.
            var registrationPairsForMusteringCalc = _registrationPairList.Where(x => x.RecordType == "MN");

            foreach (var registrationPair in registrationPairsForMusteringCalc)
            {
                var registrationPairStartDateAndTime = registrationPair.StempParInntid;
                int registrationPairStartCardDayStart = registrationPair.StempParStartDag;

                // Hent kortstart til pj, kortslutt til pe, klokkestart til klstj_start, kl slutt til klstj_slutt i den komposite indeks fra BER_FUNKSJONALITET.
                var registrationPairStartTime = RemoveSecondsFromDateTime(registrationPair.StempParInntid);
                var registrationPairEndTime = RemoveSecondsFromDateTime(registrationPair.StempParUttid);

                // The overlap rule is the same as in ue_stemp_par_res_ksted: a row that only
                // touches a pair's edge is left out.
                IEnumerable<BerBeregningCargo> listOfMusteringSchemeRowsForRegistrationPair =
                    listOfBerBeregningCargoRowsCustomizedByRegistrations.Where(x =>
                        x.FraKlokke < registrationPairEndTime && x.TilKlokke > registrationPairStartTime);

                foreach (var musteringSchemeRow in listOfMusteringSchemeRowsForRegistrationPair)
                {
                    if (musteringSchemeRow.StempKode == 1)  // Normal record
                    {
                        // Only the category-1 Norm sum carries the row's Fleks value, in the
                        // eighth argument; the Ot sum below passes 0.
                        if (musteringSchemeRow.KategoriNr == 1)
                        {
                            uof_SumStempPar(0, 
                                registrationPairStartDateAndTime, 
                                registrationPairStartCardDayStart,
                                musteringSchemeRow.Norm,
                                musteringSchemeRow.BerTidsTypeNr,
                                0,  // sk_tilleggsnr_spes
                                musteringSchemeRow.KategoriNr, 
                                musteringSchemeRow.Fleks, 
                                0, 0, DateTime.MinValue, 
                                musteringSchemeRow.ForEtterFravaerSone,
                                musteringSchemeRow.FleksSoneLor, 
                                musteringSchemeRow.SoneNr, 
                                musteringSchemeRow.MertidSone,
                                musteringSchemeRow.NormOverTil, 
                                musteringSchemeRow.PauseSone, 
                                int.MinValue);
                        }
                        else
                        {
                            uof_SumStempPar(0,
                                registrationPairStartDateAndTime, 
                                registrationPairStartCardDayStart,
                                musteringSchemeRow.Ot,
                                musteringSchemeRow.BerTidsTypeNr,
                                0,  // sk_tilleggsnr_spes
                                musteringSchemeRow.KategoriNr,
                                0, 0, 0, 
                                DateTime.MinValue,
                                musteringSchemeRow.ForEtterFravaerSone,
                                musteringSchemeRow.FleksSoneLor,
                                musteringSchemeRow.SoneNr, 
                                musteringSchemeRow.MertidSone,
                                musteringSchemeRow.NormOverTil, 
                                musteringSchemeRow.PauseSone, 
                                int.MinValue);
                        }
                    }

                    if (musteringSchemeRow.StempKode > 1)  // Absence record
                    {
                        // Example: with flexitime zones, Fleks 30 and Pause 15 give 45. Without
                        // flexitime zones, or with Pause 0 or below, the value is Fleks alone.
                        int trafikkfleksTimerSomSkalOverstyreOrdFleks = 0;

                        if (_schemeHasFlexitimeZones)   // Traffic flexibility
                        {
                            if (musteringSchemeRow.Pause > 0)
                            {
                                trafikkfleksTimerSomSkalOverstyreOrdFleks = musteringSchemeRow.Fleks + musteringSchemeRow.Pause;
                            }
                            else
                            {
                                trafikkfleksTimerSomSkalOverstyreOrdFleks = musteringSchemeRow.Fleks;
                            }
                        }
                        else
                        {
                            trafikkfleksTimerSomSkalOverstyreOrdFleks = musteringSchemeRow.Fleks;
                        }

                        // The absence sum carries the flex value worked out above in the eighth
                        // argument, where ue_stemp_par_res_ksted passes 0.
                        uof_SumStempPar(0,
                            registrationPairStartDateAndTime,
                            registrationPairStartCardDayStart,
                            musteringSchemeRow.Frav,
                            musteringSchemeRow.BerTidsTypeNr,
                            0,  // sk_tilleggsnr_spes
                            musteringSchemeRow.FravKategoriNr,
                            trafikkfleksTimerSomSkalOverstyreOrdFleks, 
                            0, 0, DateTime.MinValue,
                            musteringSchemeRow.ForEtterFravaerSone,
                            musteringSchemeRow.FleksSoneLor, 
                            musteringSchemeRow.SoneNr,
                            musteringSchemeRow.MertidSone, 
                            musteringSchemeRow.NormOverTil,
                            musteringSchemeRow.PauseSone, 
                            int.MinValue);

                        if (musteringSchemeRow.ONorm == 1)  // Some absences "step down" into Norm category
                        {
                            if (musteringSchemeRow.BerTidsTypeNr == 1 || musteringSchemeRow.BerTidsTypeNr == 20)
                            {
                                uof_SumStempPar(0,
                                    registrationPairStartDateAndTime,
                                    registrationPairStartCardDayStart,
                                    musteringSchemeRow.Norm,
                                    musteringSchemeRow.BerTidsTypeNr,
                                    0,  // sk_tilleggsnr_spes
                                    musteringSchemeRow.KategoriNr,
                                    0, 0, 0, 
                                    DateTime.MinValue,
                                    musteringSchemeRow.ForEtterFravaerSone,
                                    musteringSchemeRow.FleksSoneLor,
                                    musteringSchemeRow.SoneNr, 
                                    musteringSchemeRow.MertidSone,
                                    musteringSchemeRow.NormOverTil, 
                                    musteringSchemeRow.PauseSone, 
                                    int.MinValue);
                            }
                        }

                        if (musteringSchemeRow.OOt == 1 &&
                            musteringSchemeRow.BerTidsTypeNr > 10 &&
                            musteringSchemeRow.BerTidsTypeNr < 16)  // Some absences "step down" into OT
                        {
                            uof_SumStempPar(0,
                                registrationPairStartDateAndTime,
                                registrationPairStartCardDayStart,
                                musteringSchemeRow.Ot,
                                musteringSchemeRow.BerTidsTypeNr,
                                0,  // sk_tilleggsnr_spes
                                musteringSchemeRow.KategoriNr,
                                0, 0, 0, 
                                DateTime.MinValue,
                                musteringSchemeRow.ForEtterFravaerSone,
                                musteringSchemeRow.FleksSoneLor,
                                musteringSchemeRow.SoneNr, 
                                musteringSchemeRow.MertidSone,
                                musteringSchemeRow.NormOverTil, 
                                musteringSchemeRow.PauseSone, 
                                int.MinValue);
                        }

                        // A deduction category receives the absence value negated, so a Frav of 90
                        // is posted as -90 into FravTrekkKategoriNr.
                        if (musteringSchemeRow.FravTrekkKategoriNr > 0)
                        {
                            uof_SumStempPar(0,
                                registrationPairStartDateAndTime,
                                registrationPairStartCardDayStart,
                                0 - musteringSchemeRow.Frav,
                                musteringSchemeRow.BerTidsTypeNr,
                                0,  // sk_tilleggsnr_spes
                                musteringSchemeRow.FravTrekkKategoriNr,
                                0, 0, 0, 
                                DateTime.MinValue,
                                musteringSchemeRow.ForEtterFravaerSone,
                                musteringSchemeRow.FleksSoneLor,
                                musteringSchemeRow.SoneNr, 
                                musteringSchemeRow.MertidSone,
                                musteringSchemeRow.NormOverTil, 
                                musteringSchemeRow.PauseSone, 
                                int.MinValue);

                            if (musteringSchemeRow.FravTrekkKategoriNr == 2)   // Flextime
                            {
                                int increaseDeductedFlexTime = musteringSchemeRow.FleksTrekk;
                                if (increaseDeductedFlexTime < 0)
                                {
                                    increaseDeductedFlexTime = 0;
                                }
                                // The flex deduction is stored on the row, and a negative
                                // FleksTrekk counts as 0 first. FleksTrekk -10 with Frav 60 gives
                                // 60; 20 with Frav 60 gives 80. The rows come from the one list
                                // fetched above, so a row that overlaps two MN pairs adds Frav
                                // once per pair.
                                musteringSchemeRow.FleksTrekk = increaseDeductedFlexTime + musteringSchemeRow.Frav;
                            }

                            // Category 4 only sets _hasTakenTimeOff; this method never clears it.
                            if (musteringSchemeRow.FravTrekkKategoriNr == 4)   // Absence time off
                            {
                                _hasTakenTimeOff = true;
                            }
                        }


                        // The limit applies only with an absenteeism code, a positive
                        // FravBegrensning on the row and a positive _absenceReducedInMinutes. The
                        // limited value goes into the category 1000 above the code, so absence
                        // code 7 uses category 1007.
                        if (_absenteeismAbsenceCode != null &&
                            musteringSchemeRow.FravBegrensning > 0 &&
                            _absenceReducedInMinutes > 0)     // Limit absence time and reduce by limit
                        {
                            uof_SumStempPar(0, 
                                registrationPairStartDateAndTime, 
                                registrationPairStartCardDayStart,
                                musteringSchemeRow.FravBegrensning, 
                                musteringSchemeRow.BerTidsTypeNr,
                                0,  // sk_tilleggsnr_spes
                                _absenteeismAbsenceCode.FravaerskodeNr + 1000, 
                                0, 0,
                                0, DateTime.MinValue,
                                musteringSchemeRow.ForEtterFravaerSone, musteringSchemeRow.FleksSoneLor,
                                musteringSchemeRow.SoneNr, 
                                musteringSchemeRow.MertidSone, 
                                musteringSchemeRow.NormOverTil,
                                musteringSchemeRow.PauseSone,
                                int.MinValue);

                            // When the absenteeism code has a deduction category, the same limited
                            // value is posted negated into it, for example -45 for a
                            // FravBegrensning of 45.
                            if (_absenteeismAbsenceCode.TrekkKategoriNr > 0)
                            {
                                uof_SumStempPar(0, registrationPairStartDateAndTime, registrationPairStartCardDayStart,
                                    0 - musteringSchemeRow.FravBegrensning, musteringSchemeRow.BerTidsTypeNr,
                                    0,  // sk_tilleggsnr_spes
                                    _absenteeismAbsenceCode.TrekkKategoriNr, 0, 0, 0, DateTime.MinValue,
                                    musteringSchemeRow.ForEtterFravaerSone, musteringSchemeRow.FleksSoneLor,
                                    musteringSchemeRow.SoneNr, musteringSchemeRow.MertidSone,
                                    musteringSchemeRow.NormOverTil,
                                    musteringSchemeRow.PauseSone, int.MinValue);
                            }
                        }
                    }

                    // Extras work as in ue_stemp_par_res_ksted, for every overlapping row whatever
                    // its StempKode, but with job number 0.
                    var tillSoneTimeZoneNumber = musteringSchemeRow.SoneNr;    // Ordinarily ovtid1_sonenr
                    foreach (var musteringScheme2ndRow in _musteringSchemeExtrasList)
                    {
                        int hoursIntoExtraCategory = 0;
                        if (musteringScheme2ndRow.SkTidssoneNr == tillSoneTimeZoneNumber)
                        {
                            hoursIntoExtraCategory = musteringSchemeRow.Till;
                            int extraCategoryNumber = 0;
                            if (musteringSchemeRow.ErstattTillegg == 1)
                            {
                                extraCategoryNumber = musteringScheme2ndRow.ErstattKategoriNr;
                                if (extraCategoryNumber < 0)
                                {
                                    extraCategoryNumber = 0;
                                }
                            }
                            else
                            {
                                extraCategoryNumber = musteringScheme2ndRow.SkKategori;
                            }

                            if (extraCategoryNumber > 0)
                            {
                                uof_SumStempPar(0,
                                    registrationPairStartDateAndTime,
                                    registrationPairStartCardDayStart,
                                    hoursIntoExtraCategory,
                                    0,      // akkumul_bertyp
                                    musteringScheme2ndRow.SkTillTypeNr,
                                    extraCategoryNumber,
                                    0, 0, 0, DateTime.MinValue,
                                    musteringSchemeRow.ForEtterFravaerSone,
                                    musteringSchemeRow.FleksSoneLor,
                                    musteringSchemeRow.SoneNr, musteringSchemeRow.MertidSone,
                                    musteringSchemeRow.NormOverTil, musteringSchemeRow.PauseSone,
                                    musteringScheme2ndRow.SkDagtype);
                            }
                        }
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// Prepares the production registrations for pairing and fills in job numbers. It exits
        /// early for a day with neither registrations nor absence, and for a day already allocated
        /// to projects. It also exits for a day without registrations whose production rows'
        /// FravProd values sum to 0. Otherwise it selects B1–B5 and the listed F types with
        /// overtime code type 0, adds zone registrations when the two schemes differ, and copies
        /// the start job forward. It then builds pairs with 1 and records the last job used.
        /// </summary>
        void ue_stemp_par_prod()
        {
            // The flag is cleared first, so an early return leaves it false unless
            // uof_sjekkFordelt has just reported an allocation.
            _projectAllocationDone = false;
            if (_noRegistrationsAndNoAbsence)
            {
                return;
            }

            _projectAllocationDone = uof_sjekkFordelt();
            if (_projectAllocationDone)
            {
                // long.MinValue fails every job > 0 test. A later call that falls back to
                // _lastUsedJob then fills in no jobs.
                _lastUsedJob = long.MinValue;
                return;
            }

            // With no production rows this check is skipped. Otherwise a day without registrations
            // whose FravProd values sum to 0 has nothing to allocate.
            if (_dayIsWithoutRegistrations && _productionSchemeCustomizedByRegistrations.Any())
            {
                if (_productionSchemeCustomizedByRegistrations.Sum(x => x.FravProd) == 0)
                {
                    return;
                }
            }

            // Besides B1–B5 the filter takes FA to FE, FG and FH. Like the mustering list, it is
            // sorted by RegistrationDateAndTime.
            var registrationsWithRegistrationTypesB1toB5FAtoFH = _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => (
                x.StemplingsData.RegistrationType == "B1" ||
                x.StemplingsData.RegistrationType == "B2" ||
                x.StemplingsData.RegistrationType == "B3" ||
                x.StemplingsData.RegistrationType == "B4" ||
                x.StemplingsData.RegistrationType == "B5" ||
                x.StemplingsData.RegistrationType == "FA" ||
                x.StemplingsData.RegistrationType == "FB" ||
                x.StemplingsData.RegistrationType == "FC" ||
                x.StemplingsData.RegistrationType == "FD" ||
                x.StemplingsData.RegistrationType == "FE" ||
                x.StemplingsData.RegistrationType == "FG" ||
                x.StemplingsData.RegistrationType == "FH") && x.OtKodeInfo.TypeKode == 0).OrderBy(x => x.StemplingsData.RegistrationDateAndTime).ToList();

            // With no matching registrations nothing is paired, and _lastUsedJob keeps its value.
            if (registrationsWithRegistrationTypesB1toB5FAtoFH.Any())
            {
                var firstRegistrationInDay = registrationsWithRegistrationTypesB1toB5FAtoFH[0];
                string registrationType = firstRegistrationInDay.StemplingsData.RegistrationType;
                var absenceCode = firstRegistrationInDay.StemplingsData.RegistrationAbsenceCode;
                // The absence info comes from the first registration's code whatever its type, and
                // it is used only for the B1 added below.
                var absenceInfo = _globalData.FravaerskodeListe[absenceCode];
                var absenceZoneFromTime = DateTime.MinValue;
                var absenceZoneToTime = DateTime.MinValue;

                // Zone registrations are added here only when the mustering and production schemes
                // differ.
                if (_differentMusteringAndProductionSchemes)
                {
                    GetAbsenceZone(true, out absenceZoneFromTime, out absenceZoneToTime);

                    // Example: a zone starting at 08:00 and a first B3 counted as 08:40 add a B1
                    // at 08:00 with code 1, so the day opens at the zone start. A first B1 adds
                    // nothing.
                    if ((registrationType == "B3" || registrationType == "B4") && absenceZoneFromTime != DateTime.MinValue)
                    {
                        if (firstRegistrationInDay.StemplingsData.RegistrationTimeCountedAs > absenceZoneFromTime)
                        {
                            AddRegistration(1, CalculatorConstants.RegistrationFlagPlannedAbsenceStart, "B1", absenceZoneFromTime, BerDato, absenceInfo, 0, false);
                        }
                    }

                    // Check last registration for ending with absence
                    var lastRegistration = registrationsWithRegistrationTypesB1toB5FAtoFH.LastOrDefault();
                    if (lastRegistration != null)
                    {
                        int lastStempKode = lastRegistration.StemplingsData.StempKode;
                        // A last registration with StempKode above 1 is closed by a B2 at the zone
                        // end, carrying that code and the registration's own FravKodeInfo. No test
                        // compares its time with the zone end, as the mustering path does.
                        if (lastStempKode > 1 && absenceZoneToTime != DateTime.MinValue)
                        {
                            AddRegistration(lastStempKode, CalculatorConstants.RegistrationFlagPlannedAbsenceEnd, "B2", absenceZoneToTime, BerDato, lastRegistration.FravKodeInfo, 0, true);
                        }
                    }

                    // The list is rebuilt so the job fill-in and the pairing below work on the
                    // collection after the additions.
                    registrationsWithRegistrationTypesB1toB5FAtoFH =
                        _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => (
                            x.StemplingsData.RegistrationType == "B1" ||
                            x.StemplingsData.RegistrationType == "B2" ||
                            x.StemplingsData.RegistrationType == "B3" ||
                            x.StemplingsData.RegistrationType == "B4" ||
                            x.StemplingsData.RegistrationType == "B5" ||
                            x.StemplingsData.RegistrationType == "FA" ||
                            x.StemplingsData.RegistrationType == "FB" ||
                            x.StemplingsData.RegistrationType == "FC" ||
                            x.StemplingsData.RegistrationType == "FD" ||
                            x.StemplingsData.RegistrationType == "FE" ||
                            x.StemplingsData.RegistrationType == "FG" ||
                            x.StemplingsData.RegistrationType == "FH") && x.OtKodeInfo.TypeKode == 0)
                            .OrderBy(x => x.StemplingsData.RegistrationDateAndTime).ToList();
                }

                // Fill in job nr for rows with B1, B3, B4 and empty job
                var registrationJobId = 0L;

                // Only a first registration of B1, B3 or B4 starts the fill-in. Under the fixed and
                // previous job statuses it takes the fixed job, or the last used job when there is
                // none.
                if (registrationType == "B1" || registrationType == "B3" || registrationType == "B4")
                {
                    AnsattFastJobbStatusEnum jobStatus = _positionData.Position.DefaultJobSelectionStatus;
                    if (jobStatus == AnsattFastJobbStatusEnum.FastJobb ||
                        jobStatus == AnsattFastJobbStatusEnum.ForrigeJobb)
                    {
                        long? fastJobb = _positionData.FastJobb;
                        if (fastJobb.HasValue)
                        {
                            registrationJobId = fastJobb.Value;
                        }
                        else
                        {
                            registrationJobId = _lastUsedJob;
                        }
                    }

                    // For statuses at or above UseMostLikelyJob the remembered job is reset to 0.
                    // It is set again at the end if any registration has a positive job.
                    if (jobStatus >= AnsattFastJobbStatusEnum.UseMostLikelyJob)
                    {
                        _lastUsedJob = 0;
                    }
                }

                // A job of 0, or long.MinValue carried from an allocated day, leaves every
                // registration's job as it is.
                if (registrationJobId > 0)
                {
                    registrationsWithRegistrationTypesB1toB5FAtoFH[0].StemplingsData.RegistrationJobId = registrationJobId;
                }

                if (registrationJobId > 0)
                {
                    // The loop runs from the second to the next-to-last registration, so the last
                    // one keeps its own job.
                    for (int i = 1; i < (registrationsWithRegistrationTypesB1toB5FAtoFH.Count - 1); i++)
                    {
                        string nextRegistrationType = registrationsWithRegistrationTypesB1toB5FAtoFH[i].StemplingsData.RegistrationType;
                        // FA, FE and FG pass their own job forward; every other type is
                        // overwritten, even one that already had a job. Example with start job 10
                        // and B1, B2, FA (job 42), B3, B2: the first B2 gets 10, FA switches the
                        // running job to 42, B3 gets 42, and the final B2 is untouched.
                        if (nextRegistrationType == "FA" || nextRegistrationType == "FE" || nextRegistrationType == "FG")
                        {
                            registrationJobId = registrationsWithRegistrationTypesB1toB5FAtoFH[i].StemplingsData.RegistrationJobId;
                        }
                        else
                        {
                            registrationsWithRegistrationTypesB1toB5FAtoFH[i].StemplingsData.RegistrationJobId = registrationJobId;
                        }
                    }
                }

                // The list is rebuilt again so that makeRegistrationPairs receives the
                // registrations in time order as they stand after the job changes.
                registrationsWithRegistrationTypesB1toB5FAtoFH =
                    _registrationsWithOvertimeAndAbsenceInfo.FindAll(x => (
                                                                               x.StemplingsData.RegistrationType == "B1" ||
                                                                               x.StemplingsData.RegistrationType == "B2" ||
                                                                               x.StemplingsData.RegistrationType == "B3" ||
                                                                               x.StemplingsData.RegistrationType == "B4" ||
                                                                               x.StemplingsData.RegistrationType == "B5" ||
                                                                               x.StemplingsData.RegistrationType == "FA" ||
                                                                               x.StemplingsData.RegistrationType == "FB" ||
                                                                               x.StemplingsData.RegistrationType == "FC" ||
                                                                               x.StemplingsData.RegistrationType == "FD" ||
                                                                               x.StemplingsData.RegistrationType == "FE" ||
                                                                               x.StemplingsData.RegistrationType == "FG" ||
                                                                               x.StemplingsData.RegistrationType == "FH") &&
                                                                              x.OtKodeInfo.TypeKode == 0).OrderBy(x => x.StemplingsData.RegistrationDateAndTime)
                        .ToList();

                // Pairs are made with 1 here and with 0 in ue_stemp_par_monst.
                makeRegistrationPairs(1, registrationsWithRegistrationTypesB1toB5FAtoFH);
                // The remembered job is the last entry in the whole collection with a positive
                // job, not only in the filtered list. When there is none, _lastUsedJob keeps any 0
                // set above.
                var registrationWithJobIdNotZero =
                    _registrationsWithOvertimeAndAbsenceInfo.LastOrDefault(x => x.StemplingsData.RegistrationJobId > 0);
                if (registrationWithJobIdNotZero != null)
                {
                    _lastUsedJob = registrationWithJobIdNotZero.StemplingsData.RegistrationJobId;
                }
            }
        }

        /// <summary>
        /// Reports whether the day's results for BerDato already hold a row with a positive job
        /// number, category 98 and DagligResultatKommerFra 1. Any one such row is enough.
        /// </summary>
        bool uof_sjekkFordelt()
        {
            // The ContainsKey check keeps a day with no results away from the indexer, and such a
            // day reports false.
            if (_positionData.DagligResultatListe.ContainsKey(BerDato))
            {
                var dayShift = _positionData.DagligResultatListe[BerDato]
                    .FirstOrDefault(x => x.JobbNr > 0L && x.KategoriNr == 98 && x.DagligResultatKommerFra == 1);
                
                if (dayShift != null)    // Project allocation date
                {
                    return true;
                }
            }

            return false;
        }
    }
}
