using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Lonn;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Ressurs.Avspomaneder;
using Calmeria.Cargo.Ressurs.Ferie;
using Calmeria.Cargo.Ressurs.Feriesarskilttimer;
using Calmeria.Cargo.Ressurs.HarAvspaserFritid;
using Calmeria.Cargo.Ressurs.IkkePlanlagtFravaer;
using Calmeria.Cargo.Ressurs.Overtid;
using Calmeria.Cargo.Ressurs.SykFravaerFib;
using Calmeria.Cargo.Ressurs.Syssupport.Ressurs.Overtid;
using Calmeria.Cargo.SkiftArbeidsplan;
using Calmeria.Cargo.Status;
using Calmeria.DataAccess.Ressurs.Ferie;
using Calmeria.DataAccess.Ressurs.Overtid;
using Calmeria.Service.Ansatt;
using Calmeria.Service.AnsettelseSluttIarbFormDate;
using Calmeria.Service.EgenmeldingEllerSyk;
using Calmeria.Service.Feature;
using Calmeria.Service.Felles;
using Calmeria.Service.Fravaer.Establishment;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Kjoretoy;
using Calmeria.Service.Lonn;
using Calmeria.Service.Resultat.DagligResultat;
using Calmeria.Service.Resultat.DagligResultat.Ressurs;
using Calmeria.Service.Ressurs.Avspomaneder;
using Calmeria.Service.Ressurs.Ferie;
using Calmeria.Service.Ressurs.Feriesarskilttimer;
using Calmeria.Service.Ressurs.HarAvspaserFritid;
using Calmeria.Service.Ressurs.IkkePlanlagtFravaer;
using Calmeria.Service.Ressurs.Overtid;
using Calmeria.Service.Ressurs.SykFravaerFib;
using Calmeria.Service.Ressurs.Syssupport.Ressurs;
using Calmeria.Service.Ressurs.Syssupport.Ressurs.Overtid;
using Calmeria.Service.SkiftArbeidsplan;
using Calmeria.Service.Status;
using SupportLibrary.Extensions;
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Fravaer.Establishment;


namespace Calmeria.Service.Fravaer
{
	/// <summary>
	/// Base for absence calculations. A subclass fills the protected inputs below and then produces
	/// one result from them in CalculateAbsence.
	/// </summary>
	public abstract class AbsenceCalculation
	{
		/// <summary>
		/// Planned absences and sick leaves together in one list; the daily results for other
		/// absence are held apart in NotPlannedOrSickLeaveAbsenceResults.
		/// </summary>
		protected List<AnsattPlanlagtFravaerCargo> PlannedAbsencesAndSickLeaves;
		protected List<DagligResultatTabellCargo> AllCalculatedDailyResults;
		protected List<DagligResultatTabellCargo> NotPlannedOrSickLeaveAbsenceResults;
		protected GeneriskIdOgCargoListe<int, FravaerskodeCargo> AllAbsenceCodes;
		protected RelationCargoList<HolidaysCargo> StatutoryHolidays;
		/// <summary>
		/// Keyed by a long id, each entry maps a date to the hours the work scheme gives for that
		/// date.
		/// </summary>
		protected Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> WorkHoursFromScheme;
		protected List<WtSystemCargo> WtSystemMappingList;
		/// <summary>
		/// One check setup per self-declaration type, so each type can hold at most one entry.
		/// </summary>
		protected Dictionary<EgenmeldingsTypeEnum, AbsenceCheck.AbsenceCheckCargo> AbsenceCheckSetup;
		protected EmployeeCargo EmployeeCargo;
		/// <summary>
		/// Vacation balances with and without pay are kept in separate lists.
		/// </summary>
		protected List<VacationHoursBalanceCargo> LastCalculatedVacationBalance;
		protected List<VacationHoursBalanceCargo> LastCalculatedVacationWithoutPayBalance;
		protected List<DagligResultatTabellCargo> VacationResults;
		protected int EmployerPeriod;
		protected DateTime EndDate;
		
		/// <summary>
		/// Code id lists used to tell self-declared sick days apart from sick leave.
		/// </summary>
		protected List<int> SelfDeclaredSickCodes;
		protected List<int> SickLeaveCodes;

		/// <summary>
		/// Runs the calculation over the inputs above; the fields carry no values until a subclass
		/// sets them.
		/// </summary>
		public abstract CalculatedAbsencesCargo CalculateAbsence();
	}

}
