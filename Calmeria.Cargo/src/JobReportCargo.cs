/*
 * Holds the selection for a job report: the employees, the jobs to include, a sort order, and two
 * output switches. The settings travel to report code through the RapportCargoBase properties and
 * the ones declared here. Both constructors fix the report type to JobReport because the base
 * exposes RapportType without a setter.
 */
using System;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Sikkerhet;

namespace Calmeria.Cargo
{
	[Serializable]
	public class JobReportCargo : RapportCargoBase
	{
		private RelationCargoList<JobbCargo> _jobList;
		private GeneriskIdOgVerdiListe<int, string> _sortingList;
		private bool _medAntallOgVrak;
		private bool _skrivStemplingspar;

		/// <summary>
		/// Leaves MedAntallOgVrak and SkrivStemplingspar false and creates empty lists, so every
		/// list property is non-null after this constructor.
		/// </summary>
		public JobReportCargo()
		{
			// Replaces the list that the base field initializer already created with a fresh empty
			// one.
			this._employeeList = new EmployeeAssignmentCargoDictionaryList();
			this._jobList = new RelationCargoList<JobbCargo>();
			this._sortingList = new GeneriskIdOgVerdiListe<int, string>();
			this._rapportType = RapportTypeEnum.JobReport;
		}

		/// <summary>
		/// Stores the given lists by reference, so later changes by the caller show through these
		/// properties, and a null argument stays null.
		/// </summary>
		public JobReportCargo(EmployeeAssignmentCargoDictionaryList employeeList, RelationCargoList<JobbCargo> jobList, GeneriskIdOgVerdiListe<int, string> sortingList, bool medAntallOgVrak, bool skrivStemplingspar)
		{
			this._employeeList = employeeList;
			this._jobList = jobList;
			this._sortingList = sortingList;
			this._medAntallOgVrak = medAntallOgVrak;
			this._skrivStemplingspar = skrivStemplingspar;
			this._rapportType = RapportTypeEnum.JobReport;
		}

		public RelationCargoList<JobbCargo> JobList
		{
			get { return this._jobList; }
			set { this._jobList = value; }
		}

		public GeneriskIdOgVerdiListe<int, string> SortingList
		{
			get { return this._sortingList; }
			set { this._sortingList = value; }
		}

		public bool MedAntallOgVrak
		{
			get { return this._medAntallOgVrak; }
			set { this._medAntallOgVrak = value; }
		}

		public bool SkrivStemplingspar
		{
			get { return this._skrivStemplingspar; }
			set { this._skrivStemplingspar = value; }
		}
	}
}
