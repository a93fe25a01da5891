/*
 * Defines an int-keyed list of daily result table rows, an extension that builds one from any
 * sequence, and two plain daily result carriers. DailyResultCargo classifies itself by the sign of
 * JobNr and by the range of CategoryNr.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
	public class DagligResultatTabellListe : AbstractStatusChangingIdAndCargoDictionary<int, DagligResultatTabellCargo>
	{

	}

	public static class DagligResultatTabellListeExtensions
	{
		public static DagligResultatTabellListe ToDagligResultatTabellListe
			(this IEnumerable<DagligResultatTabellCargo> collection)
		{
			DagligResultatTabellListe list = new DagligResultatTabellListe();
			// Keys start at 1 and follow the sequence's enumeration order; an empty sequence gives
			// an empty list.
			int i = 1;
			foreach (DagligResultatTabellCargo cargo in collection)
			{
				list.Add(i++, cargo);
			}
			return list;
		}
	}

	public class DailyResultCargo
    {
        public string TypeName { get; set; }

        public double Result { get; set; }

        public long JobNr { get; set; }

        public int CategoryNr { get; set; }

        public double TotalResultBeforeInReg { get; set; }

        public double TotalResultAfterOutReg { get; set; }

        public double TotalResultBeforeInRegInDays { get; set; }

        public double TotalResultAfterOutRegInDays { get; set; }

        public ApprovalStatusEnum Approval { get; set; }

        /// <summary>
        /// The sign of JobNr selects exactly one of the three flags: 0 marks an attendance type
        /// result, a negative number a cost center result, and a positive one a job result.
        /// </summary>
        public bool IsAttendanceTypeResult { get { return JobNr == 0; } }

        public bool IsCostCenterResult { get { return JobNr < 0; } }

        public bool IsJobResult { get { return JobNr > 0; } }
		/// <summary>
		/// Returns true if the category is an absence category for the hours overview presentation
		/// </summary>
		public bool IsAbsenceCategory { get { return 1001 <= CategoryNr && CategoryNr <= 1999; } }

        public int CategoryType { get; set; }

        public string CategoryName { get; set; }

        public double Days { get; set; }

        public double Amount { get; set; }

        public double Correction { get; set; }

        public VisningsModusEnum CategoryDisplayMode { get; set; }

        public bool ShowCategory { get; set; }
    }

	/// <summary>
	/// Carries only a result, its category number and its date, without the type, job or approval
	/// details of DailyResultCargo.
	/// </summary>
	public class DailyResultCargoMini
	{
		public double Result { get; set; }

		public int CategoryNr { get; set; }

		public DateTime Date { get; set; }
	}
}
