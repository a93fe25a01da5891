/*
 * Describes one row per job and employee, with department, hours, overtime hours and AnsattType. A
 * list type wraps those rows, and an overview pairs the list with the SumGyldigFravaer,
 * SumUgyldigFravaer, hour and overtime totals and an employee list. Rows are mutable through
 * setters. The overview is fixed once its constructor runs, though the list it holds can still
 * change. The list keeps insertion order unless SorterEtterJobbNavn reorders it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Calmeria.Cargo.Utlaan;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
	public class OppfoelgingsResultatCargo
	{
		private long _jobbNr;
        private string _jobbNavn;
		private long _ansattNr;
        private string _ansattNavn;
		private string _avdelingsNavn;
		private int _avdelingNr;
		private double _sumTimer;
        private double _sumOvertidsTimer;
        private ResultatAnsattType _ansattType;

		/// <summary>
		/// Initializes a new instance of the See <see cref="OppfoelgingsResultatCargo"/> class.
		/// </summary>
		/// <param name="jobbNr">The job number.</param>
		/// <param name="jobbNavn">The name of the job.</param>
		/// <param name="ansattNr">The employee number.</param>
		/// <param name="ansattNavn">The employee name.</param>
		/// <param name="avdelingsNr">The department number.</param>
		/// <param name="sumTimer">The sum of hours.</param>
		/// <param name="sumOvertidsTimer">The sum of overtime hours.</param>
		/// <param name="resultatAnsattType">Type of the resultat ansatt.</param>
		/// <param name="avdelingNavn">The name of the department.</param>
        public OppfoelgingsResultatCargo(long jobbNr, string jobbNavn, long ansattNr, string ansattNavn, int avdelingsNr, double sumTimer, double sumOvertidsTimer, ResultatAnsattType resultatAnsattType, string avdelingNavn)
        {
            // Assigns through the properties. avdelingsNr goes to AvdelingsNr, backed by
            // _avdelingNr, and avdelingNavn goes to AvdelingNavn, backed by _avdelingsNavn, so the
            // two similarly named fields hold different things.
            JobbNr = jobbNr;
	        AnsattType = resultatAnsattType;
	        SumOvertidsTimer = sumOvertidsTimer;
            SumTimer = sumTimer;
            AvdelingsNr = avdelingsNr;
            AnsattNr = ansattNr;
            AnsattNavn = ansattNavn;
            JobbNavn = jobbNavn;
            this.AvdelingNavn = avdelingNavn;
        }

		public long JobbNr
		{
			get { return _jobbNr; }
			set { _jobbNr = value; }
		}

        public string JobbNavn
        {
            get { return _jobbNavn; }
            set { _jobbNavn = value; }
        }

        public long AnsattNr
        {
            get { return _ansattNr; }
            set { _ansattNr = value; }
        }

        public string AnsattNavn
        {
            get { return _ansattNavn; }
            set { _ansattNavn = value; }
        }

        public int AvdelingsNr
        {
            get { return _avdelingNr; }
            set { _avdelingNr = value; }
        }

        public double SumTimer
        {
            get { return _sumTimer; }
            set { _sumTimer = value; }
        }

        public double SumOvertidsTimer
        {
            get { return _sumOvertidsTimer; }
            set { _sumOvertidsTimer = value; }
        }

        public ResultatAnsattType AnsattType
        {
            get { return _ansattType; }
            set { _ansattType = value; }
        }
		/// <summary>
		/// Gets or sets the name of the department.
		/// </summary>
		public string AvdelingNavn
		{
			get { return _avdelingsNavn; }
			set { _avdelingsNavn = value; }
		}
    }

    [Serializable]
	public class OppfoelgingsResultatCargoListe : IEnumerable<OppfoelgingsResultatCargo>
	{
		/// <summary>
		/// Readonly only fixes the reference; Add and Remove still change the rows. The overview
		/// sees those changes because it stores this same list object.
		/// </summary>
		readonly List<OppfoelgingsResultatCargo> _resultater = new List<OppfoelgingsResultatCargo>();

		public void Add(OppfoelgingsResultatCargo resultat)
		{
			_resultater.Add(resultat);
		}

		/// <summary>
		/// Removes the first row equal to the argument. The row type does not override Equals, so
		/// that means the same instance, and false comes back when it is absent.
		/// </summary>
		public bool Remove(OppfoelgingsResultatCargo resultat)
		{
			return _resultater.Remove(resultat);
		}

        /// <summary>
        /// Zero-based position in insertion order, or in sort order after SorterEtterJobbNavn; an
        /// index outside 0 to Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public OppfoelgingsResultatCargo this[int index]
		{
			get { return _resultater[index]; }
		}

		#region IEnumerable<OppfoelgingsResultatCargo> Members

		/// <summary>
		/// Explicit generic implementation used by LINQ and IEnumerable&lt;T&gt; callers. A foreach
		/// over the class itself binds to the public non-generic GetEnumerator, so its items come
		/// back as object unless the loop variable names the type.
		/// </summary>
		IEnumerator<OppfoelgingsResultatCargo>
			IEnumerable<OppfoelgingsResultatCargo>.GetEnumerator()
		{
			return _resultater.GetEnumerator();
		}

		public IEnumerator GetEnumerator()
		{
			return _resultater.GetEnumerator();
		}
		public void SorterEtterJobbNavn()
		{
			_resultater.Sort(CompareCargoByJobbNavn);
		}
		/// <summary>
		/// Orders by JobbNavn using culture-sensitive string.CompareTo. A null JobbNavn on x
		/// throws, and List.Sort does not keep the order of equal names.
		/// </summary>
		private static int CompareCargoByJobbNavn(OppfoelgingsResultatCargo x, OppfoelgingsResultatCargo y)
		{
			return (x.JobbNavn.CompareTo(y.JobbNavn));
		}

	    public int Count
	    {
	        get { return _resultater.Count; }
	    }

	    #endregion
	}

    [Serializable]
	public class OppfoelgingsResultatOversiktCargo
	{
		private readonly OppfoelgingsResultatCargoListe _resultatListe;
		private readonly double _sumGyldigFravaer;
		private readonly double _sumUgyldigFravaer;
		private readonly double _sumTimer;
		private readonly double _sumOvertidstimer;
        private readonly UtlaanAnsattTildelteListe _ansattListe;

        /// <summary>
        /// The argument order puts sumGyldigFravaer before sumUgyldigFravaer, and both are doubles,
        /// so swapped arguments compile without warning.
        /// </summary>
        public OppfoelgingsResultatOversiktCargo(OppfoelgingsResultatCargoListe resultatListe,
			double sumGyldigFravaer, double sumUgyldigFravaer, double sumTimer, double sumOvertidstimer, UtlaanAnsattTildelteListe ansattListe)
		{
			_resultatListe = resultatListe;
			_sumUgyldigFravaer = sumUgyldigFravaer;
			_sumGyldigFravaer = sumGyldigFravaer;
			_sumTimer = sumTimer;
			_sumOvertidstimer = sumOvertidstimer;
		    _ansattListe = ansattListe;
		}

		public OppfoelgingsResultatCargoListe ResultatListe
		{
			get { return _resultatListe; }
		}

        public double SumGyldigFravaer
        {
            get { return _sumGyldigFravaer; }
        }

        public double SumUgyldigFravaer
        {
            get { return _sumUgyldigFravaer; }
        }

        public double SumTimer
        {
            get { return _sumTimer; }
        }

        public double SumOvertidstimer
        {
            get { return _sumOvertidstimer; }
        }

		public UtlaanAnsattTildelteListe AnsattListe
		{
			get { return _ansattListe; }
		}
	}
}
