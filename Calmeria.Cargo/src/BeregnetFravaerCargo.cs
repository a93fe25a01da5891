/*
 * Holds one row of absence figures for an AnsattNr and FravaerskodeNr over
 * FravaerFraDato–FravaerTilDato. The row holds day counts, minute and time sums, integer status
 * values, an absence percentage and a list of AnsattFravaerSjekkpunktCargo entries. It implements
 * IPersistable and exposes IsNew, which starts true, and IsChanged, which each setter raises only
 * when the value differs. The full constructor fills fields directly and then sets IsChanged
 * false. Doubles are compared with a tolerance instead of exact equality.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo
{
    [Serializable]
    public class BeregnetFravaerCargo : IPersistable
    {
        private int _fravaerskode_nr;

        private long _ansatt_nr;

        private DateTime _fravaer_fra_dato;

        private DateTime _fravaer_til_dato;

        private int _antall_kal_dager;

        /// <summary>
        /// A double, unlike the integer _antall_kal_dager, so it can hold fractional days.
        /// </summary>
        private double _antall_frav_dager;

        private int _antall_dogn;

        private double _sum_frav_minutter;

        private double _sum_frav_tid;

        private long _frav_jobb_nr;

        private int _fravaer_godkjent;

        private int _fravaer_overfort;

        private int _til_sykedag;

        private int _fravaer_behandlet;

        private double _absencePercentage;

        /// <summary>
        /// Null after either constructor until Sjekkpunkter is assigned, so readers must allow for
        /// null.
        /// </summary>
        private List<AnsattFravaerSjekkpunktCargo> _sjekkpunkter;

        public bool IsNew { get; set; } = true;

        public BeregnetFravaerCargo()
        {

        }

        /// <summary>
        /// Sixteen positional parameters, several of the same type, so argument order matters.
        /// IsNew is not touched and stays true even for rows built from stored data.
        /// </summary>
        public BeregnetFravaerCargo(long ansattNr, int fravaerskodeNr, DateTime fraDato, DateTime tilDato, int antallKalDager, double antallFravDager, int antallDogn, double sumFravMinutter, double sumFravTid, long fravJobbNr, int fravaerGodkjent, int fravaerOverfort, int tilSykedag, int fravaerBehandlet, double absencePercentage, bool isInitialSickAbsence)
        {
            _fravaerskode_nr = fravaerskodeNr;
            _ansatt_nr = ansattNr;
            _fravaer_fra_dato = fraDato;
            _fravaer_til_dato = tilDato;
            _antall_kal_dager = antallKalDager;
            _antall_frav_dager = antallFravDager;
            _antall_dogn = antallDogn;
            _sum_frav_minutter = sumFravMinutter;
            _sum_frav_tid = sumFravTid;
            _frav_jobb_nr = fravJobbNr;
            _fravaer_godkjent = fravaerGodkjent;
            _fravaer_overfort = fravaerOverfort;
            _til_sykedag = tilSykedag;
            _fravaer_behandlet = fravaerBehandlet;
            _absencePercentage = absencePercentage;
            IsInitialSickAbsence = isInitialSickAbsence;
            IsChanged = false;
        }

        //Markerer periodens start + senere perioders start som 'hoved' legemeldt frav for de f.o.m. disse kan endres etter de er opprettet.
        public bool IsInitialSickAbsence { get; set; }

        public int FravaerskodeNr
        {
            get { return _fravaerskode_nr; }
            set
            {
                if (_fravaerskode_nr != value)
                    IsChanged = true;
                _fravaerskode_nr = value;
            }
        }

        public long AnsattNr
        {
            get { return _ansatt_nr; }
            set
            {
                if (_ansatt_nr != value)
                    IsChanged = true;
                _ansatt_nr = value;
            }
        }

        public DateTime FravaerFraDato
        {
            get { return _fravaer_fra_dato; }
            set
            {
                if (_fravaer_fra_dato != value)
                    IsChanged = true;
                _fravaer_fra_dato = value;
            }
        }

        public DateTime FravaerTilDato
        {
            get { return _fravaer_til_dato; }
            set
            {
                if (_fravaer_til_dato != value)
                    IsChanged = true;
                _fravaer_til_dato = value;
            }
        }

        public int AntallKalDager
        {
            get { return _antall_kal_dager; }
            set
            {
                if (_antall_kal_dager != value)
                    IsChanged = true;
                _antall_kal_dager = value;
            }
        }

        public double AntallFravDager
        {
            get { return _antall_frav_dager; }
            set
            {
                // Uses IsEqualToWithinTolerance, whereas the other double setters use a fixed
                // absolute threshold of 0.0001.
                if (!_antall_frav_dager.IsEqualToWithinTolerance(value))
                    IsChanged = true;
                _antall_frav_dager = value;
            }
        }

        public int AntallDogn
        {
            get { return _antall_dogn; }
            set
            {
                if (_antall_dogn != value)
                    IsChanged = true;
                _antall_dogn = value;
            }
        }

        public double SumFravMinutter
        {
            get { return _sum_frav_minutter; }
            set
            {
                // Example: 10.0 to 10.00005 differs by 0.00005 and is not a change, while 10.0 to
                // 10.001 marks the row changed.
                if (Math.Abs(_sum_frav_minutter - value) > 0.0001)
                    IsChanged = true;
                _sum_frav_minutter = value;
            }
        }

        public double SumFravTid
        {
            get { return _sum_frav_tid; }
            set
            {
                if (Math.Abs(_sum_frav_tid - value) > 0.0001)
                    IsChanged = true;
                _sum_frav_tid = value;
            }
        }

        public long FravJobbNr
        {
            get { return _frav_jobb_nr; }
            set
            {
                if (_frav_jobb_nr != value)
                    IsChanged = true;
                _frav_jobb_nr = value;
            }
        }

        public int FravaerGodkjent
        {
            get { return _fravaer_godkjent; }
            set
            {
                if (_fravaer_godkjent != value)
                    IsChanged = true;
                _fravaer_godkjent = value;
            }
        }

        public int FravaerOverfort
        {
            get { return _fravaer_overfort; }
            set
            {
                if (_fravaer_overfort != value)
                    IsChanged = true;
                _fravaer_overfort = value;
            }
        }

        public int TilSykedag
        {
            get { return _til_sykedag; }
            set
            {
                if (_til_sykedag != value)
                    IsChanged = true;
                _til_sykedag = value;
            }
        }

        public int FravaerBehandlet
        {
            get { return _fravaer_behandlet; }
            set
            {
                if (_fravaer_behandlet != value)
                    IsChanged = true;
                _fravaer_behandlet = value;
            }
        }

        public double AbsencePercentage
        {
            get { return _absencePercentage; }
            set
            {
                if (Math.Abs(_absencePercentage - value) > 0.0001)
                    IsChanged = true;
                _absencePercentage = value;
            }
        }

        /// <summary>
        /// The setter marks the row changed on every assignment, even the same list. Adding to or
        /// removing from the list does not raise IsChanged.
        /// </summary>
        public List<AnsattFravaerSjekkpunktCargo> Sjekkpunkter
        {
            get { return _sjekkpunkter; }
            set
            {
                IsChanged = true;
                _sjekkpunkter = value;
            }
        }

        /// <summary>
        /// Public setter so callers can clear the flag, since the property setters only ever set it
        /// true.
        /// </summary>
        public bool IsChanged { get; set; }

    }
}
