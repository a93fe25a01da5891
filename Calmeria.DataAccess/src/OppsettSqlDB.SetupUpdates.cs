/*
 * Saves edits to three kinds of stored setup records (absence, application and approval setups)
 * and clears the default flag on every AML setup row. Each Oppdater method builds a parameterized
 * UPDATE keyed on OppsettId, runs each cargo value through a DataHelper conversion before binding
 * it, and stamps the modification time from DateTime.Now. Every method runs on its own when the
 * transaction argument is null, or inside the caller's ITransactionHelper when one is given. The
 * Oppdater methods turn a DbException, or an update that touched no rows, into
 * CouldNotSaveDataException. The AML reset logs any exception and rethrows it unchanged.
 */
using System;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo;
using SupportLibrary.Exceptions;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
	public partial class OppsettSqlDB : AbstractDataAccess
	{
		#region Fravaeroppsett Intern

		/// <summary>
		/// Overwrites every editable column of the FravaerOppsett row whose OppsettId equals
		/// foCargo.OppsettId. Columns are not merged with stored values, so a field left empty in
		/// the cargo is written as whatever its DataHelper conversion yields. A null foCargo fails
		/// on the first field access inside the try; that exception is not a DbException, so it
		/// propagates unwrapped.
		/// </summary>
		private void OppdaterFravaerOppsett(FravaerOppsettCargo foCargo, ITransactionHelper transaction)
		{
			// Entry and exit tracing bracket only the success path; both throw sites below leave
			// the method before TraceExit.
			Log.TraceEntry(new object[] { foCargo, transaction });

			// Assigned only inside the try. The catch always throws, so the value is definitely
			// assigned by the time the row count is checked.
			int rowsaffected;

			// Parameter names are shifted one place from column names. Column Overskrift1 binds
			// "Overskrift2", Varighet1 binds "Varighet2", and so on up to
			// Overskrift4/"Overskrift5". When adding or renaming a column, use the same string in
			// GetParameterName here and in GetParameter below, or the placeholder will have no
			// value.
			string sql =
				"UPDATE FravaerOppsett SET Navn=" + DataHelper.GetParameterName("Navn1") + ",BrukerId=" + DataHelper.GetParameterName("BrukerId1") + ",SistEndret=" + DataHelper.GetParameterName("Now1") + ",KanBrukesAvAndre=" + DataHelper.GetParameterName("KanBrukesAvAndre1") +
				",RapportNavn=" + DataHelper.GetParameterName("RapportNavn1") + ",Overskrift1=" + DataHelper.GetParameterName("Overskrift2") + ",Varighet1=" + DataHelper.GetParameterName("Varighet2") + ",Overskrift2=" + DataHelper.GetParameterName("Overskrift3") +
				",Varighet2=" + DataHelper.GetParameterName("Varighet3") + ",Overskrift3=" + DataHelper.GetParameterName("Overskrift4") + ",Varighet3=" + DataHelper.GetParameterName("Varighet4") + ",Overskrift4=" + DataHelper.GetParameterName("Overskrift5") +
				",Varighet4=" + DataHelper.GetParameterName("Varighet5") + ",Aldersgruppe1Fra=" + DataHelper.GetParameterName("Aldersgruppe1Fra1") + ",Aldersgruppe1Til=" + DataHelper.GetParameterName("Aldersgruppe1Til1") +
				",Aldersgruppe2Fra=" + DataHelper.GetParameterName("Aldersgruppe2Fra1") + ",Aldersgruppe2Til=" + DataHelper.GetParameterName("Aldersgruppe2Til1") + ",Aldersgruppe3Fra=" + DataHelper.GetParameterName("Aldersgruppe3Fra1") +
				",Aldersgruppe3Til=" + DataHelper.GetParameterName("Aldersgruppe3Til1") + ",Aldersgruppe4Fra=" + DataHelper.GetParameterName("Aldersgruppe4Fra1") + ",Aldersgruppe4Til=" + DataHelper.GetParameterName("Aldersgruppe4Til1") +
				",DagsverkAntalltimer=" + DataHelper.GetParameterName("DagsverkAntallTimer1") + ",SistEndretAv = " + DataHelper.GetParameterName("LastModifiedBy1") +
				" WHERE OppsettId=" + DataHelper.GetParameterName("OppsettId");

			// Only DbException is caught. Failures raised while building parameters, such as a
			// null cargo, escape as their own types.
			try
			{
				IDataHelper dh = DataHelper.GetDataHelperObject();

				// Flags go through Bool2Int, text through EmptyString2Null, whole numbers through
				// IntMin2inull and DagsverkAntallTimer through DoubleMinToDBNull. The timestamp is
				// taken from DateTime.Now when the array is built, not from the cargo. OppsettId
				// is passed without conversion because it selects the row.
				IDataParameter[] sqlParams = new IDataParameter[]
											{
												DataHelper.GetParameter("Navn1", DataHelper.EmptyString2Null(foCargo.Navn)),
												DataHelper.GetParameter("BrukerId1", DataHelper.EmptyString2Null(foCargo.BrukerId)),
												DataHelper.GetParameter("Now1", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
												DataHelper.GetParameter("KanBrukesAvAndre1", DataHelper.Bool2Int(foCargo.KanBrukesAvAndre)),
												DataHelper.GetParameter("RapportNavn1", DataHelper.EmptyString2Null(foCargo.RapportNavn)),
												DataHelper.GetParameter("Overskrift2", DataHelper.EmptyString2Null(foCargo.Overskrift1)),
												DataHelper.GetParameter("Varighet2", DataHelper.IntMin2inull(foCargo.Varighet1)),
												DataHelper.GetParameter("Overskrift3", DataHelper.EmptyString2Null(foCargo.Overskrift2)),
												DataHelper.GetParameter("Varighet3", DataHelper.IntMin2inull(foCargo.Varighet2)),
												DataHelper.GetParameter("Overskrift4", DataHelper.EmptyString2Null(foCargo.Overskrift3)),
												DataHelper.GetParameter("Varighet4", DataHelper.IntMin2inull(foCargo.Varighet3)),
												DataHelper.GetParameter("Overskrift5", DataHelper.EmptyString2Null(foCargo.Overskrift4)),
												DataHelper.GetParameter("Varighet5", DataHelper.IntMin2inull(foCargo.Varighet4)),
												DataHelper.GetParameter("Aldersgruppe1Fra1", DataHelper.IntMin2inull(foCargo.Aldersgruppe1Fra)),
												DataHelper.GetParameter("Aldersgruppe1Til1", DataHelper.IntMin2inull(foCargo.Aldersgruppe1Til)),
												DataHelper.GetParameter("Aldersgruppe2Fra1", DataHelper.IntMin2inull(foCargo.Aldersgruppe2Fra)),
												DataHelper.GetParameter("Aldersgruppe2Til1", DataHelper.IntMin2inull(foCargo.Aldersgruppe2Til)),
												DataHelper.GetParameter("Aldersgruppe3Fra1", DataHelper.IntMin2inull(foCargo.Aldersgruppe3Fra)),
												DataHelper.GetParameter("Aldersgruppe3Til1", DataHelper.IntMin2inull(foCargo.Aldersgruppe3Til)),
												DataHelper.GetParameter("Aldersgruppe4Fra1", DataHelper.IntMin2inull(foCargo.Aldersgruppe4Fra)),
												DataHelper.GetParameter("Aldersgruppe4Til1", DataHelper.IntMin2inull(foCargo.Aldersgruppe4Til)),
												DataHelper.GetParameter("DagsverkAntallTimer1", DataHelper.DoubleMinToDBNull(foCargo.DagsverkAntallTimer)),
												DataHelper.GetParameter("LastModifiedBy1", DataHelper.EmptyString2Null(foCargo.LastModifiedBy)),
												DataHelper.GetParameter("OppsettId", foCargo.OppsettId)
											};

				// Kjør Update.
				if (transaction == null)
					rowsaffected = dh.ExecuteNonQuery(CommandType.Text, sql, sqlParams);
				else
				{
					//Running in transaction!
					rowsaffected = dh.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
				}

			}
			catch (DbException e)
			{
				// The new exception carries the driver's message as text only. The DbException
				// itself is not attached, so its stack trace and error codes are not available to
				// callers.
				throw new CouldNotSaveDataException("Lagre FraværOppsett feilet: OppsettId=" + foCargo.OppsettId + "Feilmelding:" + e.Message);
			}

			// Zero affected rows means the WHERE clause matched nothing, usually because no row
			// has this OppsettId. This is reported as a save failure rather than silently ignored.
			// It is checked outside the try so that this exception is not mistaken for a database
			// error.
			if (rowsaffected == 0)
				throw new CouldNotSaveDataException("Lagre FraværOppsett feilet: OppsettId=" + foCargo.OppsettId);

			Log.TraceExit();

			return;
		}


		#endregion

		#region Aml oppsett intern
		/// <summary>
		/// Sets Default_Setup to 0 on every row of aml_setup. There is no WHERE clause and there
		/// are no parameters. The affected-row count is ignored, so an empty table is not an error.
		/// Pass the same transaction as any following update so both commit or roll back together.
		/// </summary>
		public void ResetAMLSetupsDefaultState(ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { transaction });

			// Unconditional on purpose, as this clears the flag table-wide. Adding a filter would
			// change which rows keep a default.
			string sql = "UPDATE aml_setup SET Default_Setup = 0";
			try
			{
				// The same helper accessor is used by all methods in this file. Each call obtains
				// its own instance and keeps no reference to it.
				IDataHelper dh = DataHelper.GetDataHelperObject();

				// Kjør Update.
				if (transaction == null)
				{
					// Uses the parameterless ExecuteNonQuery overload because the statement has no
					// placeholders.
					dh.ExecuteNonQuery(CommandType.Text, sql);
				}
				else
				{
					//Running in transaction!
					dh.ExecuteNonQuery(transaction, CommandType.Text, sql);
				}
			}
			catch (Exception e)
			{
				// Unlike the Oppdater methods, this catch accepts every exception type and does
				// not wrap it. Callers receive the original exception.
				Log.TraceCatch("Failure resetting every aml setup to not being the default", e);
				// The bare throw rethrows the same exception object and keeps its original stack
				// trace.
				throw;
			}
			// Reached only when the update did not throw.
			Log.TraceExit();
		}
		#endregion

		#region Applikasjonsoppsett Intern
		/// <summary>
		/// Overwrites the ApplikasjonOppsett row with OppsettId equal to aoc.OppsettId. It follows
		/// the same flow as OppdaterFravaerOppsett: build the SQL, bind converted values, run with
		/// or without the transaction, then wrap DbException and reject zero affected rows.
		/// </summary>
		private void OppdaterApplikasjonOppsett(ApplikasjonOppsettCargo aoc, ITransactionHelper transaction)
		{
			// Logs the cargo and transaction on entry. There is no matching exit trace when the
			// method throws.
			Log.TraceEntry(new object[] { aoc, transaction });

			// Definitely assigned after the try for the same reason as in OppdaterFravaerOppsett:
			// the catch always throws.
			int rowsaffected;

			// The verbatim segments embed newlines and indentation, which SQL treats as
			// whitespace. Several columns bind parameters with different names.
			// historical_editing_days binds "NrOfDaysForHistoricalEditing", IsStaffing binds
			// "IsStaffingEmployee1", OverviewCategoryN binds "OverviewCategory(N+1)", and
			// "SendAbsencesToOutlookAfterManagerApproval" has no trailing 1. Keep each of these
			// strings identical to its GetParameter entry below.
			string sql = @"
                            UPDATE  ApplikasjonOppsett SET
                                    Startside = " + DataHelper.GetParameterName("StartSide1") + ", Spraakkode = " + DataHelper.GetParameterName("Spraakkode1") + ", TilgangTilGodkjenning = " + DataHelper.GetParameterName("TilgangTilGodkjenning1") + @",
                                    TilgangTilKorrigering = " + DataHelper.GetParameterName("TilgangTilKorrigering1") + ", GangtidLeggesBarePaaInn = " + DataHelper.GetParameterName("GangtidLeggesBarePaaInn1") + ", GangtidInn = " + DataHelper.GetParameterName("GangtidInn1") +
				", GangtidUt = " + DataHelper.GetParameterName("GangtidUt1") + ", start_up_time_terminal = " + DataHelper.GetParameterName("StartUpTimeTerminal1") + @",
                                    SessionTimeOut = " + DataHelper.GetParameterName("SessionTimeOut1") + ", historical_editing_days = " + DataHelper.GetParameterName("NrOfDaysForHistoricalEditing") +
				", BrukerTillegg = " + DataHelper.GetParameterName("BrukerTillegg1") + ", AccessToMaintenanceExtras = " + DataHelper.GetParameterName("AccessToMaintenanceExtras1") + ", Navn = " + DataHelper.GetParameterName("Navn1") +
				",BrukerId = " + DataHelper.GetParameterName("BrukerId1") + ", SistEndret = " + DataHelper.GetParameterName("Now1") + ", KanBrukesAvAndre = " + DataHelper.GetParameterName("KanBrukesAvAndre1") + @",
                                    SistEndretAv = " + DataHelper.GetParameterName("LastModifiedBy1") + ", MaaHaStemplingFoerGodkjenning = " + DataHelper.GetParameterName("MaaHaStemplingFoerGodkjenning1") + ", MinWinTidForVisuallyImpaired = " + DataHelper.GetParameterName("MinWinTidForVisuallyImpaired1") + @",
                                    ShowJobResultsInMinWinTid = " + DataHelper.GetParameterName("ShowJobResultsInMinWinTid1") + ", ShowKstedResultsInMinWinTid = " + DataHelper.GetParameterName("ShowKstedResultsInMinWinTid1") + ", IncludeManagerFunctionality = " + DataHelper.GetParameterName("IncludeManagerFunctionality1") + @",
                                    allow_internet_access = " + DataHelper.GetParameterName("AllowInternetAccess1") + ", allow_edit_calculation_scheme = " + DataHelper.GetParameterName("AllowEditCalculationScheme1") + ", mandatory_correction_comment = " + DataHelper.GetParameterName("MandatoryCorrectionComment1") + @",
                                    IsManagerSetup = " + DataHelper.GetParameterName("IsManagerSetup1") + ", OverviewCategory1 = " + DataHelper.GetParameterName("OverviewCategory2") + ", OverviewCategory2 = " + DataHelper.GetParameterName("OverviewCategory3") + ", OverviewCategory3 = " + DataHelper.GetParameterName("OverviewCategory4") + @",
                                    OverviewCategory4 = " + DataHelper.GetParameterName("OverviewCategory5") + ", SendAbsencesToOutlook = " + DataHelper.GetParameterName("SendAbsencesToOutlook1") + ", SendAbsencesToOutlookAfterManagerApproval = " + DataHelper.GetParameterName("SendAbsencesToOutlookAfterManagerApproval") + @",
                                    EmailNotificationOnSaveAbsence = " + DataHelper.GetParameterName("EmailNotificationOnSaveAbsence1") + ", IsStaffing = " + DataHelper.GetParameterName("IsStaffingEmployee1") + @",
                                    emp_status_access = " + DataHelper.GetParameterName("AccessToEmployeeStatuses1") + ", status_all_employees = " + DataHelper.GetParameterName("AccessToAllEmployeesInStatus1") + ", can_enter_self_defined_info = " + DataHelper.GetParameterName("CanEnterSelfDefinedInformation1") + ", enable_aml_status_display = " + DataHelper.GetParameterName("EnableAMLStatusDisplay1") + @",
                                    two_factor_auth_req = " + DataHelper.GetParameterName("TwoFactorAuthRequired1") + ", only_registration_from_internet = " + DataHelper.GetParameterName("AllowOnlyRegistrationFromInternet1") + ", can_edit_children = " + DataHelper.GetParameterName("CanEditChildren1") + ", default_dashboard_setup = " + DataHelper.GetParameterName("DefaultDashboardSetup1") + @"
                            WHERE OppsettId = " + DataHelper.GetParameterName("OppsettId");
			// As in the other Oppdater methods, only DbException is turned into
			// CouldNotSaveDataException.
			try
			{
				IDataHelper dh = DataHelper.GetDataHelperObject();

				// Most flags go through Bool2Int and most numbers through IntMin2inull.
				// DefaultDashboardSetup is the one nullable cargo value here and uses
				// NullableInt2Null instead. The array order does not have to follow the column
				// order in the SQL text. Each value is matched through the name given to
				// GetParameter.
				IDataParameter[] sqlParams = new IDataParameter[]
											{
												DataHelper.GetParameter("StartSide1", DataHelper.IntMin2inull(aoc.StartSide)),
												DataHelper.GetParameter("Spraakkode1", DataHelper.EmptyString2Null(aoc.Spraakkode)),
												DataHelper.GetParameter("TilgangTilGodkjenning1", DataHelper.Bool2Int(aoc.TilgangTilGodkjenning)),
												DataHelper.GetParameter("TilgangTilKorrigering1", DataHelper.Bool2Int(aoc.TilgangTilKorrigering)),
												DataHelper.GetParameter("GangtidLeggesBarePaaInn1", DataHelper.Bool2Int(aoc.GangtidLeggesBarePaaInn)),
												DataHelper.GetParameter("GangtidInn1", DataHelper.IntMin2inull(aoc.GangtidInn)),
												DataHelper.GetParameter("GangtidUt1", DataHelper.IntMin2inull(aoc.GangtidUt)),
												DataHelper.GetParameter("StartUpTimeTerminal1", DataHelper.IntMin2inull(aoc.StartUpTimeTerminal)),
												DataHelper.GetParameter("SessionTimeOut1", DataHelper.IntMin2inull(aoc.SessionTimeOut)),
												DataHelper.GetParameter("NrOfDaysForHistoricalEditing", DataHelper.IntMin2inull(aoc.NrOfDaysForHistoricalEditing)),
												DataHelper.GetParameter("BrukerTillegg1", DataHelper.Bool2Int(aoc.BrukerTillegg)),
												DataHelper.GetParameter("AccessToMaintenanceExtras1", DataHelper.Bool2Int(aoc.AccessToMaintenanceExtras)),
												DataHelper.GetParameter("Navn1", DataHelper.EmptyString2Null(aoc.Navn)),
												DataHelper.GetParameter("BrukerId1", DataHelper.EmptyString2Null(aoc.BrukerId)),
												DataHelper.GetParameter("Now1", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
												DataHelper.GetParameter("KanBrukesAvAndre1", DataHelper.Bool2Int(aoc.KanBrukesAvAndre)),
												DataHelper.GetParameter("LastModifiedBy1", DataHelper.EmptyString2Null(aoc.LastModifiedBy)),
												DataHelper.GetParameter("MaaHaStemplingFoerGodkjenning1", DataHelper.Bool2Int(aoc.MaaHaStemplingFoerGodkjenning)),
												DataHelper.GetParameter("MinWinTidForVisuallyImpaired1", DataHelper.Bool2Int(aoc.MinWinTidForVisuallyImpaired)),
												DataHelper.GetParameter("ShowJobResultsInMinWinTid1", DataHelper.Bool2Int(aoc.ShowJobResultsInMinWinTid)),
												DataHelper.GetParameter("ShowKstedResultsInMinWinTid1", DataHelper.Bool2Int(aoc.ShowKstedResultsInMinWinTid)),
												DataHelper.GetParameter("IncludeManagerFunctionality1", DataHelper.Bool2Int(aoc.IncludeManagerFunctionality)),
												DataHelper.GetParameter("AllowInternetAccess1", DataHelper.Bool2Int(aoc.AllowInternetAccess)),
												DataHelper.GetParameter("AllowEditCalculationScheme1", DataHelper.Bool2Int(aoc.AllowEditCalculationScheme)),
												DataHelper.GetParameter("MandatoryCorrectionComment1", DataHelper.Bool2Int(aoc.MandatoryCorrectionComment)),
												DataHelper.GetParameter("IsManagerSetup1", DataHelper.Bool2Int(aoc.IsManagerSetup)),
												DataHelper.GetParameter("OverviewCategory2", DataHelper.IntMin2inull(aoc.OverviewCategory1)),
												DataHelper.GetParameter("OverviewCategory3", DataHelper.IntMin2inull(aoc.OverviewCategory2)),
												DataHelper.GetParameter("OverviewCategory4", DataHelper.IntMin2inull(aoc.OverviewCategory3)),
												DataHelper.GetParameter("OverviewCategory5", DataHelper.IntMin2inull(aoc.OverviewCategory4)),
												DataHelper.GetParameter("SendAbsencesToOutlook1", DataHelper.Bool2Int(aoc.SendAbsencesToOutlook)),
												DataHelper.GetParameter("SendAbsencesToOutlookAfterManagerApproval", DataHelper.Bool2Int(aoc.SendAbsencesToOutlookAfterManagerApproval)),
												DataHelper.GetParameter("EmailNotificationOnSaveAbsence1", DataHelper.Bool2Int(aoc.EmailNotificationOnSaveAbsence)),
												DataHelper.GetParameter("IsStaffingEmployee1", DataHelper.Bool2Int(aoc.IsStaffingEmployee)),
												DataHelper.GetParameter("AccessToEmployeeStatuses1", DataHelper.Bool2Int(aoc.AccessToEmployeeStatuses)),
												DataHelper.GetParameter("AccessToAllEmployeesInStatus1", DataHelper.Bool2Int(aoc.AccessToAllEmployeesInStatus)),
												DataHelper.GetParameter("CanEnterSelfDefinedInformation1", DataHelper.Bool2Int(aoc.CanEnterSelfDefinedInformation)),
												DataHelper.GetParameter("EnableAMLStatusDisplay1", DataHelper.Bool2Int(aoc.EnableAMLStatusDisplay)), 
												DataHelper.GetParameter("TwoFactorAuthRequired1", DataHelper.Bool2Int(aoc.TwoFactorAuthRequired)),
												DataHelper.GetParameter("AllowOnlyRegistrationFromInternet1", DataHelper.Bool2Int(aoc.AllowOnlyRegistrationFromInternet)), 
												DataHelper.GetParameter("CanEditChildren1", DataHelper.Bool2Int(aoc.CanEditChildren)),
												DataHelper.GetParameter("DefaultDashboardSetup1", DataHelper.NullableInt2Null(aoc.DefaultDashboardSetup)),
												DataHelper.GetParameter("OppsettId", aoc.OppsettId)
											};

				// Kjør Update.
				if (transaction == null)
					rowsaffected = dh.ExecuteNonQuery(CommandType.Text, sql, sqlParams);
				else
				{
					//Running in transaction!
					rowsaffected = dh.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
				}

			}
			catch (DbException e)
			{
				// As in the absence setup, the driver message is copied into the text and the
				// DbException is not attached.
				throw new CouldNotSaveDataException("Lagre ApplikasjonOppsett feilet: OppsettId=" + aoc.OppsettId + "Feilmelding:" + e.Message);
			}

			// No matching ApplikasjonOppsett row for this OppsettId means nothing was saved, so
			// the method fails instead of returning normally.
			if (rowsaffected == 0)
				throw new CouldNotSaveDataException("Lagre ApplikasjonOppsett feilet: OppsettId=" + aoc.OppsettId);

			// Only logged after both the update and the row-count check succeed.
			Log.TraceExit();

		}

		#endregion

		#region Godkjenningsoppsett Intern
		/// <summary>
		/// Updates seven columns of the GodkjenningOppsett row with OppsettId equal to
		/// goc.OppsettId, including the two audit fields SistEndret and SistEndretAv. The
		/// transaction choice is written as a single conditional expression, with the same meaning
		/// as the if/else in the other methods.
		/// </summary>
		private void OppdaterGodkjenningOppsett(GodkjenningOppsettCargo goc, ITransactionHelper transaction)
		{
			// Entry trace; the exit trace at the end is skipped on any thrown exception.
			Log.TraceEntry(new object[] { goc, transaction });

			// Assigned in the try. The always-throwing catch keeps it definitely assigned for the
			// check after the block.
			int rowsAffected;

			// Here every column binds a parameter named after the column with a 1 suffix, except
			// the key, which binds "OppsettId".
			string sql = @"UPDATE GodkjenningOppsett SET Navn=" + DataHelper.GetParameterName("Navn1") +
									   ",BrukerId=" + DataHelper.GetParameterName("BrukerId1") + ",KostnadstedSomDefault=" + DataHelper.GetParameterName("KostnadstedSomDefault1") +
									   ",KanBrukesAvAndre=" + DataHelper.GetParameterName("KanBrukesAvAndre1") + ",SistEndret=" + DataHelper.GetParameterName("Now1") +
									   ",SistEndretAv=" + DataHelper.GetParameterName("LastModifiedBy1") + ",HideApprovePeriod=" + DataHelper.GetParameterName("HideApprovePeriod1") + " WHERE OppsettId=" + DataHelper.GetParameterName("OppsettId");

			// Any non-DbException raised in this block propagates as is.
			try
			{
				IDataHelper dh = DataHelper.GetDataHelperObject();

				// KostnadstedSomDefault, KanBrukesAvAndre and HideApprovePeriod are stored through
				// Bool2Int. Now1 is the local time when the array is built.
				IDataParameter[] sqlParams = new IDataParameter[]
											{
												DataHelper.GetParameter("Navn1", DataHelper.EmptyString2Null(goc.Navn)),
												DataHelper.GetParameter("BrukerId1", DataHelper.EmptyString2Null(goc.BrukerId)),
												DataHelper.GetParameter("KostnadstedSomDefault1", DataHelper.Bool2Int(goc.KostnadstedSomDefault)),
												DataHelper.GetParameter("KanBrukesAvAndre1", DataHelper.Bool2Int(goc.KanBrukesAvAndre)),
												DataHelper.GetParameter("Now1", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
												DataHelper.GetParameter("LastModifiedBy1", DataHelper.EmptyString2Null(goc.LastModifiedBy)),
												DataHelper.GetParameter("HideApprovePeriod1", DataHelper.Bool2Int(goc.HideApprovePeriod)),
												DataHelper.GetParameter("OppsettId", goc.OppsettId)
											};

				// Kjør Update.
				rowsAffected = transaction == null ? dh.ExecuteNonQuery(CommandType.Text, sql, sqlParams) : dh.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
			}
			catch (DbException e)
			{
				// This wrapper formats the id and message with separators and passes e as the
				// inner exception, so the driver's details stay reachable from the caught
				// CouldNotSaveDataException.
				throw new CouldNotSaveDataException(String.Format("Lagre GodkjenningOppsett feilet: OppsettId={0} Feilmelding: {1}", goc.OppsettId, e.Message), e);
			}

			// Uses its own message wording for the zero-row case, distinct from the DbException
			// case above. Callers can tell a missing row from a database error only by the text
			// and the presence of an inner exception.
			if (rowsAffected == 0)
				throw new CouldNotSaveDataException(string.Format("Lagret ingen rader i GodkjenningOppsett: OppsettId={0}", goc.OppsettId));

			// Exit trace, reached only on a successful update of at least one row.
			Log.TraceExit();
		}

		#endregion
	}
}
