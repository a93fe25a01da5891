/*
 * Reads and writes period types and their periods through PeriodSqlDb, and also builds, names,
 * clips and validates period date ranges in memory. Each public data method passes a null
 * transaction to its internal overload. That overload gets a transaction from
 * DataHelper.GetTransactionObject, and only when it was given none does it abort on failure and
 * finalize afterwards; a caller that passes its own transaction keeps control of commit and
 * rollback. Saving an existing period type replaces all of its periods and regenerates the
 * deadline setups that use it, all in the same transaction. The helpers that generate and validate
 * periods use no transaction of their own, except that validation loads every stored period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AnsattTilordning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Grunndata
{
	[SuppressMessage("ReSharper", "InlineOutVariableDeclaration")]
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[Log]
	public class PeriodService : AbstractService
	{
		#region PeriodSql

		public void SavePeriodeDetails(PeriodeTypeCargo periodTypeCargo, PeriodeCargoListe periodList) => SavePeriodeDetails(periodTypeCargo, periodList, null);

		/// <summary>
		/// Checks the name first, so a duplicate type name throws before anything is written. A new
		/// type then gets an id from GetNextAvailablePeriodTypeId before it is inserted, and every
		/// period in periodList is stamped with that id. An existing type is updated, its stored
		/// periods are all deleted and periodList is inserted in their place, so periodList must
		/// hold the type's complete set of periods.
		/// </summary>
		internal void SavePeriodeDetails(PeriodeTypeCargo periodTypeCargo, PeriodeCargoListe periodList, ITransactionHelper transaction)
		{
			var transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				// This runs for new and existing types alike, with the type number passed along
				// with the name.
				if (PeriodSqlDb.CheckIfPeriodTypeNameExist(periodTypeCargo.PeriodeTypeNr, periodTypeCargo.PeriodeTypeNavn, transactionHelper))
				{
					throw new ConstraintException(
						"Error: Period Type name=" + periodTypeCargo.PeriodeTypeNavn + "  already exist. Period Type ID =" +
						periodTypeCargo.PeriodeTypeNr + " not saved.");
				}

				if (periodTypeCargo.IsNew)
				{
					periodTypeCargo.PeriodeTypeNr = PeriodSqlDb.GetNextAvailablePeriodTypeId(transactionHelper);
					PeriodSqlDb.NewPeriodType(periodTypeCargo, transactionHelper);

					foreach (var item in periodList)
					{
						var cargo = item.Value;
						cargo.PeriodeType = periodTypeCargo.PeriodeTypeNr;
						PeriodSqlDb.NewPeriod(cargo, transactionHelper);
					}
				}
				else
				{
					PeriodSqlDb.UpdatePeriodType(periodTypeCargo, transactionHelper);
					// Deleting before reinserting lets the same period numbers be written again
					// without clashing with the old rows.
					PeriodSqlDb.DeletePeriod(periodTypeCargo.PeriodeTypeNr, transactionHelper);

					foreach (var item in periodList)
					{
						var cargo = item.Value;
						cargo.PeriodeType = periodTypeCargo.PeriodeTypeNr;
						PeriodSqlDb.NewPeriod(cargo, transactionHelper);
					}

					// Regenerate deadline setups for all employees employee groups and teams using the period setup
					var oppsettService = new OppsettService();
					// This runs in the same transaction as the period rewrite, so a failure here
					// also rolls back the new periods when this method owns the transaction.
					oppsettService.RegenerateDeadlineSetupsUsingPeriodSetupId(periodTypeCargo.PeriodeTypeNr, transactionHelper);
				}
			}
			catch
			{
				// A transaction supplied by the caller is not aborted here; the exception is
				// rethrown and the caller decides.
				if (null == transaction)
					transactionHelper.Abort();
				throw;
			}
			finally
			{
				if (null == transaction)
					transactionHelper.FinalizeTransaction();
			}
		}

		/// <summary>
		/// Wrapper API for DeletePeriodeDetails(int periodTypeId, ITransactionHelper transaction)
		/// For test cases and where Transaction is not used    
		/// </summary> 
		public int DeletePeriodeDetails(int periodTypeId) => DeletePeriodeDetails(periodTypeId, null);

		/// <summary>
		/// Refuses to delete a type that deadline setups still use, and throws
		/// InvalidOperationException with a resource message. Otherwise it deletes the type's
		/// periods before the type itself and returns the value from DeletePeriodType.
		/// </summary>
		internal int DeletePeriodeDetails(int periodTypeId, ITransactionHelper transaction)
		{
			var transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				if (PeriodSqlDb.PeriodSetupIdIsInUseByDeadlineSetups(periodTypeId, transactionHelper))
				{
					throw new InvalidOperationException(WinTid.PeriodInUseByDeadlineSetups);
				}

				PeriodSqlDb.DeletePeriod(periodTypeId, transactionHelper);
				var result = PeriodSqlDb.DeletePeriodType(periodTypeId, transactionHelper);

				return result;
			}
			catch
			{
				if (null == transaction)
					transactionHelper.Abort();
				throw;
			}
			finally
			{
				if (null == transaction)
					transactionHelper.FinalizeTransaction();
			}
		}

		public int GetNextAvailablePeriodTypeId() => GetNextAvailablePeriodTypeId(null);

		internal int GetNextAvailablePeriodTypeId(ITransactionHelper transaction)
		{
			var transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				var id = PeriodSqlDb.GetNextAvailablePeriodTypeId(transactionHelper);
				return id;
			}
			catch
			{
				if (null == transaction)
					transactionHelper.Abort();
				throw;
			}
			finally
			{
				if (null == transaction)
					transactionHelper.FinalizeTransaction();
			}
		}

		public GeneriskIdOgCargoListe<int, PeriodeTypeCargo> ListPeriodeType() => ListPeriodeType(null);

		internal static GeneriskIdOgCargoListe<int, PeriodeTypeCargo> ListPeriodeType(ITransactionHelper transaction)
		{
			var transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				var list = PeriodSqlDb.ListPeriodeType(transactionHelper);
				return list;
			}
			catch
			{
				if (null == transaction)
					transactionHelper.Abort();
				throw;
			}
			finally
			{
				if (null == transaction)
					transactionHelper.FinalizeTransaction();
			}
		}

		public PeriodeCargoListe ListPeriods() => ListPeriods(null);

		internal PeriodeCargoListe ListPeriods(ITransactionHelper transaction)
		{
			var transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				var list = PeriodSqlDb.ListPeriods(transactionHelper);
				return list;
			}
			catch
			{
				if (null == transaction)
					transactionHelper.Abort();
				throw;
			}
			finally
			{
				if (null == transaction)
					transactionHelper.FinalizeTransaction();
			}
		}

		public void DeletePeriods(DateTime endsBefore) => DeletePeriods(endsBefore, null);

		internal void DeletePeriods(DateTime endsBefore, ITransactionHelper transaction)
		{
			var transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				PeriodSqlDb.DeletePeriods(endsBefore, transactionHelper);
			}
			catch
			{
				if (null == transaction)
					transactionHelper.Abort();
				throw;
			}
			finally
			{
				if (null == transaction)
					transactionHelper.FinalizeTransaction();
			}
		}

		public PeriodeCargo GetPeriodById(int periodId) => GetPeriodById(periodId, null);

		internal PeriodeCargo GetPeriodById(int periodId, ITransactionHelper transaction)
		{
			var transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				var cargo = PeriodSqlDb.GetPeriodById(periodId, transactionHelper);
				return cargo;
			}
			catch
			{
				if (null == transaction)
					transactionHelper.Abort();
				throw;
			}
			finally
			{
				if (null == transaction)
					transactionHelper.FinalizeTransaction();
			}
		}

		public void GetPeriodDatesForPosition(
			DateTime fromDate,
			DateTime toDate,
			long positionId,
			out DateTime adjustedFromDate,
			out DateTime adjustedToDate)
			=> GetPeriodDatesForPosition(fromDate, toDate, positionId, null, out adjustedFromDate, out adjustedToDate);

		/// <summary>
		/// Return fromDate and toDate adjusted to the start and end dates of the given position.
		/// </summary>
		internal void GetPeriodDatesForPosition(
			DateTime fromDate,
			DateTime toDate,
			long positionId,
			ITransactionHelper transaction,
			out DateTime adjustedFromDate,
			out DateTime adjustedToDate)
		{
			var transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				// Loads the position in the same transaction, then clips the requested range to
				// the position's start and end dates with GetAdjustedPeriodDatesForPosition.
				var employeeService = new EmployeeService();
				var position = employeeService.GetEmployeePositionCargo(positionId, transactionHelper);
				var period = GetAdjustedPeriodDatesForPosition(fromDate, toDate, position.StartDate, position.EndDate);
				adjustedFromDate = period.adjustedFromDate;
				adjustedToDate = period.adjustedToDate;
			}
			catch
			{
				if (null == transaction)
					transactionHelper.Abort();
				throw;
			}
			finally
			{
				if (null == transaction)
					transactionHelper.FinalizeTransaction();
			}
		}



		/// <summary>
		/// Narrows the range only where the position starts or ends strictly inside it. Example:
		/// range 1–31 Jan, position 10–20 Jan gives 10–20 Jan. A position starting on 1 Jan or
		/// ending on 31 Jan leaves that end unchanged. A position lying wholly outside the range
		/// also leaves it unchanged, so the result is never empty or reversed.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public (DateTime adjustedFromDate, DateTime adjustedToDate) GetAdjustedPeriodDatesForPosition(DateTime fromDate, DateTime toDate, DateTime positionStartDate, DateTime positionEndDate)
		{
			var adjustedFromDate = fromDate;
			var adjustedToDate = toDate;

			// An end date equal to the min-value constant is skipped, so it never clips the range.
			if (positionEndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && positionEndDate >= fromDate && positionEndDate < toDate)
				adjustedToDate = positionEndDate;

			if (positionStartDate <= toDate && positionStartDate > fromDate)
				adjustedFromDate = positionStartDate;

			return (adjustedFromDate, adjustedToDate);
		}


		public PeriodeCargoListe GetPeriodForPeriodType(int periodTypeId) => GetPeriodForPeriodType(periodTypeId, null);

		internal PeriodeCargoListe GetPeriodForPeriodType(int periodTypeId, ITransactionHelper transaction)
		{
			var transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				var periodCargoList = PeriodSqlDb.GetPeriodForPeriodType(periodTypeId, transactionHelper);
				return periodCargoList;
			}
			catch
			{
				if (null == transaction)
					transactionHelper.Abort();
				throw;
			}
			finally
			{
				if (null == transaction)
					transactionHelper.FinalizeTransaction();
			}
		}

		public static List<PeriodeCargo> ListNumberOfPeriodsUpToDateForPeriodType(int periodTypeId,
			int nrOfPeriods, DateTime? endDate = null)
			=> ListNumberOfPeriodsUpToDateForPeriodType(periodTypeId, nrOfPeriods, null, endDate);

		/// <summary>
		/// When endDate is null, today's date from TimeProvider.CurrentTime is used.
		/// </summary>
		internal static List<PeriodeCargo> ListNumberOfPeriodsUpToDateForPeriodType(int periodTypeId,
			int nrOfPeriods, ITransactionHelper transaction, DateTime? endDate = null)
			=> transaction.TransactionWrapper(t =>
				PeriodSqlDb.ListNumberOfPeriodsUpToDateForPeriodType(periodTypeId, nrOfPeriods, endDate ?? TimeProvider.CurrentTime.Today(), t));

		/// <summary>
		/// Splits the range into intervals of one calendar month each, and cuts the last one down
		/// to endDate. Example: 15 Jan to 1 Mar gives 15 Jan–14 Feb and 15 Feb–1 Mar. If startDate
		/// is not before endDate, the list is empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public List<DateTimeInterval> CreateMonthlyPeriodDates(DateTime startDate, DateTime endDate)
		{
			var result = new List<DateTimeInterval>();
			var current = startDate;
			while (current < endDate)
			{
				// AddMonths clamps to the end of a shorter month, so a start of 31 Jan gives an
				// end of 27 Feb in a non-leap year, and the next interval starts on 28 Feb.
				var newPeriod = new DateTimeInterval(current, current.AddMonths(1).AddDays(-1), false);
				// The next start comes from the end before it is clipped, so after the clipped
				// last interval the loop condition fails.
				current = newPeriod.End.AddDays(1);
				if (newPeriod.End > endDate)
				{
					newPeriod.End = endDate;
				}

				result.Add(newPeriod);
			}

			return result;
		}


		/// <summary>
		/// Builds unsaved PeriodeCargo items for periodTypeNr. Month types get one period per
		/// interval from CreateMonthlyPeriodDates. Every other type gets consecutive 14-day
		/// periods. Ids are built as digit strings from the year and a counter, so StartPeriod must
		/// be all digits or int.Parse and Convert.ToInt32 throw.
		/// </summary>
		public List<PeriodeCargo> GeneratePeriods(GeneratePeriodSettingCargo periodSettingCargo, int periodTypeNr)
		{
			var name = string.Empty;
			var nr = string.Empty;
			var nrPart = string.Empty;
			var curYear = periodSettingCargo.StartPeriod.ToString();
			var n = 1;
			var subLength = 0;
			var m = 1;
			var generatePeriodCargoList = new List<PeriodeCargo>();

			if (periodSettingCargo.PeriodeType == (int)Calmeria.Cargo.PeriodTypeEnum.Month)
			{
				if (periodSettingCargo.NamingPeriodMonth == NamingPeriodMonth.YearMonthFebruary)
				{
					m = 2;
				}

				int year;
				int month;
				// With no usable year in StartPeriod, the year comes from FromDate and the month
				// starts at 1. subLength stays 0, so month numbers are not zero-padded (for
				// example 20241, then 202410).
				if (string.IsNullOrEmpty(curYear) || curYear.Length < 4)
				{
					year = periodSettingCargo.FromDate.Year;
					month = 1;
				}
				else
				{
					// StartPeriod is read as yyyy followed by a month. For example, 202403 gives
					// year 2024, month 3 and a pad width of 2.
					year = int.Parse(curYear.Substring(0, 4));

					if (curYear.Length > 4)
					{
						subLength = curYear.Length - 4;
						month = int.Parse(curYear.Substring(4, curYear.Length - 4));
					}
					else
					{
						month = 1;
					}
				}

				var curYearStr = year.ToString();
				// m starts at the StartPeriod month, plus one when names use the following month
				// (YearMonthFebruary).
				m += month - 1;
				var result = CreateMonthlyPeriodDates(periodSettingCargo.FromDate,
					periodSettingCargo.ToDate);
				if (result.Count > 0)
				{
					foreach (var dates in result)
					{
						// m counts naming months, starting at the StartPeriod month, or the month
						// after it when names use the next month.
						// When it reaches 13 the year rolls over and numbering restarts at month
						// 1.
						if (m == 13)
						{
							m = 1;
							month = 1;
							year++;
							curYearStr = year.ToString();
						}

						var monthStr = month.ToString().PadLeft(subLength, '0');
						// The id is the year followed by the padded month. With StartPeriod 202403
						// and standard naming, the ids run 202403, 202404, … with names such as
						// "2024 03" plus the March month name.
						var newId = Convert.ToInt32(curYearStr + monthStr);
						string nameToSet;
						if (periodSettingCargo.NamingPeriodMonth == NamingPeriodMonth.PeriodNrDates)
						{
							// The PeriodNrDates naming replaces the month name with the interval's
							// start and end dates, in the date format from the application
							// settings.
							nameToSet = curYearStr + " " + monthStr + " " + dates.Start.ToString(WebApplikasjonsInnstillinger.GetInstance().DatoFormat) + "/" + dates.End.ToString(WebApplikasjonsInnstillinger.GetInstance().DatoFormat);
						}
						else
						{
							nameToSet = curYearStr + " " + monthStr + " " + GetMonthName(m);
						}

						generatePeriodCargoList.Add(new PeriodeCargo(newId, periodTypeNr, nameToSet,
							dates.Start, dates.End));
						month++;
						m++;
					}
				}
			}
			else
			{
				DateTime fromDate;
				while (periodSettingCargo.FromDate <= periodSettingCargo.ToDate)
				{
					fromDate = periodSettingCargo.FromDate;
					// nrPart is the set of digits between the four-digit year and the last two
					// characters of StartPeriod; it is empty for a six-character value.
					if (curYear.Length >= 6)
					{
						nrPart = curYear.Substring(4, curYear.Length - 6);
					}

					var startOfWeekYear = periodSettingCargo.FromDate.Year.ToString(CultureInfo.InvariantCulture);
					// This advances FromDate on the caller's cargo itself, so the loop ends once
					// it passes ToDate, and the cargo's FromDate is changed after the call. Each
					// period covers 14 days, from fromDate to endOfWeek.
					periodSettingCargo.FromDate = periodSettingCargo.FromDate.AddDays(14);
					var endOfWeek = periodSettingCargo.FromDate.AddDays(-1);
					// This is the year of the next period's start, not of this period's end.
					var endOfWeekYear = periodSettingCargo.FromDate.Year.ToString(CultureInfo.InvariantCulture);

					if (periodSettingCargo.NamingPeriodDays == NamingPeriodDays.YearWeek)
					{
						var ci = new CultureInfo(WebApplikasjonsInnstillinger.GetInstance().Spraak);
						// Week numbers use the configured language's calendar, with the first full
						// week starting on Monday. The name shows the week of the first day and
						// the week of the last day.
						var weekStart = ci.Calendar.GetWeekOfYear(fromDate,
							CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);
						var weekEnd = ci.Calendar.GetWeekOfYear(endOfWeek,
							CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);
						// name holds the digit string that becomes the id (start year, nrPart, a
						// two-digit counter), and nr holds the display text.
						name = startOfWeekYear + nrPart +
						       n.ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
						nr = string.Format("{0} {1} {2}/{3}", fromDate.Year, WinTid.WinTid_Generell_Uke, weekStart,
							weekEnd);
					}
					else if (periodSettingCargo.NamingPeriodDays == NamingPeriodDays.PeriodNrDates)
					{
						name = startOfWeekYear + nrPart +
						       n.ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
						nr = name + " " + fromDate.ToString(WebApplikasjonsInnstillinger.GetInstance().DatoFormat) + "/" + endOfWeek.ToString(WebApplikasjonsInnstillinger.GetInstance().DatoFormat);
					}

					// The counter restarts at 1 when the next period starts in a different year
					// from this one. In that case the next id begins with the new year and ends in
					// 01.
					if (endOfWeekYear == startOfWeekYear)
					{
						n++;
					}
					else
					{
						n = 1;
					}

					var id = Convert.ToInt32(name);
					generatePeriodCargoList.Add(new PeriodeCargo(id, periodTypeNr, nr, fromDate, endOfWeek));
				}

			}

			return generatePeriodCargoList;
		}


		/// <summary>
		/// Maps 1–12 to the localized month names from the WinTid resources; any other number gives
		/// an empty string.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public string GetMonthName(int monthNo)
		{
			var month = string.Empty;
			switch (monthNo)
			{
				case 1:
					month = WinTid.January;
					break;
				case 2:
					month = WinTid.February;
					break;
				case 3:
					month = WinTid.March;
					break;
				case 4:
					month = WinTid.April;
					break;
				case 5:
					month = WinTid.May;
					break;
				case 6:
					month = WinTid.June;
					break;
				case 7:
					month = WinTid.July;
					break;
				case 8:
					month = WinTid.August;
					break;
				case 9:
					month = WinTid.September;
					break;
				case 10:
					month = WinTid.October;
					break;
				case 11:
					month = WinTid.November;
					break;
				case 12:
					month = WinTid.December;
					break;
			}

			return month;
		}


		/// <summary>
		/// Checks each period against the rules in order, and only the first rule a period breaks
		/// applies to it. That period is marked IsValid = false and its exception is remembered,
		/// replacing any earlier one. Periods that pass are not changed. A null list returns
		/// without checking anything, after the stored periods have already been loaded.
		/// </summary>
		[SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void ValidatePeriods(List<PeriodeCargo> periods, int periodId, int periodType, bool isNew = false,
			bool throwException = false)
		{
			ValidationException validationException = null;
			// ListPeriods is called without a transaction, so it opens and finalizes its own.
			var periodCargoList = ListPeriods().Values.ToList();

			if (periods == null)
				return;

			foreach (var period in periods)
			{
				// With throwException set, the first recorded error is thrown before the next
				// period is checked, so later periods are left unmarked. The check after the loop
				// covers a failure on the last period.
				if (throwException && validationException != null)
					throw validationException;

				if (string.IsNullOrEmpty(period.Navn))
				{
					validationException = new ValidationException("Period name is mandatory field")
					{
						ResourceName = "WinTid_Generell_PeriodNameIsMandatoryField"
					};
					period.IsValid = false;
				}
				else if (period.FraDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ||
						 period.TilDato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
				{
					validationException = new ValidationException("Dates are mandatory")
					{
						ResourceName = "WinTidBM_Generell_ObligatoriskeFelterMangler"
					};
					period.IsValid = false;
				}
				else if (period.FraDato >= period.TilDato)
				{
					validationException = new ValidationException("From date must be less than To date")
					{
						ResourceName = "Validation_FieldFromDateLessThanToDate"
					};
					period.IsValid = false;
				}
				else if (periodType == 1 && period.FraDato.DayOfWeek != DayOfWeek.Monday)
				{
					validationException = new ValidationException("Start date should start with Monday")
					{
						ResourceName = "Wintid_GeneratePeriods_MondayDate"
					};
					period.IsValid = false;
				}
				else if (periodCargoList.Any(x => x.PeriodeNr == period.PeriodeNr && (isNew || x.PeriodeType != periodId)))
				{
					validationException = new ValidationException("Period Nr already exist")
					{
						ResourceName = "Wintid_GeneratePeriods_PeriodNrAlreadyExist"
					};
					period.IsValid = false;
				}
			}

			if (throwException && validationException != null)
				throw validationException;
		}

		#endregion
	}
}
