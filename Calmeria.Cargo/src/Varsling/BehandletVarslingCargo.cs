/*
 * Holds one handled alert for an employee: its category, a value, the date it is postponed to, and
 * who last changed it and when. Every property reads and writes a plain field, with no change
 * tracking or checks.
 */
using System;

namespace Calmeria.Cargo.Varsling
{
    [Serializable]
	public class BehandletVarslingCargo
    {
        /// <summary>
        /// Leaves numbers at 0, dates at DateTime.MinValue and SistEndretAv null until properties
        /// are set.
        /// </summary>
        public BehandletVarslingCargo()
        {
        }

        /// <summary>
        /// Copies each argument into its field without validating any of them.
        /// </summary>
        public BehandletVarslingCargo(Int32 varslingId, Int64 ansattNr, Int32 kategoriNr, double verdi, DateTime utsattTil, DateTime sistEndret, string sistEndretAv)
        {
            _varslingId = varslingId;
            _ansattNr = ansattNr;
            _kategoriNr = kategoriNr;
            _verdi = verdi;
            _utsattTil = utsattTil;
            _sistEndret = sistEndret;
            _sistEndretAv = sistEndretAv;
        }
        
		#region Public Properties

        public Int32 VarslingId
        {
            get { return _varslingId; }
            set { _varslingId = value; }
        }

        public Int64 AnsattNr
        {
            get { return _ansattNr; }
            set { _ansattNr = value; }
        }

        public Int32 KategoriNr
        {
            get { return _kategoriNr; }
            set { _kategoriNr = value; }
        }

        public Double Verdi
        {
            get { return _verdi; }
            set { _verdi = value; }
        }

        /// <summary>
        /// UtsattTil is stored as given; nothing here compares it with the current date.
        /// </summary>
        public DateTime UtsattTil
        {
            get { return _utsattTil; }
            set { _utsattTil = value; }
        }

        public DateTime SistEndret
        {
            get { return _sistEndret; }
            set { _sistEndret = value; }
        }

        public string SistEndretAv
        {
            get { return _sistEndretAv; }
            set { _sistEndretAv = value; }
        }


        #endregion

        #region Private Fields

        private Int32 _varslingId;
        private Int64 _ansattNr;
        private Int32 _kategoriNr;
        private double _verdi;
        private DateTime _utsattTil;
        private DateTime _sistEndret;
        private string _sistEndretAv;

        #endregion
    }
}
