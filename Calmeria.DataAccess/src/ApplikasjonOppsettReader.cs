/*
 * Exposes one row of an application-setup result set as typed properties on top of
 * DataReaderWrapper. The constructor passes the wrapped IDataReader and the private enum type to
 * the base. Each getter casts an enum member to its ordinal, looks up that slot in the inherited
 * indexArray, and reads dataReader at the resulting position on the current record. The raw value
 * is then converted through a DataHelper routine: Int2bool for flags, Null2IntMin for numbers,
 * Null2EmptyString for text, Null2EmptyDateTime for the change time and Object2NullableInt for the
 * dashboard setup. Nothing is cached, so every value follows whatever record the underlying reader
 * is on.
 */
#region Using
using System;
using System.Data;

using SupportLibrary.Data;
#endregion

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Summary description for ApplikasjonOppsettReader.
    /// </summary>
    public class ApplikasjonOppsettReader : DataReaderWrapper
    {
        #region Enums
		/// <summary>
		/// Members take implicit ordinals 0 to 42 in declaration order, and those ordinals are the
		/// only link between a property and its indexArray slot. Inserting or reordering a member
		/// shifts every later ordinal, so existing getters would read different slots. Appending
		/// after historical_editing_days leaves all current ordinals unchanged.
		/// </summary>
		private enum ApplikasjonOppsettReaderEnum
		{
			Startside,
			Spraakkode,
			TilgangTilGodkjenning,
			TilgangTilKorrigering,
			GangtidInn,
			GangtidUt,
			SessionTimeOut,
			BrukerTillegg,
			AccessToMaintenanceExtras,
			Navn,
			BrukerId,
			SistEndret,
			KanBrukesAvAndre,
			OppsettId,
			GangtidLeggesBarePaaInn,
			SistEndretAv,
			MaaHaStemplingFoerGodkjenning,
			MinWinTidForVisuallyImpaired,
			ShowJobResultsInMinWinTid,
			ShowKstedResultsInMinWinTid,
			IncludeManagerFunctionality,
			allow_internet_access,
			allow_edit_calculation_scheme,
			mandatory_correction_comment,
			IsManagerSetup,
			OverviewCategory1,
			OverviewCategory2,
			OverviewCategory3,
			OverviewCategory4,
            SendAbsencesToOutlook,
			SendAbsencesToOutlookAfterManagerApproval,
			EmailNotificationOnSaveAbsence,
            IsStaffing,
			emp_status_access,
			status_all_employees,
			start_up_time_terminal,
			can_enter_self_defined_info,
            enable_aml_status_display,
            two_factor_auth_req,
            only_registration_from_internet,
			can_edit_children,
			default_dashboard_setup,
			historical_editing_days
		}
        #endregion

        #region Constructor
        /// <summary>
        /// Passes the reader and the enum's Type, not an instance, to DataReaderWrapper. Every
        /// getter below depends on the indexArray the base provides for that enum.
        /// </summary>
        public ApplikasjonOppsettReader(IDataReader reader)
            : base(reader, typeof(ApplikasjonOppsettReaderEnum))
        { }
        #endregion

        #region Private methods/properties
        #endregion

        #region Public methods/properties
        /// <summary>
        /// Example: OppsettId is the fourteenth member, so the cast gives 13 and the value comes
        /// from dataReader[indexArray[13]]. The result is a plain int, so a NULL column cannot come
        /// back as null and is whatever Null2IntMin yields.
        /// </summary>
        public int OppsettId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.OppsettId]]); }
        }
        /// <summary>
        /// Unlike the Null2IntMin getters, this returns int? through Object2NullableInt, so callers
        /// handle the no-value case themselves. default_dashboard_setup is ordinal 41, next to
        /// last.
        /// </summary>
        public int? DefaultDashboardSetup
		{
			get { return DataHelper.Object2NullableInt(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.default_dashboard_setup]]); }
		}
        public bool IsStaffing
		{
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.IsStaffing]]); }
		}
        /// <summary>
        /// The property name and the enum member differ here: EmployeeStatusAccess reads
        /// emp_status_access (ordinal 33), and AllEmployeeAccessInStatus below reads
        /// status_all_employees (34). Renaming either side needs the other kept in step.
        /// </summary>
        public bool EmployeeStatusAccess
		{
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.emp_status_access]]); }
		}
        public bool AllEmployeeAccessInStatus
		{
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.status_all_employees]]); }
        }
        public int Startside
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.Startside]]); }
        }
        public String Spraakkode
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.Spraakkode]]); }
        }
        /// <summary>
        /// Like every bool property in this reader, the flag goes through DataHelper.Int2bool, so
        /// the rule for NULL and non-zero values lives in one helper that the other readers here
        /// also use.
        /// </summary>
        public bool TilgangTilGodkjenning
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.TilgangTilGodkjenning]]); }
        }
        public bool TilgangTilKorrigering
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.TilgangTilKorrigering]]); }
        }
        public bool GangtidLeggesBarePaaInn
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.GangtidLeggesBarePaaInn]]); }
        }
        /// <summary>
        /// GangtidInn (ordinal 4) and GangtidUt (5) are read independently. The reader does not
        /// combine them with the GangtidLeggesBarePaaInn flag, so any such rule is up to callers.
        /// </summary>
        public int GangtidInn
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.GangtidInn]]); }
        }
        public int GangtidUt
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.GangtidUt]]); }
        }

        public int StartUpTimeTerminal
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.start_up_time_terminal]]); }
        }
        public int SessionTimeOut
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.SessionTimeOut]]); }
        }
        /// <summary>
        /// Antall dager saksbehandler maksimalt får rette i historien.
        /// </summary>
        public int NrOfDaysForHistoricalEditing
        {
            // historical_editing_days is the last member, ordinal 42. Because the result is a
            // plain int, a NULL column comes back as Null2IntMin's value rather than as a missing
            // limit.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.historical_editing_days]]); }
        }
        public bool BrukerTillegg
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.BrukerTillegg]]); }
        }
        public bool AccessToMaintenanceExtras
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.AccessToMaintenanceExtras]]); }
        }
        public String Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.Navn]]); }
        }
        public String BrukerId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.BrukerId]]); }
        }
        /// <summary>
        /// The return type is the DateTime value type, so it can never be null. A missing timestamp
        /// surfaces as whatever Null2EmptyDateTime returns.
        /// </summary>
        public DateTime SistEndret
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.SistEndret]]); }
        }
        public bool KanBrukesAvAndre
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.KanBrukesAvAndre]]); }
        }
        public String SistEndretAv
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.SistEndretAv]]); }
        }
        public bool MaaHaStemplingFoerGodkjenning
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.MaaHaStemplingFoerGodkjenning]]); }
        }
        public bool MinWinTidForVisuallyImpaired
		{
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.MinWinTidForVisuallyImpaired]]); }
		}
        public bool ShowJobResultsInMinWinTid
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.ShowJobResultsInMinWinTid]]); }
        }
        public bool ShowKstedResultsInMinWinTid
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.ShowKstedResultsInMinWinTid]]); }
        }
        public bool IncludeManagerFunctionality
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.IncludeManagerFunctionality]]); }
        }
        /// <summary>
        /// Indikerer om tilgang til programmet skal kunne sjekkes via internett
        /// </summary>
        public bool AllowInternetAccess
        {
            // Ordinal 21. This flag is read independently of OnlyRegistrationFromInternet and
            // TwoFactorAuthRequired, and the reader applies no rule linking them.
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.allow_internet_access]]); }
        }
        public bool AllowEditCalculationScheme
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.allow_edit_calculation_scheme]]); }
        }
        public bool MandatoryCorrectionComment
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.mandatory_correction_comment]]); }
        }
        public bool IsManagerSetup
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.IsManagerSetup]]); }
        }
        /// <summary>
        /// The four overview categories are separate columns at ordinals 25 to 28, each read as a
        /// plain int. There is no array form, so a fifth category would need a new enum member and
        /// a new property.
        /// </summary>
        public int OverviewCategory1
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.OverviewCategory1]]); }
        }
        public int OverviewCategory2
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.OverviewCategory2]]); }
        }
        public int OverviewCategory3
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.OverviewCategory3]]); }
        }
        public int OverviewCategory4
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.OverviewCategory4]]); }
        }
        public bool SendAbsencesToOutlook
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.SendAbsencesToOutlook]]); }
        }
		/// <summary>
		/// Read as a flag of its own, independent of SendAbsencesToOutlook (ordinals 30 and 29).
		/// The reader does not make this one depend on the other being set.
		/// </summary>
		public bool SendAbsencesToOutlookAfterManagerApproval
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.SendAbsencesToOutlookAfterManagerApproval]]); }
		}
		public bool EmailNotificationOnSaveAbsence
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.EmailNotificationOnSaveAbsence]]); }
        }
        public bool CanEnterSelfDefinedInfo
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.can_enter_self_defined_info]]); }
        }
        public bool EnableAMLStatusDisplay
		{
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.enable_aml_status_display]]); }
		}
        public bool CanEditChildren
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.can_edit_children]]); }
		}

        public bool TwoFactorAuthRequired
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.two_factor_auth_req]]); }
        }
        public bool OnlyRegistrationFromInternet
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettReaderEnum.only_registration_from_internet]]); }
        }
        #endregion

    }
}
