/*
 * Reads and writes setup data for a partial data-access class: deadline setups with their types,
 * dated entries, notifications and custom messages; the category selections of absence and
 * result-report setups; result-report setups visible to a user; absence codes; and absence and
 * overtime code links. Each method gets a data helper from DataHelper.GetDataHelperObject and runs
 * its SQL inside the given transaction when one is passed, or on its own otherwise. Methods that
 * read hold the IDataReader in a local and close it in a finally block, so the reader is released
 * on success and on failure. The methods share no instance state, so they can be called in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Konfigurasjon;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess;

public partial class OppsettSqlDB : AbstractDataAccess
{
    /// <summary>
    /// Returns one entry per deadline setup, with its id, its name and whether any wage group
    /// refers to it. A setup with no wage group rows still comes back once, with IsInUse false.
    /// </summary>
    public List<DeadlineSetupCargoMini> ListDeadlineSetupsMini(ITransactionHelper transaction)
    {
        Log.TraceEntry(transaction);

        IDataReader reader = null;

        // The LEFT JOIN gives a setup one row per matching wage group deadline, and one row with
        // NULLs when it has none. For a given setup, is_in_use is therefore 1 on every row or 0 on
        // every row.
        const string query = @"
            SELECT a.setup_id, a.setup_name, CASE WHEN wgd.deadline_setup_id IS NULL THEN 0 ELSE 1 END AS is_in_use
            FROM deadline_setups a
            LEFT JOIN wage_group_deadlines wgd ON wgd.deadline_setup_id = a.setup_id
            LEFT JOIN lonnsgruppe b ON b.lonnsgruppe_nr = wgd.wage_group_id";

        try
        {
            var dataHelper = DataHelper.GetDataHelperObject();

            if (transaction == null)
                reader = dataHelper.ExecuteReader(CommandType.Text, query);
            else
                reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query);

            var setups = new List<DeadlineSetupCargoMini>();
            // Rows are not ordered, so the loop drops repeats by id instead of relying on adjacent
            // rows.
            while (reader.Read())
            {
                var setupId = DataHelper.Null2IntMin(reader[0]);
                var setupName = DataHelper.Null2EmptyString(reader[1]);
                var isInUse = DataHelper.Int2bool(reader[2]);

                var setup = new DeadlineSetupCargoMini
                {
                    IsInUse = isInUse,
                    SetupId = setupId,
                    SetupName = setupName,
                };

                // Only the first row seen for a setup is kept. This is correct because is_in_use
                // is the same on all of a setup's rows. For example, rows (3,"A",1), (3,"A",1),
                // (4,"B",0) give two entries. The search is linear, so large setup lists cost
                // quadratic time.
                if (setups.FindIndex(x => x.SetupId == setupId) == -1)
                    setups.Add(setup);
            }

            Log.TraceExit(setups);
            return setups;
        }
        catch (Exception ex)
        {
            Log.TraceCatch("Failure listing deadline setup mini cargos", ex);
            throw;
        }
        finally
        {
            reader?.Close();
        }
    }

    /// <summary>
    /// Builds a tree of setup, then types, then data entries, then notifications, from one flat
    /// joined result, keyed by setup id. A null or empty setupIds lists every setup. A setup with
    /// no types still appears, with an empty Types list.
    /// </summary>
    public Dictionary<int, DeadlineSetupCargo> ListDeadlineSetupsWithData(List<int> setupIds, ITransactionHelper transaction)
    {
        Log.TraceEntry(setupIds, transaction);

        IDataReader reader = null;

        // The {0} placeholder takes either an empty string or a WHERE clause. The ORDER BY fixes
        // the order in which types, data and notifications are appended to their lists. Grouping
        // itself does not depend on it, because each level is found by id.
        const string query = @"
            SELECT setups.setup_id, data.data_id, notifs.notif_id, setups.setup_name, data.selected_date,
                data.period_start_date, data.period_end_date, notifs.nr_of_days, notifs.notif_type, notifs.send_email,
                notifs.send_wintid_notif, notifs.starts_after_days, type.type_id, type.deadline_type, type.period_type, type.period_setting,
                type.period_setup_id
            FROM deadline_setups setups
            LEFT JOIN deadline_setups_type type ON setups.setup_id = type.setup_id
            LEFT JOIN deadline_setups_data data ON type.type_id = data.type_id
            LEFT JOIN deadline_setups_notifs notifs ON notifs.data_id = data.data_id
            {0} ORDER BY setups.setup_id, type.deadline_type, data.data_id, notifs.notif_id";

        try
        {
            var whereClause = "";

            // Without ids the WHERE clause stays empty, and string.Format then removes the
            // placeholder.
            if (!setupIds.IsNullOrEmpty())
                whereClause = $" WHERE ({SQLHelper.ExpandInClause("setups.setup_id IN ({0})", setupIds)})";

            var completeQuery = string.Format(query, whereClause);

            var dataHelper = DataHelper.GetDataHelperObject();

            if (transaction == null)
                reader = dataHelper.ExecuteReader(CommandType.Text, completeQuery);
            else
                reader = dataHelper.ExecuteReader(transaction, CommandType.Text, completeQuery);

            var result = new Dictionary<int, DeadlineSetupCargo>();

            while (reader.Read())
            {
                var setupsReader = new DeadlineSetupsReader(reader);
                // The setup is created on the first row that mentions it. Later rows for the same
                // setup reuse it, so each setup id maps to a single cargo.
                if (!result.TryGetValue(setupsReader.SetupId, out var setupCargo))
                {
                    setupCargo = new DeadlineSetupCargo(setupsReader.SetupId, setupsReader.SetupName, []);
                    result.Add(setupsReader.SetupId, setupCargo);
                }

                // A null type_id means the setup has no types, so the row adds nothing below the
                // setup level. The same pattern at each level below stops at the first NULL id in
                // the outer-joined chain.
                if (!setupsReader.TypeId.HasValue)
                    continue;

                // The type is looked up by id. A type appears on one row per data entry and
                // notification, and is created only once.
                var typeCargo = setupCargo.Types.FirstOrDefault(x => x.TypeId == setupsReader.TypeId);
                if (typeCargo == null)
                {
                    // When type_id is present, the deadline type, period type and period setting
                    // are read with .Value. A NULL in any of them makes .Value throw
                    // InvalidOperationException, which the catch below logs and rethrows.
                    typeCargo = new DeadlineSetupTypeCargo(
                        setupsReader.TypeId.Value,
                        setupsReader.SetupId,
                        setupsReader.DeadlineType.Value,
                        setupsReader.PeriodType.Value,
                        setupsReader.PeriodSetting.Value,
                        setupsReader.PeriodSetupId,
                        [],
                        []);
                    setupCargo.Types.Add(typeCargo);
                }

                if (!setupsReader.DataId.HasValue)
                    continue;

                // The same find-or-create step is used for data entries under the current type.
                // For example, rows (setup 5, type 10, data 20, notif 30), (5, 10, 20, 31) and (5,
                // 10, 21, NULL) give type 10 the entries 20 and 21, and entry 20 the notifications
                // 30 and 31.
                var dataCargo = typeCargo.Data.FirstOrDefault(x => x.DataId == setupsReader.DataId);
                if (dataCargo == null)
                {
                    dataCargo = new DeadlineSetupDataCargo(
                        setupsReader.TypeId.Value,
                        setupsReader.DataId.Value,
                        setupsReader.SelectedDate,
                        setupsReader.PeriodStartDate,
                        setupsReader.PeriodEndDate,
                        []);
                    typeCargo.Data.Add(dataCargo);
                }

                if (!setupsReader.NotifId.HasValue)
                    continue;

                // A notification id that is already present is skipped, so rows repeated by the
                // joins do not create duplicate notifications.
                if (dataCargo.NotificationsOnDay.Any(x => x.NotifId == setupsReader.NotifId))
                    continue;

                var deadlineItemCargo = new DeadlineSetupNotifItem(
                    setupsReader.NotifId.Value,
                    setupsReader.DataId.Value,
                    setupsReader.SendEmail,
                    setupsReader.SendWinTidNotif,
                    setupsReader.NrOfDays,
                    setupsReader.NotificationType.Value,
                    setupsReader.StartsAfterDays);

                dataCargo.NotificationsOnDay.Add(deadlineItemCargo);
            }

            Log.TraceExit(result);
            return result;
        }
        catch (Exception ex)
        {
            Log.TraceCatch("Failure listing deadline setup cargos with data", ex);
            throw;
        }
        finally
        {
            reader?.Close();
        }
    }

    /// <summary>
    /// Returns the custom messages grouped by type id, not by setup id, even though the filter is
    /// on setup ids. Because of the INNER JOIN, types without messages are left out of the
    /// dictionary entirely. A null or empty setupIds returns messages for all types.
    /// </summary>
    public Dictionary<int, List<DeadlineSetupTypeMessageCargo>> ListDeadlineSetupsCustomMessages(List<int> setupIds, ITransactionHelper transaction)
    {
        Log.TraceEntry(setupIds, transaction);

        IDataReader reader = null;

        const string query = @"
            SELECT type.type_id, msgs.message_id, msgs.message_type, msgs.message
            FROM deadline_setups_type type
            INNER JOIN deadline_setups_type_msgs msgs ON type.type_id = msgs.type_id
            {0}";

        try
        {
            var whereClause = "";

            if (!setupIds.IsNullOrEmpty())
                whereClause = $" WHERE ({SQLHelper.ExpandInClause("type.setup_id IN ({0})", setupIds)})";

            var completeQuery = string.Format(query, whereClause);

            var dataHelper = DataHelper.GetDataHelperObject();

            if (transaction == null)
                reader = dataHelper.ExecuteReader(CommandType.Text, completeQuery);
            else
                reader = dataHelper.ExecuteReader(transaction, CommandType.Text, completeQuery);

            var result = new Dictionary<int, List<DeadlineSetupTypeMessageCargo>>();
            while (reader.Read())
            {
                var typeId = DataHelper.Null2IntMin(reader[0]);
                var messageId = DataHelper.Null2IntMin(reader[1]);
                // The raw integer is cast to DeadlineMessageType without a range check, so a value
                // the enum does not define is kept as is.
                var messageType = (DeadlineMessageType)DataHelper.Null2IntMin(reader[2]);
                var messageText = DataHelper.Null2NullString(reader[3]);

                // The list for a type is created on its first message. Later messages for that
                // type are appended in reader order.
                if (!result.ContainsKey(typeId))
                    result.Add(typeId, []);

                var messageCargo = new DeadlineSetupTypeMessageCargo(messageId, typeId, messageText, messageType);

                result[typeId].Add(messageCargo);
            }

            Log.TraceExit(result);
            return result;
        }
        catch (Exception ex)
        {
            Log.TraceCatch("Failure listing deadline setup message cargos", ex);
            throw;
        }
        finally
        {
            reader?.Close();
        }
    }

    /// <summary>
    /// Deletes the selected categories of one category type for an absence setup. Deleting zero
    /// rows is not an error. Only DbException is wrapped into CouldNotDeleteDataException; the
    /// database message is copied into its text. Any other exception propagates unchanged.
    /// </summary>
    public void SlettValgteFravaerOppsettKategorier(
        int oppsettId,
        int kategoriType,
        ITransactionHelper transaction)
    {
        Log.TraceEntry(oppsettId, kategoriType, transaction);

        var dataHelper = DataHelper.GetDataHelperObject();

        // The values go in as named parameters. Only the parameter placeholders are joined into
        // the SQL text.
        var query = "DELETE FROM FravaerOppsettKategorier WHERE OppsettId=" + DataHelper.GetParameterName("oppsettId") +
                    " AND KategoriType=" + DataHelper.GetParameterName("kategoriType");

        try
        {
            var parameter = new[]
            {
                DataHelper.GetParameter("oppsettId", oppsettId),
                DataHelper.GetParameter("kategoriType", kategoriType)
            };

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, query, parameter);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, parameter);
        }
        catch (DbException ex)
        {
            throw new CouldNotDeleteDataException("Klarte ikke slette kategorier for FraværOppsett: OppsettId=" +
                                                  Convert.ToString(oppsettId) + " Feilmelding:" + ex.Message);
        }

        Log.TraceExit();
    }

    /// <summary>
    /// Deletes the categories selected for a single column of a result-report setup, leaving the
    /// other columns alone. Like the absence delete, zero affected rows is accepted, and only
    /// DbException is wrapped.
    /// </summary>
    public void SlettValgteResultatRapportOppsettKategorier(
        int oppsettId, int kolonneNr,
        ITransactionHelper transaction)
    {
        Log.TraceEntry(oppsettId, kolonneNr, transaction);

        var dataHelper = DataHelper.GetDataHelperObject();

        var query = "DELETE FROM ResultatRappOppsettKategorier WHERE OppsettId=" +
                    DataHelper.GetParameterName("oppsettId") +
                    " AND KolonneNr=" + DataHelper.GetParameterName("kolonneNr") + " ";

        try
        {
            var parameter = new[]
            {
                DataHelper.GetParameter("oppsettId", oppsettId),
                DataHelper.GetParameter("kolonneNr", kolonneNr)
            };

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, query, parameter);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, parameter);
        }
        catch (DbException ex)
        {
            throw new CouldNotDeleteDataException("Klarte ikke slette kategorier for ResultatRapportOppsett: OppsettId=" +
                                                  Convert.ToString(oppsettId) + " Feilmelding:" + ex.Message);
        }

        Log.TraceExit();
    }

    /// <summary>
    /// Deletes the category selections of every column of a result-report setup. The per-column
    /// delete above is the narrower version.
    /// </summary>
    public void DeleteAllResultReportSelectedCategories(int oppsettId, ITransactionHelper transaction)
    {
        Log.TraceEntry(oppsettId, transaction);

        var dataHelper = DataHelper.GetDataHelperObject();

        var query = "DELETE FROM ResultatRappOppsettKategorier WHERE OppsettId=" +
                    DataHelper.GetParameterName("oppsettId");

        try
        {
            var parameter = new[]
            {
                DataHelper.GetParameter("oppsettId", oppsettId)
            };

            if (transaction == null)
                dataHelper.ExecuteNonQuery(CommandType.Text, query, parameter);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, parameter);
        }
        catch (DbException ex)
        {
            throw new CouldNotDeleteDataException("Klarte ikke slette kategorier for ResultatRapportOppsett: OppsettId=" +
                                                  Convert.ToString(oppsettId) + " Feilmelding:" + ex.Message);
        }

        Log.TraceExit();
    }

    /// <summary>
    /// Lists result-report setups ordered by name and keyed by setup id. A null or empty brukerId
    /// returns all setups. Otherwise it returns the setups owned by that user plus those marked as
    /// usable by others.
    /// </summary>
    public ResultatRapportOppsettListe ListResultatRapportOppsett(String brukerId, ITransactionHelper transaction)
    {
        Log.TraceEntry(brukerId, transaction);

        var resultListe = new ResultatRapportOppsettListe();
        IDataReader reader = null;
        var dataHelper = DataHelper.GetDataHelperObject();
        var where = " WHERE BrukerId = "
                    + DataHelper.GetParameterName("brukerId")
                    + " OR KanBrukesAvAndre = 1 ";
        var order = " ORDER BY Navn ";
        var query = "Select oppsettid,navn,rapportnavn,brukerid,kanbrukesavandre,sistendret,sistendretav From ResultatRapportOppsett";

        var listAll = true;
        // The WHERE clause, and so the parameter, is added only when a user id is given. The
        // parameter array below is built either way, but it is passed to ExecuteReader only when
        // listAll is false, so the SQL never references an unbound parameter.
        if (!String.IsNullOrEmpty(brukerId))
        {
            query += where;
            listAll = false;
        }
        query += order;

        try
        {
            var parameter = new[]
            {
                DataHelper.GetParameter("brukerId", brukerId)
            };

            if (transaction == null)
                reader = listAll 
                    ? dataHelper.ExecuteReader(CommandType.Text, query)
                    : dataHelper.ExecuteReader(CommandType.Text, query, parameter);
            else
                reader = listAll
                    ? dataHelper.ExecuteReader(transaction, CommandType.Text, query)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameter);

            // The row's values are copied into a new cargo before the next Read. The reader
            // wrapper is rebuilt for each row over the same IDataReader.
            while (reader.Read())
            {
                var reportReader = new ResultatRapportOppsettReader(reader);
                var resultCargo = new ResultatRapportOppsettCargo
                    (reportReader.OppsettId, reportReader.Navn, reportReader.RapportNavn, reportReader.BrukerId, reportReader.KanBrukesAvAndre, reportReader.SistEndret, reportReader.SistEndretAv);

                resultListe.Add(reportReader.OppsettId, resultCargo);
            }
        }
        catch (DbException ex)
        {
            throw new CouldNotFetchDataException("Hent ListResultatRapportOppsett feilet: BrukerId= " + brukerId + " Feilmelding:" + ex.Message);
        }
        finally
        {
            reader?.Close();
        }

        Log.TraceExit(resultListe);
        return resultListe;
    }
    /// <summary>
    /// Returns the selected categories of one category type for an absence setup, keyed by category
    /// number. No match gives an empty list.
    /// </summary>
    public FravaerOppsettKategorierListe ListSelectedAbsenceCategories(
        int oppsettId,
        int kategoriType,
        ITransactionHelper transaction)
    {
        Log.TraceEntry(oppsettId, kategoriType, transaction);

        var kategoriListe = new FravaerOppsettKategorierListe();
        IDataReader reader = null;

        var dataHelper = DataHelper.GetDataHelperObject();

        var query = "SELECT * FROM FravaerOppsettKategorier WHERE OppsettId=" + DataHelper.GetParameterName("oppsettId") +
                    " AND KategoriType=" + DataHelper.GetParameterName("kategoriType");

        try
        {
            var parameter = new[]
            {
                DataHelper.GetParameter("oppsettId", oppsettId),
                DataHelper.GetParameter("kategoriType", kategoriType)
            };

            if (transaction == null)
                reader = dataHelper.ExecuteReader(CommandType.Text, query, parameter);
            else
                reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameter);

            while (reader.Read())
            {
                var kategoriReader = new FravaerOppsettKategorierReader(reader);

                var resultCargo =
                    new FravaerOppsettKategorierCargo(kategoriReader.OppsettId, kategoriReader.KategoriNr,
                        kategoriReader.KategoriType);

                kategoriListe.Add(resultCargo.KategoriNr, resultCargo);
            }
        }
        catch (DbException ex)
        {
            // The text labels the value as BrukerId, but the value inserted is the setup id.
            throw new CouldNotFetchDataException("Hent FraværsOppsettKategorier feilet: BrukerId= " +
                                                 Convert.ToString(oppsettId) + " Feilmelding:" + ex.Message);
        }
        finally
        {
            reader?.Close();
        }

        Log.TraceExit(kategoriListe);
        return kategoriListe;
    }
    /// <summary>
    /// Returns the categories selected for one column of a result-report setup, keyed by category
    /// id. Unlike the absence version, it wraps every exception, not just DbException, and keeps
    /// the original as the inner exception.
    /// </summary>
    public SetupCategorySelectionCargoList ListSelectedResultReportCategories(
        int oppsettId,
        int kolonneNr,
        ITransactionHelper transaction)
    {
        Log.TraceEntry(oppsettId, kolonneNr, transaction);

        var kategoriListe = new SetupCategorySelectionCargoList();
        IDataReader reader = null;

        var dataHelper = DataHelper.GetDataHelperObject();

        var query = "SELECT * FROM ResultatRappOppsettKategorier WHERE OppsettId=" +
                    DataHelper.GetParameterName("oppsettId") +
                    " AND KolonneNr=" + DataHelper.GetParameterName("kolonneNr");

        try
        {
            var parameter = new[]
            {
                DataHelper.GetParameter("oppsettId", oppsettId),
                DataHelper.GetParameter("kolonneNr", kolonneNr)
            };

            if (transaction == null)
                reader = dataHelper.ExecuteReader(CommandType.Text, query, parameter);
            else
                reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameter);

            while (reader.Read())
            {
                var kategoriReader = new SetupCategorySelectionCargoReader(reader);

                var resultCargo =
                    new SetupCategorySelectionCargo(kategoriReader.SetupId, kategoriReader.ColumnNo,
                        kategoriReader.CategoryId);

                kategoriListe.Add(resultCargo.CategoryId, resultCargo);
            }
        }
        catch (Exception ex)
        {
            throw new CouldNotFetchDataException("Hent ResultatRappOppsettKategorier feilet: BrukerId= " +
                                                 oppsettId + " Feilmelding:" + ex.Message, ex);
        }
        finally
        {
            reader?.Close();
        }

        Log.TraceExit(kategoriListe);
        return kategoriListe;
    }

    /// <summary>
    /// Lists the absence codes linked to a setup, as id and name pairs ordered by name. It can be
    /// narrowed by visibility flags. The query runs in one try block and the rows are read in
    /// another. Failures while running the query become SupportLibrary SystemException, while
    /// failures during reading propagate unwrapped, after the reader is closed.
    /// </summary>
    public IdOgStrengListe HentFravaersKodeListe(
        int oppsettId,
        ITransactionHelper transaction,
        int? visibleInRegistration = null,
        int? visibleInMaintenance = null,
        int? visibleInAbsence = null,
        int? visibleInSickleave = null,
        int? visibleInAbsenceOverlaps = null)
    {
        Log.TraceEntry(oppsettId, transaction, visibleInRegistration, visibleInMaintenance, visibleInAbsence, visibleInSickleave, visibleInAbsenceOverlaps);

        var fravaersKodeListe = new IdOgStrengListe();
        IDataReader reader = null;
        var dataHelper = DataHelper.GetDataHelperObject();
        // The setup, its code links and the code table are joined through conditions in the WHERE
        // clause. The ({0}) placeholder takes the visibility filter.
        var query = @"Select FravaersKodeOppsett.fravaerskode_nr,fravaerskode_navn From ApplikasjonOppsett,FravaersKodeOppsett,fravaerskode Where ApplikasjonOppsett.OppsettID = " +
                     DataHelper.GetParameterName("oppsettId") +
                     @" And ApplikasjonOppsett.OppsettID=FravaersKodeOppsett.OppsettID And FravaersKodeOppsett.fravaerskode_nr=fravaerskode.fravaerskode_nr and ({0}) ORDER BY fravaerskode_navn";
        try
        {
            var parameter = new[]
            {
                DataHelper.GetParameter("oppsettId", oppsettId)
            };

            // Only a flag equal to 1 adds a condition; null or any other value is ignored. The
            // conditions are joined with OR, so a code passes if it is visible in any chosen
            // place. For example, registration 1 and absence 1 give "(visible_in_registration = 1
            // OR visible_in_absence = 1)". With no flags set, "1=1" keeps every linked code.
            var filters = new List<string>();
            if (visibleInRegistration == 1) filters.Add("visible_in_registration = 1");
            if (visibleInMaintenance == 1) filters.Add("visible_in_maintenance = 1");
            if (visibleInAbsence == 1) filters.Add("visible_in_absence = 1");
            if (visibleInSickleave == 1) filters.Add("visible_in_sickleave = 1");
            if (visibleInAbsenceOverlaps == 1) filters.Add("visible_in_absence_overlaps = 1");

            query = string.Format(query, filters.Count > 0 ? string.Join(" OR ", filters) : "1=1");

            if (transaction == null)
                reader = dataHelper.ExecuteReader(CommandType.Text, query, parameter);
            else
                reader = dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameter);

        }
        catch (DbException ex)
        {
            throw new SupportLibrary.Exceptions.SystemException(
                "Feil oppsto under henting av oppsettdata med ID=" + oppsettId, ex);
        }
        catch (System.Exception ex)
        {
            throw new SupportLibrary.Exceptions.SystemException(
                "Feil oppsto under henting av oppsettdata med ID=" + oppsettId, ex);
        }

        try
        {
            // The wrapper is created once over the live reader, before the first Read. Its
            // properties are read after each Read to get the current row's id and name.
            var reportReader = new FravaerskodeListeReader(reader);
            while (reader.Read())
            {
                fravaersKodeListe.Add(reportReader.FravaersKodeID,
                    reportReader.FravaersKodeNavn);
            }
        }
        finally
        {
            reader?.Close();
        }

        Log.TraceExit(fravaersKodeListe);
        return fravaersKodeListe;
    }

    /// <summary>
    /// Inserts one link between a setup and an absence code. A DbException, such as a duplicate or
    /// a missing key, becomes CouldNotSaveDataException carrying the database message. An insert
    /// that reports zero affected rows also throws. Unlike the delete methods, this one treats zero
    /// rows as a failure.
    /// </summary>
    public void LagreFravaersKodeOppsett(
        int oppsettId,
        int fravaersKodeNr,
        ITransactionHelper transaction)
    {
        Log.TraceEntry(oppsettId, fravaersKodeNr, transaction);

        var query = @"Insert into FravaersKodeOppsett(OppsettId, fravaerskode_nr) values (" +
                             DataHelper.GetParameterName("oppsettId") + "," +
                             DataHelper.GetParameterName("fravaersKodeNr") + ")";

        int count;
        try
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameterList = new[]
            {
                DataHelper.GetParameter("oppsettId", oppsettId),
                DataHelper.GetParameter("fravaersKodeNr", fravaersKodeNr)
            };

            if (transaction == null)
                count = dataHelper.ExecuteNonQuery(CommandType.Text, query, parameterList);
            else
                count = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, parameterList);
        }
        catch (DbException ex)
        {
            throw new CouldNotSaveDataException("Lagre FravaersKodeOppsett feilet: oppsettId=" + oppsettId +
                                                "Feilmelding:" + ex.Message);
        }

        // count is always assigned here, because an exception in the try block leaves the method
        // before this line.
        if (count == 0)
            throw new CouldNotSaveDataException("Lagre FravaerskodeOppsett feilet: OppsettId=" + oppsettId);

        Log.TraceExit();
    }

    /// <summary>
    /// Inserts one link between a setup and an overtime code. It follows the same rules as the
    /// absence code insert: a wrapped DbException, and an exception when no row is reported as
    /// inserted.
    /// </summary>
    public void LagreOTKodeOppsett(
        int oppsettId,
        int otKodeNr,
        ITransactionHelper transaction)
    {
        Log.TraceEntry(oppsettId, otKodeNr, transaction);

        var query = @"Insert into OTKodeOppsett(OppsettId, overtidskode_nr) values (" +
                             DataHelper.GetParameterName("oppsettId") + "," +
                             DataHelper.GetParameterName("otKodeNr") + ")";

        int count;
        try
        {
            var dataHelper = DataHelper.GetDataHelperObject();
            var parameterList = new[]
            {
                DataHelper.GetParameter("oppsettId", oppsettId),
                DataHelper.GetParameter("otKodeNr", otKodeNr)
            };

            if (transaction == null)
                count = dataHelper.ExecuteNonQuery(CommandType.Text, query, parameterList);
            else
                count = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, query, parameterList);
        }
        catch (DbException ex)
        {
            throw new CouldNotSaveDataException("Lagre OTKodeOppsett feilet: oppsettId=" + oppsettId +
                                                "Feilmelding:" + ex.Message);
        }

        if (count == 0)
            throw new CouldNotSaveDataException("Lagre OTKodeOppsett feilet: OppsettId=" + oppsettId);

        Log.TraceExit();
    }
}
