/*
 * Holds the shared inputs for an absence calculation: an employee's planned absences and sick
 * leaves, calculated daily results, absence codes, statutory holidays, scheme work hours, vacation
 * balances, an employer period and an end date. Nothing here assigns these protected fields, so
 * setting them up is left to subclasses, which also implement CalculateAbsence to return a
 * CalculatedAbsencesCargo.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Resultat;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using SupportLibrary.Extensions;
using System;
using System.Collections.Generic;


namespace Calmeria.Service.Fravaer
{
	public abstract class AbsenceCalculation
	{
		protected List<AnsattPlanlagtFravaerCargo> PlannedAbsencesAndSickLeaves;
		protected List<DagligResultatTabellCargo> AllCalculatedDailyResults;
		protected List<DagligResultatTabellCargo> NotPlannedOrSickLeaveAbsenceResults;
		protected GeneriskIdOgCargoListe<int, FravaerskodeCargo> AllAbsenceCodes;
		protected RelationCargoList<HolidaysCargo> StatutoryHolidays;
		/// <summary>
		/// Keyed by a long id; each value holds work hours as doubles per date.
		/// </summary>
		protected Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> WorkHoursFromScheme;
		protected List<WtSystemCargo> WtSystemMappingList;
		protected Dictionary<EgenmeldingsTypeEnum, Cargo.AbsenceCheck.AbsenceCheckCargo> AbsenceCheckSetup;
		protected EmployeeCargo EmployeeCargo;
		protected List<VacationHoursBalanceCargo> LastCalculatedVacationBalance;
		protected List<VacationHoursBalanceCargo> LastCalculatedVacationWithoutPayBalance;
		protected List<DagligResultatTabellCargo> VacationResults;
		protected int EmployerPeriod;
		protected DateTime EndDate;
		
		protected List<int> SelfDeclaredSickCodes;
		protected List<int> SickLeaveCodes;

		public abstract CalculatedAbsencesCargo CalculateAbsence();
	}

}
