/*
 * Reads calculation-scheme data from the database: the calculation times and calculation extras of
 * one or more schemes, the table of time types, and the calendars, calendar cycles, holiday
 * profiles, holiday shift profiles, shift plans, shift types and employees that refer to a given
 * scheme number. Twelve of the fourteen methods follow one pattern. They build SQL text with
 * parameter names from DataHelper and run it through an IDataHelper reader, either on its own when
 * the transaction argument is null or inside the caller's transaction. They map each row through a
 * column reader into cargo objects and close the reader in a finally block.
 * ListSchemesWithWorkingHoursByIdOrAll and IsSchemaUsedByShiftType use Dapper instead, the first
 * stitching a one-to-many join into scheme objects. Several usage lookups match a scheme number
 * against both a regular and a production scheme column, binding the same value under two
 * parameter names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;

using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Beregning.SchemeListing;
using Calmeria.DataAccess.Beregning;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess {
    public partial class BeregningskjemaSqlDB : AbstractDataAccess {

        /// <summary>
        /// Henter alle data for Beregningstider
        /// </summary>
        /// <returns>List over alle Beregningstider</returns>
        public List<CalculationTimesCargo> ListCalculationTimesCargo(int calculationFormNr, ITransactionHelper transaction) {
            Log.TraceEntry(calculationFormNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<CalculationTimesCargo> calculationTimesCargoes = new List<CalculationTimesCargo>();

            // The scheme number is bound as a parameter rather than written into the text; sorting
            // by ber_tider_dag_nr makes the returned list follow day number ascending.
            string sqlText = "Select * from ber_tider where skjema_nr=" + DataHelper.GetParameterName("calculationFormNr") + " order by ber_tider_dag_nr asc";

            try {
                IDataParameter[] parameters = new IDataParameter[]
				{
					DataHelper.GetParameter("calculationFormNr", calculationFormNr)
				};

                // With a null transaction the reader runs standalone; otherwise it runs on the
                // given transaction so the read takes part in the caller's unit of work. The same
                // branch appears in every reader-based method here.
                if (transaction == null) {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlText, parameters);
                } else {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, parameters);
                }

                // The column reader is created once over the shared reader before the loop, and
                // its properties are read for each row after Read has advanced that reader.
                CalculationTimesReader calculationTimesReader = new CalculationTimesReader(reader);

                while (reader.Read()) {
                    // One cargo per row, built from eight column values; the argument order has to
                    // match the CalculationTimesCargo constructor.
                    CalculationTimesCargo calculationTimesCargo = new CalculationTimesCargo(calculationTimesReader.CalculationTimeFromTime, calculationTimesReader.TimeTypeNr,
                     calculationTimesReader.SchemaNr, calculationTimesReader.CalculationTimeDayNumber, calculationTimesReader.CategoryNr, calculationTimesReader.CalculationTimesName,
                     calculationTimesReader.CalculationRoundingBefore, calculationTimesReader.CalculationRoundingAfter);
                    calculationTimesCargoes.Add(calculationTimesCargo);
                }

            } catch (Exception e) {
                // Any failure in querying or mapping is rethrown as CouldNotFetchDataException,
                // carrying the scheme number in the message, the original as inner exception, and
                // a resource name key for the user-facing text. The finally block still closes the
                // reader first.
                CouldNotFetchDataException calculationEx = new CouldNotFetchDataException("Failed to retrive Calculation time list for schemas: " + calculationFormNr.ToString(), e);
                calculationEx.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw calculationEx;
            } finally {
                // The reader stays null when ExecuteReader itself threw, so Close is only called
                // on a reader that was opened.
                if (reader != null) {
                    reader.Close();
                }
            }

            // Reached only on success, since the catch always throws.
            Log.TraceExit(calculationTimesCargoes);
            return calculationTimesCargoes;
        }

        /// <summary>
        /// Henter beregningstider fra flere skjemaer samtidig
        /// </summary>
        public List<CalculationTimesCargo> ListCalculationTimeCargos(List<int> calculationFromNrs, ITransactionHelper transaction) {
            Log.TraceEntry(calculationFromNrs, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<CalculationTimesCargo> calculationTimesCargoes = new List<CalculationTimesCargo>();

            // An empty list of scheme numbers returns an empty result before any SQL is built, so
            // no query with an empty IN list is ever sent.
            if (calculationFromNrs.Count == 0) {
                Log.TraceExit(calculationTimesCargoes);
                return calculationTimesCargoes;
            }

            // ExecuteReader gets no parameters here, so the scheme numbers end up in the SQL text
            // through ExpandInClause filling {0} of the template.
            string schemeIdFilter = SQLHelper.ExpandInClause("skjema_nr IN({0})", calculationFromNrs);
            // Unlike the single-scheme method, only rows with time type 100 or 101 are returned.
            // Ordering is by day number alone, so rows of different schemes are interleaved in the
            // list.
            var sqlText = $"Select * from ber_tider WHERE ({schemeIdFilter}) and (ber_tids_typer_nr = 100 or ber_tids_typer_nr = 101)  order by ber_tider_dag_nr asc";

            // There is no catch block, so exceptions reach the caller unwrapped, unlike
            // ListCalculationTimesCargo; the reader is still closed.
            try {
                if (transaction == null) {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlText);
                } else {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText);
                }

                CalculationTimesReader calculationTimesReader = new CalculationTimesReader(reader);

                while (reader.Read()) {
                    CalculationTimesCargo calculationTimesCargo = new CalculationTimesCargo(calculationTimesReader.CalculationTimeFromTime, calculationTimesReader.TimeTypeNr,
                        calculationTimesReader.SchemaNr, calculationTimesReader.CalculationTimeDayNumber, calculationTimesReader.CategoryNr, calculationTimesReader.CalculationTimesName,
                        calculationTimesReader.CalculationRoundingBefore, calculationTimesReader.CalculationRoundingAfter);
                    calculationTimesCargoes.Add(calculationTimesCargo);
                }
            } finally {
                if (reader != null) {
                    reader.Close();
                }
            }

            Log.TraceExit(calculationTimesCargoes);
            return calculationTimesCargoes;
        }

		// denna metode henter ut flere scheman med samlet arbeidstid på kun en sql-spørring
		/// <summary>
		/// Henter beregningsskjema med arbeidstimer 
		/// </summary>
		[Log]
		public List<SchemeWithCalculationTimesCargo> ListSchemesWithWorkingHoursByIdOrAll(List<int> schemeIds, ITransactionHelper t) {
			// SQL expression turning the WorkLength time value into decimal hours rounded to two
			// places. For 07:30:00 it gives 7 + 30/60 = 7.5, and for 07:20:00 it gives 7 + 0.333 =
			// 7.33. The casts to FLOAT keep minute/60 from becoming integer division, which would
			// drop everything below a whole hour.
			var workHoursCalculation = $@"ROUND((DATEPART(hour, {CalculationSchemeTableColumns.WorkLength}))
                    + (CAST(DATEPART(minute, {CalculationSchemeTableColumns.WorkLength}) AS FLOAT) / 60)
                    + (CAST(DATEPART(second, {CalculationSchemeTableColumns.WorkLength}) AS FLOAT) / 60 / 60), 2)";
			// For a null or empty schemeIds the comparison is false (null?.Count > 0 evaluates to
			// false), the filter is null and interpolates as nothing, so every scheme is returned.
			// Otherwise an AND ... IN clause is appended after WHERE 1=1.
			var schemeIdFilter = (schemeIds?.Count > 0) ? SQLHelper.ExpandInClause("AND bs.skjema_nr IN({0})", schemeIds) : null;
			// The time-type condition sits in the LEFT JOIN's ON clause rather than the WHERE
			// clause, so schemes without type 100 or 101 times still come back once with null time
			// columns. {100} and {101} interpolate the literal numbers into the text.
			var sqlText = $@"SELECT bs.skjema_nr as Id, bs.skjema_navn as Name, kort_snavn as ShortName, {workHoursCalculation} as WorkHours,
                           bt.skjema_nr, bt.ber_tider_fra_klokke AS CalculationTimeFromTime, bt.ber_tider_dag_nr AS CalculationTimeDayNumber, bt.ber_tids_typer_nr AS TimeTypeNr
                    FROM beregningsskjema bs
                    LEFT JOIN ber_tider bt ON bs.skjema_nr = bt.skjema_nr AND (
                        bt.ber_tids_typer_nr = {100}
                        OR bt.ber_tids_typer_nr = {101}
                    )
                    WHERE 1=1 {schemeIdFilter}";
			// The join yields one row per matching time, so this dictionary keeps a single scheme
			// object per Id and collects the times onto it.
			var schemeDict = new Dictionary<int, SchemeWithCalculationTimesCargo>();

			// Dapper builds a scheme object and a time object from each joined row, split by the
			// splitOn columns. The list Query returns is discarded; the result comes from
			// schemeDict. This method dereferences t directly, so unlike the others it needs a
			// non-null transaction helper.
			t.Connection.Query<SchemeWithCalculationTimesCargo, CalculationTimesCargo, SchemeWithCalculationTimesCargo>(
				sql: sqlText,
				map: (sc, time) => {
					// The first row for an Id stores that row's scheme instance; later rows for
					// the same Id reuse it, so e.g. three time rows for scheme 5 end up on one
					// object with three Times entries.
					if (!schemeDict.TryGetValue(sc.Id, out var scheme)) {
						schemeDict.Add(sc.Id, sc);
						scheme = sc;
					}
					// The time is null for a scheme row the LEFT JOIN left without times; no entry
					// is then added for that row.
					if (time != null)
						scheme.Times.Add(time);
					return scheme;
				},
				param: null,
				transaction: t.Transaction,
				splitOn: "skjema_nr, CalculationTimeFromTime"
			);

			// The SQL has no ORDER BY, so no particular order of schemes is imposed here.
			return schemeDict.Values.AsList();
		}

		/// <summary>
		/// Henter CalculationTimeTypesCargo eks TidsTyper til både Beregning (Tider) og Presentasjon
		/// </summary>
		public GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> ListCalculationTimeTypesCargo(ITransactionHelper transaction) {
			Log.TraceEntry(transaction);
			var dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;
			// Keyed by type number; Add throws if ber_tids_typer ever returned the same number
			// twice.
			Dictionary<int, CalculationTimeTypesCargo> calculationTimeTypesCargoes = new Dictionary<int, CalculationTimeTypesCargo>();

			var sqlText = "Select * from ber_tids_typer";

			try {
				if (transaction == null) {
					reader = dataHelper.ExecuteReader(CommandType.Text, sqlText);
				} else {
					reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText);
				}

				CalculationTimeTypesReader calculationTimeTypesReader = new CalculationTimeTypesReader(reader);

				while (reader.Read()) {
					var cargo=new CalculationTimeTypesCargo(calculationTimeTypesReader.BerTidsTyperNr, calculationTimeTypesReader.BerTidsTyperNavn, 
						calculationTimeTypesReader.PaakrevetKategori, calculationTimeTypesReader.DefaultKategori);
					calculationTimeTypesCargoes.Add(cargo.BerTidsTyperNr, cargo);
				}
				// The result is built, traced and returned inside the try, so the finally closes
				// the reader after the return value is ready.
				GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> returnCalculationTimeCargos=new GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo>(calculationTimeTypesCargoes, false);
				Log.TraceExit(returnCalculationTimeCargos);
				return returnCalculationTimeCargos;
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Kalenderverdilisten
		/// </summary>
		public GeneriskIdOgVerdiListe<int, string> ListCalendarsUsedByCalculationForm(int calculationFormNr, ITransactionHelper transaction) {
			Log.TraceEntry(calculationFormNr, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;
			// Two parameter names carry the same value because the SQL uses the scheme number
			// twice, and each placeholder gets its own parameter.
			int argLength = 2;
			String[] args = new String[argLength];

			args[0] = "calculationFormNr";
			args[1] = "calculationFormNr1";

			// Matches calendars whose kalender_data rows name the scheme in either skjema_nr or
			// skjema_nr_prod. For form 7 both parameters are 7, so a row with skjema_nr 3 and
			// skjema_nr_prod 7 counts. DISTINCT collapses the many data rows per calendar, and the
			// columns are aliased Id and Navn, the names IdOgNavnReader exposes.
			string sqlText = "Select distinct kalender_data.kalender_nr Id,kalender.kalender_navn Navn " +
			"from kalender_data,kalender " +
			"where (kalender_data.kalender_nr=kalender.kalender_nr) " +
			"and ((kalender_data.skjema_nr=" + DataHelper.GetParameterName(args[0]) + ")" +
			"or (kalender_data.skjema_nr_prod=" + DataHelper.GetParameterName(args[1]) + "))";

			try {
				IDataParameter[] parameters = new IDataParameter[]
				{
					DataHelper.GetParameter(args[0], calculationFormNr),
					DataHelper.GetParameter(args[1], calculationFormNr)
				};


				if (transaction == null) {
					reader = dataHelper.ExecuteReader(CommandType.Text, sqlText, parameters);
				} else {
					reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, parameters);
				}

				IdOgNavnReader idnavnReader = new IdOgNavnReader(reader);

				Dictionary<int, string> calendarDictionary = new Dictionary<int, string>();

				while (reader.Read()) {
					// Dictionary.Add throws on a repeated Id, so each Id must appear only once in
					// the result set.
					calendarDictionary.Add(idnavnReader.Id, idnavnReader.Navn);
				}
				GeneriskIdOgVerdiListe<int, string> GeneriskIdOgVerdiListe = new GeneriskIdOgVerdiListe<int, string>(calendarDictionary);

				Log.TraceExit(GeneriskIdOgVerdiListe);
				return GeneriskIdOgVerdiListe;
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Kalendersyklusverdilisten
		/// </summary>
		public GeneriskIdOgVerdiListe<int, string> ListCalendarCyclesUsedByCalculationForm(int calculationFormNr, ITransactionHelper transaction) {
			Log.TraceEntry(calculationFormNr, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;
			int argLength = 2;
			String[] args = new String[argLength];

			args[0] = "calculationFormNr";
			args[1] = "calculationFormNr1";

			// Same two-parameter pattern as the calendar lookup, here over kal_syklus;
			// skjema_nr_prod is written unqualified.
			string sqlText = "SELECT DISTINCT kalender.kalender_nr Id,kalender.kalender_navn Navn FROM kalender JOIN kal_syklus ON kalender.kalender_nr=kal_syklus.kalender_nr " +
				"WHERE kal_syklus.skjema_nr=" + DataHelper.GetParameterName(args[0]) + " OR skjema_nr_prod=" + DataHelper.GetParameterName(args[1]);

			try {
				IDataParameter[] parameters = new IDataParameter[]
				{
					DataHelper.GetParameter(args[0], calculationFormNr),
					DataHelper.GetParameter(args[1], calculationFormNr)
				};


				if (transaction == null) {
					reader = dataHelper.ExecuteReader(CommandType.Text, sqlText, parameters);
				} else {
					reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, parameters);
				}

				IdOgNavnReader idnavnReader = new IdOgNavnReader(reader);

				Dictionary<int, string> calendarCycleDictionary = new Dictionary<int, string>();

				while (reader.Read()) {
					calendarCycleDictionary.Add(idnavnReader.Id, idnavnReader.Navn);
				}
				GeneriskIdOgVerdiListe<int, string> calendarCycleList = new GeneriskIdOgVerdiListe<int, string>(calendarCycleDictionary);

				Log.TraceExit(calendarCycleList);
				return calendarCycleList;
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}
		}


		/// <summary>
		/// Variant of ListCalendarsUsedByCalculationForm that matches only kalender_data.skjema_nr,
		/// so a single parameter is enough.
		/// </summary>
		public GeneriskIdOgVerdiListe<int, string> ListCalendarsUsedByCalculationFormNoProduction(int calculationFormNr, ITransactionHelper transaction) {
			Log.TraceEntry(calculationFormNr, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;

			string sqlText = "Select distinct kalender_data.kalender_nr Id,kalender.kalender_navn Navn " +
			"from kalender_data,kalender " +
			"where kalender_data.kalender_nr=kalender.kalender_nr " +
			"and kalender_data.skjema_nr=" + DataHelper.GetParameterName("calculationFormNr");

			try {
				IDataParameter[] parameters = new IDataParameter[]
				{
					DataHelper.GetParameter("calculationFormNr", calculationFormNr)
				};


				if (transaction == null) {
					reader = dataHelper.ExecuteReader(CommandType.Text, sqlText, parameters);
				} else {
					reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, parameters);
				}

				IdOgNavnReader idnavnReader = new IdOgNavnReader(reader);

				Dictionary<int, string> calendarDictionary = new Dictionary<int, string>();

				while (reader.Read()) {
					calendarDictionary.Add(idnavnReader.Id, idnavnReader.Navn);
				}
				GeneriskIdOgVerdiListe<int, string> GeneriskIdOgVerdiListe = new GeneriskIdOgVerdiListe<int, string>(calendarDictionary);

				Log.TraceExit(GeneriskIdOgVerdiListe);
				return GeneriskIdOgVerdiListe;
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Henter Ansatte som bruker et schema
		/// </summary>
		public List<SchemeUsedByEmployeeCargo> ListEmployeesUsedBySchemeId(int schemeId, bool useProduction, ITransactionHelper transaction) {
			Log.TraceEntry(schemeId, useProduction, transaction);

			var dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;

			// The {0} placeholder sits inside the derived table that lists position numbers whose
			// ansatt_dato_mskjema equals the scheme; string.Format fills it with the optional
			// UNION below. The template contains no other braces, which string.Format would
			// otherwise treat as placeholders.
			var sqlTemplate = "\r\n        SELECT DISTINCT e.external_employee_id, ep.position_id, ep.employee_id, e.first_name, e.last_name FROM employee_position ep\r\n"
						+ "            INNER JOIN (\r\n"
						+ "                SELECT ad1.ansatt_nr, ad1.ansatt_dato_pskjema, ad1.ansatt_dato_mskjema FROM ansatt_dato ad1 WHERE ad1.ansatt_dato_mskjema = " + DataHelper.GetParameterName("schemeId") + " {0}" + "\r\n"
						+ "\t\t\t) ad on ad.ansatt_nr = ep.position_id\r\n"
						+ "\t        INNER JOIN employee e ON e.employee_id = ep.employee_id";

			try {
				var parameters = new List<IDataParameter>()
				{
					DataHelper.GetParameter("schemeId", schemeId)
				};

				string extraSql = "";
				// With useProduction the derived table also takes positions whose
				// ansatt_dato_pskjema equals the scheme, under a separate parameter name. UNION
				// ALL can repeat a position, but the outer SELECT DISTINCT collapses the
				// duplicates.
				if (useProduction) {
					extraSql = " UNION ALL SELECT ad2.ansatt_nr, ad2.ansatt_dato_pskjema, ad2.ansatt_dato_mskjema FROM ansatt_dato ad2 WHERE ad2.ansatt_dato_pskjema = " + DataHelper.GetParameterName("schemeId1") + " ";
					parameters.Add(DataHelper.GetParameter("schemeId1", schemeId));
				}

				// When useProduction is false, {0} is replaced by an empty string and only the
				// first SELECT remains.
				var sqlText = string.Format(sqlTemplate, extraSql);

				if (transaction == null) {
					reader = dataHelper.ExecuteReader(CommandType.Text, sqlText, parameters.ToArray());
				} else {
					reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, parameters.ToArray());
				}

				var employees = new List<SchemeUsedByEmployeeCargo>();

				// Columns are read by position in the outer SELECT order: 0 external id, 1
				// position id, 2 employee id, 3 first name, 4 last name. Reordering that SELECT
				// list breaks this mapping. The id columns are converted directly, while the names
				// go through Null2EmptyString.
				while (reader.Read()) {
					long externalEmployeeId = Convert.ToInt64(reader[0]);
					long positionId = Convert.ToInt64(reader[1]);
					int employeeId = Convert.ToInt32(reader[2]);
					string firstName = DataHelper.Null2EmptyString(reader[3]);
					string lastName = DataHelper.Null2EmptyString(reader[4]);
					var employee = new SchemeUsedByEmployeeCargo() { ExternalEmployeeId = externalEmployeeId, FirstName = firstName, LastName = lastName, PositionId = positionId, EmployeeId = employeeId };
					employees.Add(employee);
				}

				Log.TraceExit(employees);
				return employees;
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Henter helligdagsprofilene som er brukt i dette Beregningsskjemaet
		/// </summary>
		public GeneriskIdOgVerdiListe<int, string> ListHolidayProfilesUsedByCalculationForm(int calculationFormNr, ITransactionHelper transaction) {
			Log.TraceEntry(calculationFormNr, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;
			int argLength = 2;
			String[] args = new String[argLength];

			args[0] = "calculationFormNr";
			args[1] = "calculationFormNr1";

			// Holiday profiles linked through kal_hell rows whose skjema_nr or skjema_nr_prod
			// equals the form number, each bound under its own parameter name.
			string sqlText = "Select distinct hell_profil.hell_profil_nr Id,hell_profil.hell_profil_navn Navn " +
			"from hell_profil,kal_hell " +
			"where (kal_hell.hell_profil_nr=hell_profil.hell_profil_nr) " +
			"and (skjema_nr=" + DataHelper.GetParameterName(args[0]) + " " +
			"or skjema_nr_prod=" + DataHelper.GetParameterName(args[1]) + ")";

			try {
				IDataParameter[] parameters = new IDataParameter[]
				{
					DataHelper.GetParameter(args[0], calculationFormNr),
					DataHelper.GetParameter(args[1], calculationFormNr)
				};


				if (transaction == null) {
					reader = dataHelper.ExecuteReader(CommandType.Text, sqlText, parameters);
				} else {
					reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, parameters);
				}

				IdOgNavnReader idnavnReader = new IdOgNavnReader(reader);

				Dictionary<int, string> holidayProfilesDictionary = new Dictionary<int, string>();

				while (reader.Read()) {
					holidayProfilesDictionary.Add(idnavnReader.Id, idnavnReader.Navn);
				}
				GeneriskIdOgVerdiListe<int, string> GeneriskIdOgVerdiListe = new GeneriskIdOgVerdiListe<int, string>(holidayProfilesDictionary);

				Log.TraceExit(GeneriskIdOgVerdiListe);
				return GeneriskIdOgVerdiListe;
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}
		}



		/// <summary>
		/// Sjekker om et beregningsskjema er benyttet av et skifttype.
		/// </summary>
		[Log]
		public bool IsSchemaUsedByShiftType(int calculationFormNr, ITransactionHelper transaction) {
			// Counts shift_type rows pointing at the scheme. The anonymous object's property name
			// calculationFormNr is the same name passed to GetParameterName, which is how the
			// value reaches the placeholder.
			var sqlText = "SELECT COUNT(*) FROM shift_type WHERE scheme_id=" + DataHelper.GetParameterName("calculationFormNr");
			var parameters = new DynamicParameters(new { calculationFormNr });

			var antallRader = DapperHelper.QuerySingle<int>(sqlText, parameters, transaction);

			// Any count above zero means at least one shift type uses the scheme.
			return antallRader > 0;
		}

		/// <summary>
		/// Henter vaktplan verdi lita
		/// </summary>
		public GeneriskIdOgVerdiListe<int, string> ListShiftPlansUsedByCalculationForm(int calculationFormNr, ITransactionHelper transaction) {
			Log.TraceEntry(calculationFormNr, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;
			int argLength = 2;
			String[] args = new String[argLength];

			args[0] = "calculationFormNr";
			args[1] = "calculationFormNr1";

			// Shift plans are found through their rows: a plan is listed once, via DISTINCT, if
			// any shiftplan_rows entry names the scheme in skjema_nr or skjema_nr_prod.
			string sqlText = "SELECT DISTINCT shiftplan.shiftplan_nr AS Id,shiftplan.name AS Navn " +
			"FROM shiftplan JOIN shiftplan_rows ON shiftplan.shiftplan_nr=shiftplan_rows.shiftplan_nr " +
			"WHERE shiftplan_rows.skjema_nr=" + DataHelper.GetParameterName(args[0]) + " OR skjema_nr_prod=" + DataHelper.GetParameterName(args[1]);

			try {
				IDataParameter[] parameters = new IDataParameter[]
				{
					DataHelper.GetParameter(args[0], calculationFormNr),
					DataHelper.GetParameter(args[1], calculationFormNr)
				};


				if (transaction == null) {
					reader = dataHelper.ExecuteReader(CommandType.Text, sqlText, parameters);
				} else {
					reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, parameters);
				}

				IdOgNavnReader idnavnReader = new IdOgNavnReader(reader);

				Dictionary<int, string> shiftPlanDictionary = new Dictionary<int, string>();

				while (reader.Read()) {
					shiftPlanDictionary.Add(idnavnReader.Id, idnavnReader.Navn);
				}
				GeneriskIdOgVerdiListe<int, string> GeneriskIdOgVerdiListe = new GeneriskIdOgVerdiListe<int, string>(shiftPlanDictionary);

				Log.TraceExit(GeneriskIdOgVerdiListe);
				return GeneriskIdOgVerdiListe;
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Henter helligdagsskifttype som er brukt i dette Beregningsskjemaet
		/// </summary>
		public GeneriskIdOgVerdiListe<int, string> ListHolidayShiftProfilesUsedByCalculationForm(int calculationFormNo, ITransactionHelper transaction) {
			Log.TraceEntry(calculationFormNo, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;
			int argLength = 2;
			String[] args = new String[argLength];

			args[0] = "calculationFormNo";
			args[1] = "calculationFormNo1";

			// Holiday shift profiles match when the kal_hell_skift row has the form number in
			// either fra_skjema_nr or til_skjema_nr.
			string sqlText = "SELECT DISTINCT hell_profil_skift.hell_profil_skift_nr Id,hell_profil_skift.hell_profil_skift_navn Navn " +
			"FROM hell_profil_skift,kal_hell_skift " +
			"WHERE kal_hell_skift.hell_profil_skift_nr=hell_profil_skift.hell_profil_skift_nr " +
			"AND (fra_skjema_nr=" + DataHelper.GetParameterName(args[0]) + " " +
			"OR til_skjema_nr=" + DataHelper.GetParameterName(args[1]) + ")";

			try {
				IDataParameter[] parameters = new IDataParameter[]
				{
					DataHelper.GetParameter(args[0], calculationFormNo),
					DataHelper.GetParameter(args[1], calculationFormNo)
				};

				if (transaction == null) {
					reader = dataHelper.ExecuteReader(CommandType.Text, sqlText, parameters);
				} else {
					reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, parameters);
				}

				IdOgNavnReader idnavnReader = new IdOgNavnReader(reader);

				Dictionary<int, string> holidayProfilesDictionary = new Dictionary<int, string>();

				while (reader.Read()) {
					holidayProfilesDictionary.Add(idnavnReader.Id, idnavnReader.Navn);
				}
				GeneriskIdOgVerdiListe<int, string> GeneriskIdOgVerdiListe = new GeneriskIdOgVerdiListe<int, string>(holidayProfilesDictionary);

				Log.TraceExit(GeneriskIdOgVerdiListe);
				return GeneriskIdOgVerdiListe;
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}
		}

		public RelationCargoList<CalculationExtraCargo> ListCalculationExtraCargoesFromSchemaNr(int schemaNr, ITransactionHelper transaction) {
			Log.TraceEntry(transaction);
			RelationCargoList<CalculationExtraCargo> calculationExtraCargos;
			List<CalculationExtraCargo> calculationExtraCargoesList = new List<CalculationExtraCargo>();

			IDataReader reader = null;
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();

			// Reads every ber_tillegg row for one scheme, without ordering.
			var sqlText = "SELECT * FROM ber_tillegg WHERE skjema_nr = " + DataHelper.GetParameterName("schemaNr");

			try {
				// The scheme number goes through DataHelper.IntMin2inull before being bound.
				IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("schemaNr", DataHelper.IntMin2inull(schemaNr))
                };
				if (transaction == null) {
					reader = dataHelper.ExecuteReader(CommandType.Text, sqlText, parameters);
				} else {
					reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, parameters);
				}
				CalculationExtraReader calculationExtrasReader = new CalculationExtraReader(reader);

				while (reader.Read()) {
					// Thirty-six column values are passed positionally, so their order must match
					// the CalculationExtraCargo constructor exactly. The same list appears again
					// in ListCalculationExtraCargoesFromSchemaList and must be kept in step.
					CalculationExtraCargo calculationExtraCargo = new CalculationExtraCargo(calculationExtrasReader.SkjemaNr, 
						calculationExtrasReader.BerTillNavn, calculationExtrasReader.KategoriNr, calculationExtrasReader.BerTillParam1,
						calculationExtrasReader.BerTillParam2, calculationExtrasReader.BerTillParam3, calculationExtrasReader.BerTillParam4, 
						calculationExtrasReader.BerTillParam5, calculationExtrasReader.BerTillFraKlokke1, calculationExtrasReader.BerTillTilKlokke1,
						calculationExtrasReader.BerTillFraKlokke2, calculationExtrasReader.BerTillTilKlokke2, calculationExtrasReader.BerTillFraKlokke3, 
						calculationExtrasReader.BerTillTilKlokke3, calculationExtrasReader.BerTillFraKlokke4, calculationExtrasReader.BerTillTilKlokke4,
						calculationExtrasReader.BerTillFraKlokke5, calculationExtrasReader.BerTillTilKlokke5, calculationExtrasReader.BerTillTyperNr, 
						calculationExtrasReader.BerTillDagnr1, calculationExtrasReader.BerTillDagnr2, calculationExtrasReader.BerTillDagnr3, 
						calculationExtrasReader.BerTillDagnr4, calculationExtrasReader.BerTillDagnr5, calculationExtrasReader.KategoriReduser, 
						calculationExtrasReader.BerTillAlle, calculationExtrasReader.BerTillDagtype,calculationExtrasReader.BerTillMandag, 
						calculationExtrasReader.BerTillTirsdag, calculationExtrasReader.BerTillOnsdag, calculationExtrasReader.BerTillTorsdag,
						calculationExtrasReader.BerTillFredag, calculationExtrasReader.BerTillLordag, calculationExtrasReader.BerTillSondag, 
						calculationExtrasReader.ErstattKategoriNr, calculationExtrasReader.CalculationExtrasId);

					calculationExtraCargoesList.Add(calculationExtraCargo);
				}
				// An empty result still produces a RelationCargoList, just without entries.
				calculationExtraCargos = new RelationCargoList<CalculationExtraCargo>(calculationExtraCargoesList);
			} catch (Exception ex) {
				// Failures are rethrown as CouldNotFetchDataException with the same resource name
				// key as ListCalculationTimesCargo, after the finally closes the reader.
				CouldNotFetchDataException cannedEx = new CouldNotFetchDataException("Feil oppsto under henting av CalculationExtrasCargo", ex);
				cannedEx.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
				throw cannedEx;
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}
			// calculationExtraCargos is always assigned here, because the only other path out of
			// the try is the throwing catch.
			Log.TraceExit(calculationExtraCargos);
			return calculationExtraCargos;
		}

		/// <summary>
		/// Henter alle Berregningstillegg for listen av gitte schemas
		/// </summary>
		public Dictionary<int, RelationCargoList<CalculationExtraCargo>> ListCalculationExtraCargoesFromSchemaList(IEnumerable<int>schemas, ITransactionHelper transaction) {
			Log.TraceEntry(schemas, transaction);

			var dataHelper = DataHelper.GetDataHelperObject();
			IDataReader reader = null;
			Dictionary<int, RelationCargoList<CalculationExtraCargo>> calExtrasPerSchema = new Dictionary<int, RelationCargoList<CalculationExtraCargo>>();
			
			// The scheme numbers are written into the SQL text through ExpandInClause, and no
			// parameters are passed to ExecuteReader.
			var filter = " WHERE " + SQLHelper.ExpandInClause("skjema_nr IN({0})", schemas);
			// Ordering by skjema_nr returns each scheme's extras together.
			var sqlText = $"SELECT * FROM ber_tillegg {filter} ORDER BY skjema_nr";

			try {
				if (transaction == null) {
					reader = dataHelper.ExecuteReader(CommandType.Text, sqlText);
				} else {
					reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText);
				}
				CalculationExtraReader calculationExtrasReader = new CalculationExtraReader(reader);

				while (reader.Read()) {
					CalculationExtraCargo calculationExtraCargo = new CalculationExtraCargo(calculationExtrasReader.SkjemaNr, 
						calculationExtrasReader.BerTillNavn, calculationExtrasReader.KategoriNr, calculationExtrasReader.BerTillParam1,
						calculationExtrasReader.BerTillParam2, calculationExtrasReader.BerTillParam3, calculationExtrasReader.BerTillParam4, 
						calculationExtrasReader.BerTillParam5, calculationExtrasReader.BerTillFraKlokke1, calculationExtrasReader.BerTillTilKlokke1,
						calculationExtrasReader.BerTillFraKlokke2, calculationExtrasReader.BerTillTilKlokke2, calculationExtrasReader.BerTillFraKlokke3, 
						calculationExtrasReader.BerTillTilKlokke3, calculationExtrasReader.BerTillFraKlokke4, calculationExtrasReader.BerTillTilKlokke4,
						calculationExtrasReader.BerTillFraKlokke5, calculationExtrasReader.BerTillTilKlokke5, calculationExtrasReader.BerTillTyperNr, 
						calculationExtrasReader.BerTillDagnr1, calculationExtrasReader.BerTillDagnr2, calculationExtrasReader.BerTillDagnr3, 
						calculationExtrasReader.BerTillDagnr4, calculationExtrasReader.BerTillDagnr5, calculationExtrasReader.KategoriReduser, 
						calculationExtrasReader.BerTillAlle, calculationExtrasReader.BerTillDagtype, calculationExtrasReader.BerTillMandag, 
						calculationExtrasReader.BerTillTirsdag, calculationExtrasReader.BerTillOnsdag, calculationExtrasReader.BerTillTorsdag,
						calculationExtrasReader.BerTillFredag, calculationExtrasReader.BerTillLordag, calculationExtrasReader.BerTillSondag, 
						calculationExtrasReader.ErstattKategoriNr, calculationExtrasReader.CalculationExtrasId);

					// Groups extras by the scheme number read from the row. A scheme with no
					// extras gets no key at all, so callers must use ContainsKey or TryGetValue
					// rather than the indexer.
					if (!calExtrasPerSchema.ContainsKey(calculationExtraCargo.SkjemaNr)) {
						calExtrasPerSchema.Add(calculationExtraCargo.SkjemaNr, new RelationCargoList<CalculationExtraCargo>());
					}
					// For example, rows for schemes 4, 4 and 9 give two keys, 4 with two extras
					// and 9 with one.
					calExtrasPerSchema[calculationExtraCargo.SkjemaNr].Add(calculationExtraCargo);
				}

			} finally {
				if (reader != null) {
					reader.Close();
				}
			}
			Log.TraceExit(calExtrasPerSchema);
			return calExtrasPerSchema;
		}
	}
}
