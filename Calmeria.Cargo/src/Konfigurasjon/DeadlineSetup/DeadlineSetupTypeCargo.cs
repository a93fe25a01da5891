/*
 * Serializable setup for one deadline type: ids, deadline and period kinds, an optional period
 * setup id, data rows and optional custom messages. Every other constructor with parameters chains
 * into the eight-argument one, which sets PeriodSetupId and CustomMessages to null when they are
 * omitted.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class DeadlineSetupTypeCargo
    {
        #region Constructors
        public DeadlineSetupTypeCargo()
        {
        }

        /// <summary>
        /// Without customMessages, CustomMessages stays null rather than becoming an empty list.
        /// </summary>
        public DeadlineSetupTypeCargo(int typeId, int setupId, DeadlineType deadlineType, PeriodTypeEnum periodType, PeriodSettingEnum periodSetting, int? periodSetupId, List<DeadlineSetupDataCargo> data)
            : this(typeId, setupId, deadlineType, periodType, periodSetting, periodSetupId, data, null)
        {
        }

        public DeadlineSetupTypeCargo(int typeId, int setupId, DeadlineType deadlineType, PeriodTypeEnum periodType, PeriodSettingEnum periodSetting, int? periodSetupId, List<DeadlineSetupDataCargo> data, List<DeadlineSetupTypeMessageCargo> customMessages)
        {
            TypeId = typeId;
            SetupId = setupId;
            DeadlineType = deadlineType;
            PeriodType = periodType;
            PeriodSetting = periodSetting;
            Data = data;
            PeriodSetupId = periodSetupId;
            CustomMessages = customMessages;
        }

        /// <summary>
        /// Overload without periodSetupId; default(int?) is null.
        /// </summary>
        public DeadlineSetupTypeCargo(int typeId, int setupId, DeadlineType deadlineType, PeriodTypeEnum periodType, PeriodSettingEnum periodSetting, List<DeadlineSetupDataCargo> data)
            : this(typeId, setupId, deadlineType, periodType, periodSetting, default(int?), data, null)
        {
        }
        #endregion

        #region MemberVariables

        #endregion

        #region Attributes

        /// <summary>
        /// -1 in TypeId marks a type that is new. An instance from the parameterless constructor
        /// has TypeId 0 and is not new.
        /// </summary>
        public bool IsNew { get { return TypeId == -1; } }
        public int TypeId { get; set; }
        public int SetupId { get; set; }
        public int? PeriodSetupId { get; set; }
        public List<DeadlineSetupTypeMessageCargo> CustomMessages { get; set; }
        public DeadlineType DeadlineType { get; set; }
        public PeriodTypeEnum PeriodType { get; set; }
        public PeriodSettingEnum PeriodSetting { get; set; }
        public List<DeadlineSetupDataCargo> Data { get; set; }

        #endregion

        #region Services
        /// <summary>
        /// Keeps TypeId, and with it IsNew, and gives a fresh empty Data list. CustomMessages is
        /// the same list reference as in the source, so a change to one list shows in both. A null
        /// input throws.
        /// </summary>
        public static DeadlineSetupTypeCargo CreateCargoCloneWithoutData(DeadlineSetupTypeCargo cargo)
        {
            var result = new DeadlineSetupTypeCargo(cargo.TypeId, cargo.SetupId, cargo.DeadlineType, cargo.PeriodType, cargo.PeriodSetting, cargo.PeriodSetupId, new List<DeadlineSetupDataCargo>(), cargo.CustomMessages);
            return result;
        }

        #endregion
    }
}
