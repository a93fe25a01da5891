/*
 * Describes one loan of an employee to another user, with fixed ids and dates that can be changed.
 * A loan number of -1 marks a loan that has not been stored yet, and IsNew reports exactly that.
 */
using System;

namespace Calmeria.Cargo.Utlaan
{
    /// <summary>
    /// Cargoobjekt for utlån.
    /// </summary>
    [Serializable]
	public class UtlaanCargo
    {
        /// <summary>
        /// Builds an existing loan with its stored number and the recipient's name.
        /// </summary>
        public UtlaanCargo(Int32 utlaanNr, Int64 ansattNr, string brukerId, string brukerNavnUtlaantTil, DateTime fraDato, DateTime tilDato)
        {
            _utlaanNr = utlaanNr;
            _brukerId = brukerId;
            _ansattNr = ansattNr;
            _fraDato = fraDato;
            _tilDato = tilDato;
            _brukerNavn = brukerNavnUtlaantTil;
        }

        /// <summary>
        /// Builds a new loan: the number is set to -1 so IsNew is true, and the recipient's name
        /// stays null.
        /// </summary>
        public UtlaanCargo(Int64 ansattNr, string brukerIdUtlaantTil, DateTime fraDato, DateTime tilDato)
        {
            _utlaanNr = -1;
            _brukerId = brukerIdUtlaantTil;
            _ansattNr = ansattNr;
            _fraDato = fraDato;
            _tilDato = tilDato;
        }

	    #region Public Properties
	    public Int32 UtlaanNr
	    {
	        get { return _utlaanNr; }
	    }

	    /// <summary>
	    /// Brukeren som utlånet skal overføres til (mottaker av utlånet)
	    /// </summary>
	    public string BrukerIDUtlaantTil
	    {
	        get { return _brukerId; }
	    }

	    public Int64 AnsattNr
	    {
	        get { return _ansattNr; }
	    }

	    public DateTime FraDato
	    {
	        get { return _fraDato; }
            set { _fraDato = value; }
	    }

	    public DateTime TilDato
	    {
	        get { return _tilDato; }
            set { _tilDato = value; }
	    }

	    public string BrukerNavnUtlaantTil
	    {
	        get { return _brukerNavn; }
	    }

	    /// <summary>
	    /// Also true if the first constructor was given -1 as its number.
	    /// </summary>
	    public bool IsNew
	    {
	        get { return _utlaanNr == -1; }
	    }
	    #endregion

        #region Private Fields

        private readonly Int32 _utlaanNr;
        private readonly string _brukerId;
        private readonly string _brukerNavn;
        private readonly Int64 _ansattNr;
        /// <summary>
        /// The two dates are the only fields that can change after construction.
        /// </summary>
        private DateTime _fraDato;
        private DateTime _tilDato;

        #endregion
    }
}
