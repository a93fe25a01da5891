/*
 * Wraps a result set of deadline setups so that each column of the current row is read through a
 * typed property. The enum type passed to DataReaderWrapper fixes the ordinals used to look up
 * indexArray, and each getter reads dataReader at the position found there. Most ids come back as
 * int? through Object2NullableInt and dates through Null2EmptyDateTime. Four columns are parsed
 * into enums from their string form and give null when the column text is empty.
 */
using System;
using SupportLibrary.Data;
using System.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess
{
    public class DeadlineSetupsReader : DataReaderWrapper
    {
        #region Enum
        /// <summary>
        /// Ordinals run 0 to 16 in declaration order. type_id (14), period_setup_id (15) and
        /// starts_after_days (16) come after period_setting, so columns appended at the end keep
        /// the earlier getters on the same slots.
        /// </summary>
        private enum DeadlineSetupReaderEnum
        {
            setup_id,
            data_id,
            notif_id,
            setup_name,
            deadline_type,
            selected_date,
            period_start_date,
            period_end_date,
            nr_of_days,
            notif_type,
            send_email,
            send_wintid_notif,
            period_type,
            period_setting,
            type_id,
            period_setup_id,
            starts_after_days
        }
        #endregion
        #region Contructor
        public DeadlineSetupsReader(IDataReader reader)
            : base(reader, typeof(DeadlineSetupReaderEnum))
        { }
        #endregion
        #region Private Methodes
        #endregion
        #region Public Methodes
        /// <summary>
        /// SetupId is the only id here read with Null2IntMin into a plain int. TypeId, DataId,
        /// NotifId and PeriodSetupId are int? via Object2NullableInt.
        /// </summary>
        public int SetupId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)DeadlineSetupReaderEnum.setup_id]]); }
        }
        public int? TypeId
        {
            get { return DataHelper.Object2NullableInt(dataReader[indexArray[(int)DeadlineSetupReaderEnum.type_id]]); }
        }
        public string SetupName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)DeadlineSetupReaderEnum.setup_name]]); }
        }

        public DeadlineType? DeadlineType
        {
            get
            {
                // ToString on a DBNull value gives an empty string, so a database NULL and an
                // empty text value both lead to the null return below.
                string deadlineType = dataReader[indexArray[(int)DeadlineSetupReaderEnum.deadline_type]].ToString();
                if (string.IsNullOrEmpty(deadlineType))
                    return null;
                // Enum.Parse is case-sensitive and accepts either a member name or a numeric
                // string. For example, "2" yields (DeadlineType)2 even if no member has that
                // value, while an unknown name, or text of only spaces (which passes the empty
                // check), throws ArgumentException. NotificationType, PeriodType and PeriodSetting
                // repeat this pattern.
                return (DeadlineType)Enum.Parse(typeof(DeadlineType), deadlineType);
            }
        }


        public int? DataId
        {
            get { return DataHelper.Object2NullableInt(dataReader[indexArray[(int)DeadlineSetupReaderEnum.data_id]]); }
        }
        public int? NotifId
        {
            get { return DataHelper.Object2NullableInt(dataReader[indexArray[(int)DeadlineSetupReaderEnum.notif_id]]); }
        }

        public int? StartsAfterDays
        {
            get { return DataHelper.Object2NullableInt(dataReader[indexArray[(int)DeadlineSetupReaderEnum.starts_after_days]]); }
        }

        /// <summary>
        /// SelectedDate, PeriodStartDate and PeriodEndDate are non-nullable DateTime, so unlike the
        /// int? ids a NULL date comes back as Null2EmptyDateTime's value. Nothing here checks that
        /// the start date precedes the end date.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DeadlineSetupReaderEnum.selected_date]]); }
        }
        public DateTime PeriodStartDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DeadlineSetupReaderEnum.period_start_date]]); }
        }
        public DateTime PeriodEndDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DeadlineSetupReaderEnum.period_end_date]]); }
        }
        /// <summary>
        /// NrOfDays is a plain int while StartsAfterDays is int?, so the two day counts report a
        /// missing value differently.
        /// </summary>
        public int NrOfDays
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)DeadlineSetupReaderEnum.nr_of_days]]); }
        }
        public int? PeriodSetupId
        {
            get { return DataHelper.Object2NullableInt(dataReader[indexArray[(int)DeadlineSetupReaderEnum.period_setup_id]]); }
        }

        public DeadlineNotifType? NotificationType
        {
            get
            {
                string notificationType = dataReader[indexArray[(int)DeadlineSetupReaderEnum.notif_type]].ToString();
                if (string.IsNullOrEmpty(notificationType))
                    return null;
                return (DeadlineNotifType)Enum.Parse(typeof(DeadlineNotifType), notificationType);
            }
        }
        public bool SendEmail
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)DeadlineSetupReaderEnum.send_email]]); }
        }
        public bool SendWinTidNotif
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)DeadlineSetupReaderEnum.send_wintid_notif]]); }
        }
        public PeriodTypeEnum? PeriodType
        {
            get
            {
                string periodType = dataReader[indexArray[(int)DeadlineSetupReaderEnum.period_type]].ToString();
                if (string.IsNullOrEmpty(periodType))
                    return null;
                return (PeriodTypeEnum)Enum.Parse(typeof(PeriodTypeEnum), periodType);
            }
        }
        public PeriodSettingEnum? PeriodSetting
        {
            get
            {
                string periodSetting = dataReader[indexArray[(int)DeadlineSetupReaderEnum.period_setting]].ToString();
                if (string.IsNullOrEmpty(periodSetting))
                    return null;
                return (PeriodSettingEnum)Enum.Parse(typeof(PeriodSettingEnum), periodSetting);
            }
        }
        #endregion
    }
}
