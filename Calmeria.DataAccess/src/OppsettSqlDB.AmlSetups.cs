/*
 * Reads and writes setup rows (follow-up setups, AML setups, the calendar-to-setup link and
 * absence-setup categories) with parameterized SQL through DataHelper and, for one query,
 * DapperHelper. Each method builds its SQL text from DataHelper.GetParameterName placeholders,
 * binds a parameter array whose names match those placeholders, and runs the statement either
 * standalone or inside the caller's ITransactionHelper when one is given. Cargo values pass
 * through DataHelper converters before binding, so booleans, minimum-value sentinels and empty
 * strings reach the database in the form those helpers produce. Database failures are either
 * wrapped into CouldNotSaveDataException or CouldNotFetchDataException with the row id in the
 * message, or logged and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.AML;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using log4net;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess
{
  public partial class OppsettSqlDB : AbstractDataAccess
  {
    /// <summary>
    /// Oppdaterer et oppfølgingsoppsett, eller sender unntak hvis ikke vellykket
    /// Parameter: OppfølgingOppsettCargo med felter som skal oppdateres
    ///         Transaksjonshåndterer hvis transaksjon
    /// </summary>
    private void OppdaterOppfolgingOppsett(OppfolgingOppsettCargo ooc, ITransactionHelper transaction)
    {
      // Entry is traced with both arguments; the matching TraceExit further down is reached only
      // when the update succeeded, because both failure paths throw first.
      Log.TraceEntry(new object[] { ooc, transaction });

      // Every placeholder here carries a "1" suffix and must have a parameter of exactly the same
      // name in the array below. Note that the AntallDagerUtOgInn column is fed from the
      // placeholder "AntallDagerUtInn1", and SistEndret from "Now1".
      string sql = "UPDATE OppfolgingOppsett SET " +
                   "Navn=" + DataHelper.GetParameterName("Navn1") +
                   ", BrukerId=" + DataHelper.GetParameterName("BrukerId1") +
                   ",KanBrukesAvAndre=" + DataHelper.GetParameterName("KanBrukesAvAndre1") +
                   ",FravaerVarsling=" + DataHelper.GetParameterName("FravaerVarsling1") +
                   ",GlemtUtOgInn=" + DataHelper.GetParameterName("GlemtUtOgInn1") +
                   ",AntallDagerUtOgInn=" + DataHelper.GetParameterName("AntallDagerUtInn1") +
                   ",GlemtUt=" + DataHelper.GetParameterName("GlemtUt1") +
                   ",AntallDagerGlemtUt=" + DataHelper.GetParameterName("AntallDagerGlemtUt1") +
                   ",KorreksjonVarsling=" + DataHelper.GetParameterName("KorreksjonVarsling1") +
                   ",KorreksjonVerdi=" + DataHelper.GetParameterName("KorreksjonVerdi1") +
                   ",AntallDagerKorreksjon=" + DataHelper.GetParameterName("AntallDagerKorreksjon1") +
                   ",SistEndret=" + DataHelper.GetParameterName("Now1") +
                   ",Godkjenning=" + DataHelper.GetParameterName("Godkjenning1") +
                   ",AntallDagerGodkjenning=" + DataHelper.GetParameterName("AntallDagerGodkjenning1") +
                   ",SistEndretAv=" + DataHelper.GetParameterName("LastModifiedBy1") +
                   " WHERE OppsettId=" + DataHelper.GetParameterName("OppsettId");

      // Assigned inside the try and read after it; the compiler accepts this because the catch
      // always throws.
      int affected;
      try
      {
        var dataHelper = DataHelper.GetDataHelperObject();

        // SistEndret is stamped with DateTime.Now at call time rather than taken from the cargo.
        // OppsettId is bound without conversion and appears only in the WHERE clause, so it
        // selects the row and is never itself updated.
        IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("Navn1", DataHelper.EmptyString2Null(ooc.Navn)),
          DataHelper.GetParameter("BrukerId1", DataHelper.EmptyString2Null(ooc.BrukerId)),
          DataHelper.GetParameter("KanBrukesAvAndre1", DataHelper.Bool2Int(ooc.KanBrukesAvAndre)),
          DataHelper.GetParameter("FravaerVarsling1", DataHelper.Bool2Int(ooc.FravaerVarsling)),
          DataHelper.GetParameter("GlemtUtOgInn1", DataHelper.Bool2Int(ooc.GlemtUtOgInn)),
          DataHelper.GetParameter("AntallDagerUtInn1", DataHelper.IntMin2inull(ooc.AntallDagerUtInn)),
          DataHelper.GetParameter("GlemtUt1", DataHelper.Bool2Int(ooc.GlemtUt)),
          DataHelper.GetParameter("AntallDagerGlemtUt1", DataHelper.IntMin2inull(ooc.AntallDagerGlemtUt)),
          DataHelper.GetParameter("KorreksjonVarsling1", DataHelper.Bool2Int(ooc.KorreksjonVarsling)),
          DataHelper.GetParameter("KorreksjonVerdi1", DataHelper.IntMin2inull(ooc.KorreksjonVerdi)),
          DataHelper.GetParameter("AntallDagerKorreksjon1", DataHelper.IntMin2inull(ooc.AntallDagerKorreksjon)),
          DataHelper.GetParameter("Now1", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
          DataHelper.GetParameter("Godkjenning1", DataHelper.Bool2Int(ooc.Godkjenning)),
          DataHelper.GetParameter("AntallDagerGodkjenning1", DataHelper.IntMin2inull(ooc.AntallDagerGodkjenning)),
          DataHelper.GetParameter("LastModifiedBy1", DataHelper.EmptyString2Null(ooc.LastModifiedBy)),
          DataHelper.GetParameter("OppsettId", ooc.OppsettId)
        };

        // A null transaction runs the statement on its own; otherwise it joins the caller's
        // transaction, so commit or rollback stays with the caller.
        if (transaction == null)
          affected = dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
        else
          affected = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
      }
      catch (DbException ex)
      {
        // Only DbException is translated here; the DbException's message text is appended after
        // the OppsettId, and any other exception type leaves the method unchanged.
        throw new CouldNotSaveDataException("Lagre OppfolgingOppsett feilet: OppsettId=" + ooc.OppsettId.ToString() + "Feilmelding:" + ex.Message);
      }
      // Zero affected rows means the WHERE clause matched nothing, and this is reported as a
      // failed save instead of returning silently.
      if (affected == 0)
      {
        throw new CouldNotSaveDataException("Lagret ingen rader i OppfolgingOppsett: OppsettId=" + ooc.OppsettId.ToString());
      }

      Log.TraceExit();
    }

    public int HentAmlSkiftOppsettForKalender(int kalenderNr, ITransactionHelper transaction)
    {
      // Looks up the setup id linked to one calendar number in KalenderAmlSkiftOppsett and returns
      // it as an int.
      Log.TraceEntry(new object[] { kalenderNr, transaction });

      string sql = "SELECT OppsettId FROM KalenderAmlSkiftOppsett WHERE kalender_nr=" + DataHelper.GetParameterName("kalenderNr");

      object oppsettId;
      try
      {
        var dataHelper = DataHelper.GetDataHelperObject();

        IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("kalenderNr", kalenderNr)
                };

        // ExecuteScalar yields the first column of the first row, so if several rows share the
        // calendar number only one of them is returned.
        if (transaction == null)
          oppsettId = dataHelper.ExecuteScalar(CommandType.Text, sql, parameters);
        else
          oppsettId = dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters);
        // Only a null reference counts as "not found" here and raises DataNotFoundException; a row
        // whose OppsettId is DBNull is not null and continues to the conversion below.
        if (oppsettId == null)
        {
          DataNotFoundException ex2 = new DataNotFoundException();
          Log.TraceThrow(ex2);
          throw ex2;
        }
      }
      catch (DbException ex)
      {
        // The DbException is replaced by CouldNotFetchDataException carrying the calendar number
        // and the database message, and it is traced before being thrown.
        CouldNotFetchDataException ex2 = new CouldNotFetchDataException("Hent oppsett for kalender feilet: Ansattnr=" + kalenderNr.ToString() + "Feilmelding:" + ex.Message);
        Log.TraceThrow(ex2);
        throw ex2;
      }

      // Null2IntMin turns the scalar object into the int returned to the caller.
      int result =
        DataHelper.Null2IntMin(oppsettId);

      Log.TraceExit(result);
      return result;
    }


    public void DeleteAmlSetup(int setupId, ITransactionHelper transaction)
    {
      // Deletes the single aml_setup row with the given setup id.
      Log.TraceEntry(new object[] { setupId, transaction });

      string sql = @"DELETE FROM aml_setup WHERE setup_id = " + DataHelper.GetParameterName("setupId");

      try
      {
        var dataHelper = DataHelper.GetDataHelperObject();

        IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("setupId", setupId)
                };

        // The affected-row count is discarded, so deleting an id that does not exist completes
        // without error.
        if (transaction == null)
          dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
        else
          dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

        Log.TraceExit();
      }
      catch (Exception ex)
      {
        // Every exception type is logged with a message and rethrown with a bare throw, which
        // keeps the original exception and stack trace for the caller.
        Log.TraceCatch("Failure deleting aml setup", ex);

        throw;
      }
    }

    public void UpdateAmlSetup(AMLSetupCargo setupCargo, ITransactionHelper transaction)
    {
      // Overwrites every column of one aml_setup row from the cargo, selecting the row by SetupId.
      Log.TraceEntry(new object[] { setupCargo, transaction });

      // The 26-week, 52-week and tariff columns use the placeholder names "0", "1" and "2"; these
      // must stay identical to the names given in the parameter array, or the statement will carry
      // unbound placeholders.
      string sql = @"
        UPDATE aml_setup SET
            Name = " + DataHelper.GetParameterName("Name") + @", user_id = " + DataHelper.GetParameterName("UserId") + @", aml_type = " + DataHelper.GetParameterName("AmlType") + @", description = " + DataHelper.GetParameterName("Description") + @", last_changed = " + DataHelper.GetParameterName("LastChanged") + @", last_changed_by = " + DataHelper.GetParameterName("LastChangedBy") + @", publicly_available = " + DataHelper.GetParameterName("PubliclyAvailable") + @", pause_hours = " + DataHelper.GetParameterName("PauseHours") + @", default_setup = " + DataHelper.GetParameterName("DefaultSetup") + @", week_start_day = " + DataHelper.GetParameterName("WeekStarts") + @",
            year_start_day = " + DataHelper.GetParameterName("YearStartDate") + @", rest_between_days = " + DataHelper.GetParameterName("RestBetweenDays") + @", rest_between_weeks = " + DataHelper.GetParameterName("RestBetweenWeeks") + @", hours_before_overtime_daily = " + DataHelper.GetParameterName("HoursBeforeOvertimeDaily") + @", hours_before_overtime_8wk_avg = " + DataHelper.GetParameterName("HoursBeforeOvertime8WeekAverage") + @", hours_before_overtime_1wk_max = " + DataHelper.GetParameterName("HoursBeforeOvertime1WeekMax") + @",
            max_hours_daily = " + DataHelper.GetParameterName("MaxHoursDaily") + @", max_hours_8wk_avg = " + DataHelper.GetParameterName("MaxHours8WeekAverage") + @", max_hours_1wk = " + DataHelper.GetParameterName("MaxHours1Week") + @", overtime_weekly = " + DataHelper.GetParameterName("OvertimeWeekly") + @", overtime_4wk_window = " + DataHelper.GetParameterName("Overtime4WeekWindow") + @", overtime_26wk = " + DataHelper.GetParameterName("0") + @", overtime_52wk = " + DataHelper.GetParameterName("1") + @",
            shift_setup_type = " + DataHelper.GetParameterName("ShiftType") + @", max_hours_wk_tariff = " + DataHelper.GetParameterName("2") + @"
        WHERE setup_id = " + DataHelper.GetParameterName("SetupId");

      try
      {
        var dataHelper = DataHelper.GetDataHelperObject();

        // Enum fields (AmlType, WeekStarts, ShiftType) are stored as their int values, and
        // LastChanged is taken from the cargo rather than the clock. The three nullable doubles
        // are first turned into plain doubles with GetValueOrDefault(double.MinValue), so they go
        // through the same DoubleMinToDBNull path as the other doubles: e.g. a null
        // Overtime26Weeks becomes double.MinValue before conversion, while 37.5 is passed on as
        // 37.5.
        IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("Name", setupCargo.Name),
                    DataHelper.GetParameter("UserId", setupCargo.UserId),
                    DataHelper.GetParameter("AmlType", (int)setupCargo.AmlType),
                    DataHelper.GetParameter("Description", DataHelper.EmptyString2Null(setupCargo.Description)),
                    DataHelper.GetParameter("LastChanged", setupCargo.LastChanged),
                    DataHelper.GetParameter("LastChangedBy", setupCargo.LastChangedBy),
                    DataHelper.GetParameter("PubliclyAvailable", DataHelper.Bool2Int(setupCargo.PubliclyAvailable)),
                    DataHelper.GetParameter("PauseHours", DataHelper.DoubleMinToDBNull(setupCargo.PauseHours)),
                    DataHelper.GetParameter("DefaultSetup", DataHelper.Bool2Int(setupCargo.DefaultSetup)),
                    DataHelper.GetParameter("WeekStarts", (int)setupCargo.WeekStarts),
                    DataHelper.GetParameter("YearStartDate", DataHelper.DateTime2dbDateTimeFormat(setupCargo.YearStartDate)),
                    DataHelper.GetParameter("RestBetweenDays", DataHelper.DoubleMinToDBNull(setupCargo.RestBetweenDays)),
                    DataHelper.GetParameter("RestBetweenWeeks", DataHelper.DoubleMinToDBNull(setupCargo.RestBetweenWeeks)),
                    DataHelper.GetParameter("HoursBeforeOvertimeDaily", DataHelper.DoubleMinToDBNull(setupCargo.HoursBeforeOvertimeDaily)),
                    DataHelper.GetParameter("HoursBeforeOvertime8WeekAverage", DataHelper.DoubleMinToDBNull(setupCargo.HoursBeforeOvertime8WeekAverage)),
                    DataHelper.GetParameter("HoursBeforeOvertime1WeekMax", DataHelper.DoubleMinToDBNull(setupCargo.HoursBeforeOvertime1WeekMax)),
                    DataHelper.GetParameter("MaxHoursDaily", DataHelper.DoubleMinToDBNull(setupCargo.MaxHoursDaily)),
                    DataHelper.GetParameter("MaxHours8WeekAverage", DataHelper.DoubleMinToDBNull(setupCargo.MaxHours8WeekAverage)),
                    DataHelper.GetParameter("MaxHours1Week", DataHelper.DoubleMinToDBNull(setupCargo.MaxHours1Week)),
                    DataHelper.GetParameter("OvertimeWeekly", DataHelper.DoubleMinToDBNull(setupCargo.OvertimeWeekly)),
                    DataHelper.GetParameter("Overtime4WeekWindow", DataHelper.DoubleMinToDBNull(setupCargo.Overtime4WeekWindow)),
                    DataHelper.GetParameter("0", DataHelper.DoubleMinToDBNull(setupCargo.Overtime26Weeks.GetValueOrDefault(double.MinValue))),
                    DataHelper.GetParameter("1", DataHelper.DoubleMinToDBNull(setupCargo.Overtime52Weeks.GetValueOrDefault(double.MinValue))),
                    DataHelper.GetParameter("ShiftType", (int)setupCargo.ShiftType),
                    DataHelper.GetParameter("2", DataHelper.DoubleMinToDBNull(setupCargo.MaxHoursWeekTariff.GetValueOrDefault(double.MinValue))),
                    DataHelper.GetParameter("SetupId", setupCargo.SetupId)
                };

        // As with the delete, the affected-row count is not checked, so an unknown SetupId updates
        // nothing without raising an error.
        if (transaction == null)
          dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
        else
          dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

        Log.TraceExit();
      }
      catch (Exception ex)
      {
        Log.TraceCatch("Failure updating aml setup", ex);

        throw;
      }
    }

    public int SaveNewAmlSetup(Cargo.AML.AMLSetupCargo setupCargo, ITransactionHelper transaction)
    {
      // Inserts a new aml_setup row and returns the identity value the database assigned to it.
      Log.TraceEntry(new object[] { setupCargo, transaction });

      // The batch runs the INSERT and then assigns SCOPE_IDENTITY(), the identity produced by this
      // insert in the current scope, to the Seq parameter. The column list and the VALUES list are
      // matched by position, so any column added or moved must be changed in both.
      string sql = @"
        INSERT INTO aml_setup
            (Name, user_id, aml_type, description, last_changed, last_changed_by, publicly_available, pause_hours, default_setup, week_start_day, year_start_day, rest_between_days,
            rest_between_weeks, hours_before_overtime_daily, hours_before_overtime_8wk_avg, hours_before_overtime_1wk_max, max_hours_daily, max_hours_8wk_avg, max_hours_1wk,
            overtime_weekly, overtime_4wk_window, overtime_26wk, overtime_52wk, shift_setup_type, max_hours_wk_tariff)
        VALUES (" + DataHelper.GetParameterName("Name") + ", " + DataHelper.GetParameterName("UserId") + ", " + DataHelper.GetParameterName("AmlType") + ", " + DataHelper.GetParameterName("Description") + ", " + DataHelper.GetParameterName("LastChanged") + ", " + DataHelper.GetParameterName("LastChangedBy") + ", " + DataHelper.GetParameterName("PubliclyAvailable") + ", " + DataHelper.GetParameterName("PauseHours") + ", " + DataHelper.GetParameterName("DefaultSetup") + ", " + DataHelper.GetParameterName("WeekStarts") + ", " + DataHelper.GetParameterName("YearStartDate") + ", " + DataHelper.GetParameterName("RestBetweenDays") + ", " + DataHelper.GetParameterName("RestBetweenWeeks") + ", " + DataHelper.GetParameterName("HoursBeforeOvertimeDaily") + ", " + DataHelper.GetParameterName("HoursBeforeOvertime8WeekAverage") + ", " + DataHelper.GetParameterName("HoursBeforeOvertime1WeekMax") + ", " + DataHelper.GetParameterName("MaxHoursDaily") + ", " + DataHelper.GetParameterName("MaxHours8WeekAverage") + ", " + DataHelper.GetParameterName("MaxHours1Week") + ", " + DataHelper.GetParameterName("OvertimeWeekly") + ", " + DataHelper.GetParameterName("Overtime4WeekWindow") + ", " + DataHelper.GetParameterName("0") + ", " + DataHelper.GetParameterName("1") + ", " + DataHelper.GetParameterName("ShiftType") + ", " + DataHelper.GetParameterName("2") + @")
        Select " + DataHelper.GetParameterName("Seq") + " = SCOPE_IDENTITY()";

      try
      {
        var dataHelper = DataHelper.GetDataHelperObject();

        // Description is bound through Null2EmptyString here, whereas UpdateAmlSetup binds it
        // through EmptyString2Null, so the two methods prepare that field differently. The
        // nullable doubles use the same GetValueOrDefault(double.MinValue) step as the update.
        IDataParameter[] parameters = new IDataParameter[] {
                  DataHelper.GetParameter("Name", setupCargo.Name),
                  DataHelper.GetParameter("UserId", setupCargo.UserId),
                  DataHelper.GetParameter("AmlType", (int)setupCargo.AmlType),
                  DataHelper.GetParameter("Description", DataHelper.Null2EmptyString(setupCargo.Description)),
                  DataHelper.GetParameter("LastChanged", setupCargo.LastChanged),
                  DataHelper.GetParameter("LastChangedBy", setupCargo.LastChangedBy),
                  DataHelper.GetParameter("PubliclyAvailable", DataHelper.Bool2Int(setupCargo.PubliclyAvailable)),
                  DataHelper.GetParameter("PauseHours", DataHelper.DoubleMinToDBNull(setupCargo.PauseHours)),
                  DataHelper.GetParameter("DefaultSetup", DataHelper.Bool2Int(setupCargo.DefaultSetup)),
                  DataHelper.GetParameter("WeekStarts", (int)setupCargo.WeekStarts),
                  DataHelper.GetParameter("YearStartDate", DataHelper.DateTime2dbDateTimeFormat(setupCargo.YearStartDate)),
                  DataHelper.GetParameter("RestBetweenDays", DataHelper.DoubleMinToDBNull(setupCargo.RestBetweenDays)),
                  DataHelper.GetParameter("RestBetweenWeeks", DataHelper.DoubleMinToDBNull(setupCargo.RestBetweenWeeks)),
                  DataHelper.GetParameter("HoursBeforeOvertimeDaily", DataHelper.DoubleMinToDBNull(setupCargo.HoursBeforeOvertimeDaily)),
                  DataHelper.GetParameter("HoursBeforeOvertime8WeekAverage", DataHelper.DoubleMinToDBNull(setupCargo.HoursBeforeOvertime8WeekAverage)),
                  DataHelper.GetParameter("HoursBeforeOvertime1WeekMax", DataHelper.DoubleMinToDBNull(setupCargo.HoursBeforeOvertime1WeekMax)),
                  DataHelper.GetParameter("MaxHoursDaily", DataHelper.DoubleMinToDBNull(setupCargo.MaxHoursDaily)),
                  DataHelper.GetParameter("MaxHours8WeekAverage", DataHelper.DoubleMinToDBNull(setupCargo.MaxHours8WeekAverage)),
                  DataHelper.GetParameter("MaxHours1Week", DataHelper.DoubleMinToDBNull(setupCargo.MaxHours1Week)),
                  DataHelper.GetParameter("OvertimeWeekly", DataHelper.DoubleMinToDBNull(setupCargo.OvertimeWeekly)),
                  DataHelper.GetParameter("Overtime4WeekWindow", DataHelper.DoubleMinToDBNull(setupCargo.Overtime4WeekWindow)),
                  DataHelper.GetParameter("0", DataHelper.DoubleMinToDBNull(setupCargo.Overtime26Weeks.GetValueOrDefault(double.MinValue))),
                  DataHelper.GetParameter("1", DataHelper.DoubleMinToDBNull(setupCargo.Overtime52Weeks.GetValueOrDefault(double.MinValue))),
                  DataHelper.GetParameter("ShiftType", (int)setupCargo.ShiftType),
                  DataHelper.GetParameter("2", DataHelper.DoubleMinToDBNull(setupCargo.MaxHoursWeekTariff.GetValueOrDefault(double.MinValue))),
                  DataHelper.GetParameter("Seq", SupportLibrary.Data.GeneralDbType.Int, 8, ParameterDirection.InputOutput, false, 0, 0, "AMLOppsett_Seq.currval", DataRowVersion.Current, -1)
            };

        // The scalar return value is discarded; the new id is read from the Seq parameter instead.
        if (transaction == null)
          dataHelper.ExecuteScalar(CommandType.Text, sql, parameters);
        else
          dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters);

        // Reads the Seq parameter by position as the array's last element, so inserting another
        // parameter after it would read the wrong value. Unboxing with (int) succeeds only if the
        // provider returns a boxed int.
        int result = ((int)parameters[parameters.Length - 1].Value);
        Log.TraceExit(result);
        return result;
      }
      catch (Exception ex)
      {
        // Any failure is logged and rethrown unchanged, so callers see the original exception
        // type.
        Log.TraceCatch("Failure saving new AML setup", ex);

        throw;
      }
    }

    /// <summary>
    /// Carries a [Log] attribute and makes no Trace calls of its own, unlike the other methods.
    /// </summary>
    [Log]
    public bool IsUserAllowedToEditSchemes(string userId, ITransactionHelper transaction)
    {
      // Joins the user's row in bruker to its ApplikasjonOppsett through ApplikasjonsOppsettId and
      // reads that setup's allow_edit_calculation_scheme flag. The anonymous object supplies the
      // value under the same name, userId, used for the placeholder.
      var result = DapperHelper.QueryFirstOrDefault<bool>(
        "\r\n            SELECT setup.allow_edit_calculation_scheme FROM bruker br" +
        "\r\n            JOIN ApplikasjonOppsett setup ON br.ApplikasjonsOppsettId = setup.OppsettId" +
        "\r\n            WHERE br.bruker_id = " + DataHelper.GetParameterName("userId"),
        new { userId = userId }, transaction
      );

      return result;
    }

    public bool IsAmlSetupInUseByCalendars(int setupId, ITransactionHelper transaction)
    {
      // Reports whether any calendar still references the setup, by counting kalender rows with
      // that aml_setup_id.
      Log.TraceEntry(new object[] { setupId, transaction });

      string selectCommand =
        "SELECT COUNT(*) FROM kalender WHERE aml_setup_id = " + DataHelper.GetParameterName("setupId");

      try
      {
        var dataHelper = DataHelper.GetDataHelperObject();

        IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("setupId", setupId)
                };

        // COUNT(*) comes back as a boxed number whose type depends on the provider, so
        // Convert.ToInt32 is used rather than a direct cast.
        int val = 0;
        if (transaction == null)
          val = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, selectCommand, parameters));
        else
          val = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, selectCommand, parameters));

        // Any nonzero count means in use: e.g. three calendars give val 3 and true, none give val
        // 0 and false.
        bool result = val != 0;

        Log.TraceExit(result);
        return result;
      }
      catch (Exception ex)
      {
        // Logged without a message text and rethrown with a bare throw, keeping the original stack
        // trace.
        Log.TraceCatch(ex);

        throw;
      }
    }

    public bool IsAmlSetupInUseByEmployees(int setupId, ITransactionHelper transaction)
    {
      // Same count pattern as the calendar check, applied to the employee_aml_setup link table.
      Log.TraceEntry(new object[] { setupId, transaction });

      string selectCommand =
        "SELECT COUNT(*) FROM employee_aml_setup WHERE aml_setup_id = " + DataHelper.GetParameterName("setupId");
      try
      {
        var dataHelper = DataHelper.GetDataHelperObject();

        IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("setupId", setupId)
                };

        int val = 0;
        if (transaction == null)
          val = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, selectCommand, parameters));
        else
          val = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, selectCommand, parameters));

        // True when at least one employee link row names this setup id; a count of 0 returns
        // false.
        bool result = val != 0;

        Log.TraceExit(result);
        return result;
      }
      catch (Exception ex)
      {
        // Failures are logged and rethrown unchanged, so this check never hides a database error
        // as false.
        Log.TraceCatch("Failure checking if AML setup is in use", ex);

        throw;
      }
    }

    public void LagreFravaerOppsettValgteKategorier(int oppsettId, int kategoriNr, int kategoriType, ITransactionHelper transaction)
    {
      // Inserts one row linking a setup to a single category number and type; selecting several
      // categories takes one call per category.
      Log.TraceEntry(new object[] { oppsettId, kategoriNr, kategoriType, transaction });

      string sql = "INSERT INTO FravaerOppsettKategorier (OppsettID,KategoriNr,KategoriType) VALUES (" + DataHelper.GetParameterName("oppsettId") + "," + DataHelper.GetParameterName("kategoriNr") + "," + DataHelper.GetParameterName("kategoriType") + ")";

      int affected;
      try
      {
        var dataHelper = DataHelper.GetDataHelperObject();

        // Each of the three ints is passed through IntMin2inull before binding, so any sentinel
        // handling for int.MinValue happens in that helper.
        IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("oppsettId", DataHelper.IntMin2inull(oppsettId)),
          DataHelper.GetParameter("kategoriNr", DataHelper.IntMin2inull(kategoriNr)),
          DataHelper.GetParameter("kategoriType", DataHelper.IntMin2inull(kategoriType))
        };

        // Whether a repeated oppsettId, kategoriNr and kategoriType combination is rejected
        // depends on the table's constraints; a rejection would arrive as a DbException and be
        // wrapped below.
        if (transaction == null)
          affected = dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
        else
          affected = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
      }
      catch (DbException ex)
      {
        // The DbException's message is appended after the setup id in the new exception's text.
        throw new CouldNotSaveDataException("Lagre FraværKategoriOppsett feilet: " +
          "oppsettId=" + oppsettId.ToString() + "Feilmelding:" + ex.Message);
      }

      // An insert that reports zero affected rows is treated as a failed save, just like a
      // database error.
      if (affected == 0)
      {
        throw new CouldNotSaveDataException("Lagre FraværKategoriOppsett feilet: OppsettId=" + oppsettId.ToString());
      }

      Log.TraceExit();
    }
  }

}
