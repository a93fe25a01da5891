/*
 * Holds the selection for a cost-center report. It keeps a sort list and four lists of cost-center
 * level entries, plus a setup id, user id and job list. KstedNivaaDataCargo is the element type of
 * those four lists. It tracks its own new/changed state through IPersistable so that persistence
 * code can tell which entries to insert or update.
 */
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Sikkerhet;
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class KostnadStedRapportCargo : RapportCargoBase
	{
		/// <summary>
		/// Four separate level lists, one for each of the numbered levels 1 to 4; the class does
		/// not enforce that an entry's NivaaId matches the list it sits in.
		/// </summary>
		private GeneriskIdOgVerdiListe<int, string> _kstedNivaaSortListe;
		private RelationCargoList<KstedNivaaDataCargo> _kstedNivaaDataListe1;
		private RelationCargoList<KstedNivaaDataCargo> _kstedNivaaDataListe2;
		private RelationCargoList<KstedNivaaDataCargo> _kstedNivaaDataListe3;
		private RelationCargoList<KstedNivaaDataCargo> _kstedNivaaDataListe4;
		/// <summary>
		/// Not created by either constructor, so JobbCargoListe is null until a caller sets it.
		/// </summary>
		private RelationCargoList<JobbCargo> _jobbCargoListe;
		private int _oppsettId;
		private string _brukerId;

		/// <summary>
		/// Creates the sort list and the four level lists, but leaves _jobbCargoListe and _brukerId
		/// null and _oppsettId zero.
		/// </summary>
		public KostnadStedRapportCargo()
		{
			this._kstedNivaaSortListe = new GeneriskIdOgVerdiListe<int, string>();
			this._kstedNivaaDataListe1 = new RelationCargoList<KstedNivaaDataCargo>();
			this._kstedNivaaDataListe2 = new RelationCargoList<KstedNivaaDataCargo>();
			this._kstedNivaaDataListe3 = new RelationCargoList<KstedNivaaDataCargo>();
			this._kstedNivaaDataListe4 = new RelationCargoList<KstedNivaaDataCargo>();
			this._rapportType = RapportTypeEnum.KostnadstedRapport;
		}

		/// <summary>
		/// Stores all lists by reference without copying; JobbCargoListe and BrukerId are not
		/// parameters and stay null.
		/// </summary>
		public KostnadStedRapportCargo(int oppsettId, EmployeeAssignmentCargoDictionaryList employeeList, GeneriskIdOgVerdiListe<int, string> kstedNivaaSortListe, RelationCargoList<KstedNivaaDataCargo> liste1, RelationCargoList<KstedNivaaDataCargo> liste2, RelationCargoList<KstedNivaaDataCargo> liste3, RelationCargoList<KstedNivaaDataCargo> liste4)
		{
			this._oppsettId = oppsettId;
			this._employeeList = employeeList;
			this._kstedNivaaSortListe = kstedNivaaSortListe;
			this._kstedNivaaDataListe1 = liste1;
			this._kstedNivaaDataListe2 = liste2;
			this._kstedNivaaDataListe3 = liste3;
			this._kstedNivaaDataListe4 = liste4;
			this._rapportType = RapportTypeEnum.KostnadstedRapport;
		}

		public GeneriskIdOgVerdiListe<int, string> KstedNivaaSortListe
		{
			get { return this._kstedNivaaSortListe; }
			set { this._kstedNivaaSortListe = value; }
		}

		public int OppsettId
		{
			get { return this._oppsettId; }
			set { this._oppsettId = value; }
		}

		public string BrukerId
		{
			get { return this._brukerId; }
			set { this._brukerId = value; }
		}

		public RelationCargoList<KstedNivaaDataCargo> KstedNivaaDataListe1
		{
			get { return this._kstedNivaaDataListe1; }
			set { this._kstedNivaaDataListe1 = value; }
		}

		public RelationCargoList<KstedNivaaDataCargo> KstedNivaaDataListe2
		{
			get { return this._kstedNivaaDataListe2; }
			set { this._kstedNivaaDataListe2 = value; }
		}

		public RelationCargoList<KstedNivaaDataCargo> KstedNivaaDataListe3
		{
			get { return this._kstedNivaaDataListe3; }
			set { this._kstedNivaaDataListe3 = value; }
		}

		public RelationCargoList<KstedNivaaDataCargo> KstedNivaaDataListe4
		{
			get { return this._kstedNivaaDataListe4; }
			set { this._kstedNivaaDataListe4 = value; }
		}

		public RelationCargoList<JobbCargo> JobbCargoListe
		{
			get { return this._jobbCargoListe; }
			set { this._jobbCargoListe = value; }
		}
	}

	/// <summary>
	/// One cost-center entry at a given level, with its id, display name and the level data cargo
	/// it belongs to.
	/// </summary>
	[Serializable]
	public class KstedNivaaDataCargo : IPersistable
	{
		private int _nivaaId;
		private int _kstedId;
		private string _navn = string.Empty;
		private Kostnadssted.CostCenterLevelDataCargo _levelDataCargo;
		private bool _isNew;
		private bool _isChanged;

		/// <summary>
		/// A default-built entry counts as new, meaning it is not yet stored; IsChanged stays
		/// false.
		/// </summary>
		public KstedNivaaDataCargo()
		{
			this._isNew = true;
		}

		/// <summary>
		/// An entry built from existing data counts as stored and unchanged.
		/// </summary>
		public KstedNivaaDataCargo(int nivaaId, int kstedId, string navn, Kostnadssted.CostCenterLevelDataCargo cargo)
		{
			this._nivaaId = nivaaId;
			this._kstedId = kstedId;
			this._navn = navn;
			this._levelDataCargo = cargo;
			this._isNew = false;
			this._isChanged = false;
		}

		public int NivaaId
		{
			get { return this._nivaaId; }
			set { this._nivaaId = value; }
		}

		public int KstedId
		{
			get { return this._kstedId; }
			set { this._kstedId = value; }
		}

		public Kostnadssted.CostCenterLevelDataCargo LevelDataCargo
		{
			get { return this._levelDataCargo; }
			set { this._levelDataCargo = value; }
		}

		public string Navn
		{
			get { return this._navn; }
			set { this._navn = value; }
		}

		/// <summary>
		/// No setter in this class sets IsChanged or clears IsNew; callers must set both flags
		/// themselves after editing or saving an entry.
		/// </summary>
		public bool IsChanged
		{
			get { return this._isChanged; }
			set { this._isChanged = value; }
		}

		public bool IsNew
		{
			get { return this._isNew; }
			set { this._isNew = value; }
		}
	}
}
