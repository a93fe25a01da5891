/*
 * Holds the overtime rules attached to one holiday type: a holiday type cargo plus a list of
 * weekday overtime rule cargos keyed by long. All fields are readonly, so neither the holiday type
 * nor the list reference can be replaced after construction. Change tracking comes from the list
 * itself, and IsNew is fixed by which constructor was used.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Grunndata {
    [Serializable]
    public class HolidayTypeOtRuleCargo : IPersistable {
        private readonly bool _isNew;
        private readonly bool _isChanged;
        private readonly HellidagsTypeCargo _holidayType;
        private readonly GeneriskIdOgCargoListe<long, WeekDayOtRuleCargo> _weekDayOtRuleList;

        /// <summary>
        /// Starts with an empty rule list and IsNew true, so IsChanged stays false until the list
        /// reports a change.
        /// </summary>
        public HolidayTypeOtRuleCargo(HellidagsTypeCargo type) {
            _holidayType = type;
            _weekDayOtRuleList = new GeneriskIdOgCargoListe<long, WeekDayOtRuleCargo>();
            _isNew = true;
        }

        /// <summary>
        /// Wraps an existing rule list. _isNew keeps its default false, so objects built here
        /// report IsNew false.
        /// </summary>
        public HolidayTypeOtRuleCargo(HellidagsTypeCargo type, GeneriskIdOgCargoListe<long, WeekDayOtRuleCargo> weekDayOtRuleList) {
            _holidayType = type;
            _weekDayOtRuleList = weekDayOtRuleList;
            _isChanged = false;
        }

        public HellidagsTypeCargo HolidayType {
            get { return _holidayType; }
        }

        public GeneriskIdOgCargoListe<long, WeekDayOtRuleCargo> WeekDayOtRuleList {
            get { return _weekDayOtRuleList; }
        }

        public bool IsNew {
            get { return _isNew; }
        }

        /// <summary>
        /// _isChanged is only ever assigned false, so in practice the result follows
        /// _weekDayOtRuleList.IsChanged.
        /// </summary>
        public bool IsChanged {
            get { return _isChanged || _weekDayOtRuleList.IsChanged; }
        }
    }
}
