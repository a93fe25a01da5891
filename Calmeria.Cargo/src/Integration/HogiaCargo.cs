/*
 * Serializable text carriers. HogiaAnstalldCargo holds a number, a GrundSchema, a start date and a
 * length as strings, together with a list of HogiaArbetspassCargo entries. Each entry holds an int
 * SkjemaNr plus start and end day, start and end time, and length, all as text. Nothing here
 * parses or validates: every value is stored as passed and read back unchanged.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Integration
{
    [Serializable]
    public class HogiaAnstalldCargo
    {
        /// <summary>
        /// The parameterless constructor creates an empty list, so ArbetsPassListe is non-null for
        /// default instances.
        /// </summary>
        public HogiaAnstalldCargo()
        {
            _arbetsPassListe = new System.Collections.Generic.List<HogiaArbetspassCargo>();
        }

        /// <summary>
        /// Stores the given list reference itself, not a copy. Passing null leaves ArbetsPassListe
        /// null, and later changes to the caller's list show up here.
        /// </summary>
        public HogiaAnstalldCargo(string anstallningsNummer, string grundSchema, string startDatum, string langd, List<HogiaArbetspassCargo> arbetsPassListe)
        {
            _anstallningsNummer = anstallningsNummer;
            _grundSchema = grundSchema;
            _startDatum = startDatum;
            _langd = langd;
            _arbetsPassListe = arbetsPassListe;
        }

        /// <summary>
        /// The default is a preformatted fragment: a leading tab, then Typ="Personschema" with the
        /// quotes included.
        /// </summary>
        private string _typ = "\tTyp=\"Personschema\"";
        /// <summary>
        /// Text fields default to String.Empty rather than null, so an instance built without
        /// arguments reads as empty strings.
        /// </summary>
        private string _anstallningsNummer = String.Empty;
        private string _grundSchema = String.Empty;
        private string _startDatum = String.Empty;
        private string _langd = String.Empty;
        private List<HogiaArbetspassCargo> _arbetsPassListe;

        public string Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }
        public string AnstallningsNummer
        {
            get { return _anstallningsNummer; }
            set { _anstallningsNummer = value; }
        }
        public string GrundSchema
        {
            get { return _grundSchema; }
            set { _grundSchema = value; }
        }
        public string StartDatum
        {
            get { return _startDatum; }
            set { _startDatum = value; }
        }
        public string Langd
        {
            get { return _langd; }
            set { _langd = value; }
        }
        public List<HogiaArbetspassCargo> ArbetsPassListe
        {
            get { return _arbetsPassListe; }
            set { _arbetsPassListe = value; }
        }
    }

    [Serializable]
    public class HogiaArbetspassCargo
    {
        /// <summary>
        /// SkjemaNr defaults to 0 when the parameterless constructor is used. The text fields below
        /// default to String.Empty.
        /// </summary>
        private int _skjemaNr;
        private string _startDag = String.Empty;
        private string _startTid = String.Empty;
        private string _slutDag = String.Empty;
        private string _slutTid = String.Empty;
        private string _langd = String.Empty;

        public HogiaArbetspassCargo()
        {
        }

        /// <summary>
        /// Assigns all six values as given; null strings replace the empty defaults.
        /// </summary>
        public HogiaArbetspassCargo(int skjemaNr, string startDag, string startTid, string slutDag, string slutTid, string langd)
        {
            _skjemaNr = skjemaNr;
            _startDag = startDag;
            _startTid = startTid;
            _slutDag = slutDag;
            _slutTid = slutTid;
            _langd = langd;
        }

        public int SkjemaNr
        {
            get { return _skjemaNr; }
            set { _skjemaNr = value; }
        }
        public string StartDag
        {
            get { return _startDag; }
            set { _startDag = value; }
        }
        public string StartTid
        {
            get { return _startTid; }
            set { _startTid = value; }
        }
        public string SlutDag
        {
            get { return _slutDag; }
            set { _slutDag = value; }
        }
        public string SlutTid
        {
            get { return _slutTid; }
            set { _slutTid = value; }
        }
        public string Langd
        {
            get { return _langd; }
            set { _langd = value; }
        }
    }
}
