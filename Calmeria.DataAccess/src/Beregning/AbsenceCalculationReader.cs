/*
 * Gives typed access to the current row of an absence calculation result set. The enum goes to the
 * DataReaderWrapper base, and each property finds its column through indexArray at the enum
 * member's ordinal, then converts the raw value with a DataHelper helper that maps database nulls
 * to a fallback value.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Beregning
{
    class AbsenceCalculationReader : DataReaderWrapper
    {
        /// <summary>
        /// Member order sets the ordinals the properties use as indexes into indexArray, so
        /// reordering members changes which slot each property reads.
        /// </summary>
        private enum AbsenceCalculationEnum {ber_frv_nr, ber_frv_navn, ber_frv_bruk_arb_lengde,ber_frav_frav_timer_dag, ber_frv_begrensing}

        public AbsenceCalculationReader(IDataReader reader) : base(reader, typeof(AbsenceCalculationEnum)) { }

        public int AbsenceCalculationNr { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceCalculationEnum.ber_frv_nr]]); } }
        public string AbsenceCalculationName { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsenceCalculationEnum.ber_frv_navn]]); } }
        public int UseWorkHourLength { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceCalculationEnum.ber_frv_bruk_arb_lengde]]); } }
        public DateTime AbsenceLengthDay { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsenceCalculationEnum.ber_frav_frav_timer_dag]]); } }
        public int AbsenceRestrictions { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceCalculationEnum.ber_frv_begrensing]]); } }

    }
}
