/*
 * Holds one display row of a cost-center report and can fill that row with per-category totals.
 * SumCategoryGroup builds the totals from two sources: GetResultForSumCategoryGroupTotal adds up
 * the daily results and GetCorrectedResultForSumCategoryGroupTotal adds up the corrections. The
 * combined totals replace the row's ResultatListe. Every other member is plain state with a getter
 * and setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Rapportering
{
	[Serializable]
	public class CostCenterReportDisplayCargo
	{
		private string _gruppeNavn;
		private GeneriskIdOgVerdiListe<int, double> _resultatListe;
		private int _overtid;
		private int _skjema;
		/// <summary>
		/// The date fields start at the value of PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
		/// until a constructor or setter changes them.
		/// </summary>
		private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private string _datoNavn;
		private DateTime _innTid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private DateTime _utTid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		private bool _isNewGroup;
		private bool _isNewGroup1;
		private bool _isSummary;
		private bool _isSummary1;
		private bool _isTillegg;
		private bool _isCorrection;
		private bool _medStempPar;
		private bool _summaryRow;

		/// <summary>
		/// dervs no parameters constructor
		/// </summary>
		public CostCenterReportDisplayCargo()
		{
			// With the parameterless constructor ResultatListe starts as an empty list, not null.
			_resultatListe = new GeneriskIdOgVerdiListe<int, double>();
		}

		/// <summary>
		/// regular contructor
		/// </summary>
		public CostCenterReportDisplayCargo(string gruppeNavn, GeneriskIdOgVerdiListe<int, double> resultatListe,
		                                    int overtid, int skjema,
		                                    DateTime dato, string datoNavn,
		                                    DateTime innTid, DateTime utTid)
		{
			_gruppeNavn = gruppeNavn;
			// Stores the caller's list instance itself, so later changes made through either
			// reference show up in both.
			_resultatListe = resultatListe;
			_overtid = overtid;
			_skjema = skjema;
			_dato = dato;
			_datoNavn = datoNavn;
			_innTid = innTid;
			_utTid = utTid;
		}

		/// <summary>
		/// Calculates and adds a grouping of all ( head ) categories to the display
		/// </summary>
		public void SumCategoryGroup(IEnumerable<KategoriCargo> headerCategories,
		                             List<CostCenterReportCorrectionsCargo> correctionsList,
		                             List<CostCenterReportResultsCargo> resultList)
		{
			// Collects the totals in a new list that is filled first and assigned to the row at
			// the end.
			GeneriskIdOgVerdiListe<int, double> summeringer = new GeneriskIdOgVerdiListe<int, double>();

			foreach(KategoriCargo headerCategory in headerCategories)
			{
				double sum = 0;
				double corSum = 0;

				// A category that is already in the list is not summed again. A repeated category
				// whose first total was zero or less fails this check, but it is summed again to
				// the same result and left out once more.
				if(summeringer.FinnesId(headerCategory.KategoriNr) == false)
				{
					sum += GetResultForSumCategoryGroupTotal(headerCategory.KategoriNr, resultList);
					corSum += GetCorrectedResultForSumCategoryGroupTotal(headerCategory.KategoriNr, correctionsList);
					// Each total is results plus corrections. For example, results 2.5 and 1.5
					// with a correction of -1 give 3.
					sum += corSum;

					// Only positive totals are kept. With a correction of -4 in the example above
					// the total is 0, so that category gets no entry.
					if(sum > 0)
					{
						summeringer.Add(headerCategory.KategoriNr, sum);
					}
				}
			}

			// Any totals the row held before are discarded.
			_resultatListe = summeringer;
		}

		/// <summary>
		/// Gets the total for corrections results in category group
		/// </summary>
		public double GetCorrectedResultForSumCategoryGroupTotal(int kategoriNr,
		                                                         List<CostCenterReportCorrectionsCargo> correctedResultsList)
		{
			double summa = 0;

			// A null corrections list gives a total of 0.
			if(correctedResultsList != null)
			{
				// Rows whose Korreksjonsverdi equals double.MinValue are left out of the sum.
				summa += correctedResultsList.Where(t => t.KategoriNr == kategoriNr).Where(
					t => Math.Abs(t.Korreksjonsverdi - double.MinValue) > 1e-05).Select(t => t.Korreksjonsverdi).Sum();
			}

			return summa;
		}

		/// <summary>
		/// Gets the total for results in category group
		/// </summary>
		public double GetResultForSumCategoryGroupTotal(int kategoriNr, List<CostCenterReportResultsCargo> resultList)
		{
			double summa = 0;

			if(resultList != null)
			{
				foreach(CostCenterReportResultsCargo resultRow in resultList)
				{
					if(resultRow.KategoriNr == kategoriNr)
					{
						// When KategoriDager is 0 the row adds DagligResultatResultat; otherwise
						// it adds DagligResultatDager.
						if(resultRow.KategoriDager == 0)
						{
							// A value equal to double.MinValue is skipped, so it adds nothing to
							// the total.
							if(Math.Abs(resultRow.DagligResultatResultat - double.MinValue) > 1e-05)
							{
								summa += resultRow.DagligResultatResultat;
							}
						}
						else
						{
							if(Math.Abs(resultRow.DagligResultatDager - double.MinValue) > 1e-05)
							{
								summa += resultRow.DagligResultatDager;
							}
						}
					}
				}
			}

			return summa;
		}

		// Properties
		public string GruppeNavn
		{
			get { return _gruppeNavn; }
			set { _gruppeNavn = value; }
		}

		public GeneriskIdOgVerdiListe<int, double> ResultatListe
		{
			get { return _resultatListe; }
			set { _resultatListe = value; }
		}

		public int Overtid
		{
			get { return _overtid; }
			set { _overtid = value; }
		}

		public int Skjema
		{
			get { return _skjema; }
			set { _skjema = value; }
		}

		public DateTime Dato
		{
			get { return _dato; }
			set { _dato = value; }
		}

		public string DatoNavn
		{
			get { return _datoNavn; }
			set { _datoNavn = value; }
		}

		public DateTime InnTid
		{
			get { return _innTid; }
			set { _innTid = value; }
		}

		public DateTime UtTid
		{
			get { return _utTid; }
			set { _utTid = value; }
		}

		public bool IsNewGroup
		{
			get { return _isNewGroup; }
			set { _isNewGroup = value; }
		}

		public bool IsSummary
		{
			get { return _isSummary; }
			set { _isSummary = value; }
		}

		public bool IsNewGroup1
		{
			get { return _isNewGroup1; }
			set { _isNewGroup1 = value; }
		}

		public bool IsSummary1
		{
			get { return _isSummary1; }
			set { _isSummary1 = value; }
		}

		public bool IsTillegg
		{
			get { return _isTillegg; }
			set { _isTillegg = value; }
		}

		public bool IsCorrection
		{
			get { return _isCorrection; }
			set { _isCorrection = value; }
		}

		public bool MedStempPar
		{
			get { return _medStempPar; }
			set { _medStempPar = value; }
		}

		public bool SummaryRow
		{
			get { return _summaryRow; }
			set { _summaryRow = value; }
		}
	}
}
