/*
 * Combines one OtRuleCargo with a list of HolidayTypeOtRuleCargo items and reports them as a
 * single persistable unit. IsChanged and IsNew are true when either part reports true. Both parts
 * are fixed at construction, since the fields are readonly and have no setters.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable]
    public class GlobalOtRuleCargo : IPersistable
    {
        private readonly OtRuleCargo _otRuleCargo;
        private readonly StaticCargoList<HolidayTypeOtRuleCargo> _holidayTypeOtRuleList;

        /// <summary>
        /// Starts a fresh OtRuleCargo and wraps each HellidagsTypeCargo from the list in its own
        /// HolidayTypeOtRuleCargo, keeping enumeration order. An empty list gives an empty rule
        /// list.
        /// </summary>
        public GlobalOtRuleCargo(GeneriskIdOgCargoListe<int, HellidagsTypeCargo> list)
        {
            _otRuleCargo = new OtRuleCargo();

            List<HolidayTypeOtRuleCargo> holidayTypeRules = new List<HolidayTypeOtRuleCargo>();
            foreach (HellidagsTypeCargo cargo in list)
            {
                HolidayTypeOtRuleCargo typecargo = new HolidayTypeOtRuleCargo(cargo);
                holidayTypeRules.Add(typecargo);
            }

            _holidayTypeOtRuleList = new StaticCargoList<HolidayTypeOtRuleCargo>(holidayTypeRules);
        }

        /// <summary>
        /// Keeps the given references. A null argument makes IsChanged and IsNew throw
        /// NullReferenceException on first read.
        /// </summary>
        public GlobalOtRuleCargo(OtRuleCargo otRuleCargo, StaticCargoList<HolidayTypeOtRuleCargo> holidayTypeOtRuleList)
        {
            _otRuleCargo = otRuleCargo;
            _holidayTypeOtRuleList = holidayTypeOtRuleList;
        }

        #region PersistableStuff

        public bool IsChanged
        {
            get
            {
                return _otRuleCargo.IsChanged || _holidayTypeOtRuleList.IsChanged;
            }
        }

        #endregion

        public StaticCargoList<HolidayTypeOtRuleCargo> HolidayTypeOtRuleList
        {
            get { return _holidayTypeOtRuleList; }
        }

        public OtRuleCargo OtRuleCargo
        {
            get { return _otRuleCargo; }
        }

        public bool IsNew
        {
            get { return _otRuleCargo.IsNew || _holidayTypeOtRuleList.IsNew; }
        }
    }
}
