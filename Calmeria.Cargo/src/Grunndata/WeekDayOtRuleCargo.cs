using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Grunndata
{
    /// <summary>
    /// This class holds all the pieces needed to describe the ot rules associated with a particular weekday.
    /// The object is used as a simple DTO.
    /// </summary>
    [Serializable]
    public class WeekDayOtRuleCargo: IPersistable
    {
        /// <summary>
        /// The three parts are fixed once constructed; only their contents can change.
        /// </summary>
        private readonly OtDayTypeCargo _otDayType;
        private readonly OtGeneralRuleCargo _otGeneralRule;
        private readonly GeneriskIdOgCargoListe<long, OtRuleZoneCargo> _zoneRuleList;
        /// <summary>
        /// default constructor
        /// </summary>
        public WeekDayOtRuleCargo()
        {
            _otDayType = new OtDayTypeCargo();
            _otGeneralRule = new OtGeneralRuleCargo();
            _zoneRuleList = new GeneriskIdOgCargoListe<long, OtRuleZoneCargo>();
        }
        


        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="otDayTypeCargo"></param>
        /// <param name="otGeneralRuleCargo"></param>
        /// <param name="zoneRuleList"></param>
        public WeekDayOtRuleCargo(OtDayTypeCargo otDayTypeCargo, OtGeneralRuleCargo otGeneralRuleCargo, GeneriskIdOgCargoListe<long, OtRuleZoneCargo> zoneRuleList)
        {
            // Arguments are stored as given, so a null part will make IsChanged and IsNew throw.
            _otDayType = otDayTypeCargo;
            _otGeneralRule = otGeneralRuleCargo;
            _zoneRuleList = zoneRuleList;
        }

        public OtDayTypeCargo DayType
        {
            get { return _otDayType; }

        }

        public OtGeneralRuleCargo GeneralRule
        {
            get { return _otGeneralRule; }
        }

        public GeneriskIdOgCargoListe<long, OtRuleZoneCargo> ZoneRuleList { get { return _zoneRuleList; } }

        public bool IsChanged
        {
            get
            {
                // The rule is changed if any of its three parts is changed.
                return _otGeneralRule.IsChanged || _otDayType.IsChanged || _zoneRuleList.IsChanged;
            
            }
        }

        public bool IsNew
        {
            // The rule is new only when both parts are new and there are no zone rules at all.
            get { return _otGeneralRule.IsNew && _otDayType.IsNew && _zoneRuleList.Count==0; }
        }
    }


    /// <summary>
    /// This class is used to return data back to the NET
    /// </summary>
    [Serializable()]
    public class WeekdayOvertimeRule
    {
        public WeekdayOvertimeRule()
        {

        }
        public DayTypeCargo DayType { get; set; }
        public GeneralRuleCargo GeneralRule { get; set; }
        public List<OtRuleZoneCargo> ZoneRuleList { get; set; }

    }

    /// <summary>
    /// This class is used to return data back to the NET
    /// </summary>
    [Serializable()]
    public class DayTypeCargo
    {
        public int HellType { get; set; }
        public bool IsChanged { get; set; }
        public bool IsNew { get; set; }
        public long OtDagtypeId { get; set; }
        public string OtDagtypeNavn { get; set; }
        public int OtRegelNr { get; set; }

    }


    /// <summary>
    /// This class is used to return data back to the NET
    /// </summary>
    [Serializable()]
    public class GeneralRuleCargo
    {
        public bool Fredag { get; set; }
        public bool IsChanged { get; set; }
        public bool IsNew { get; set; }
        public bool Lordag { get; set; }
        public bool Mandag { get; set; }
        public int MinMaksRegelNr { get; set; }
        public bool Onsdag { get; set; }
        public long OtDagtypeId { get; set; }
        public long OtRegelGenerellId { get; set; }
        public bool Sondag { get; set; }
        public bool Tirsdag { get; set; }
        public bool Torsdag { get; set; }
    }
}
