/*
 * Exposes a period type row from an IDataReader as typed properties: number, name, type, start day
 * and count as int or string, plus two rounding settings as double. The constructor gives
 * DataReaderWrapper the nested enum. Each getter then reads the current row, using its enum
 * member's ordinal as the position in indexArray.
 */
using System.Data;
using Calmeria.DataAccess;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
    public class PeriodeTypeReader : DataReaderWrapper
    {
        public PeriodeTypeReader(IDataReader reader)
            : base(reader, typeof(PeriodeTypeReaderEnum))
        {

        }

        public int PeriodeTypeNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PeriodeTypeReaderEnum.periode_type_nr]]); }
        }
        public string PeriodeTypeNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PeriodeTypeReaderEnum.periode_type_navn]]); }
        }
        public int PeriodeTypeType
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PeriodeTypeReaderEnum.periode_type_type]]); }
        }
        public int PeriodeTypeStartDag
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PeriodeTypeReaderEnum.periode_type_start_dag]]); }
        }
        public int PeriodeTypeAntall
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PeriodeTypeReaderEnum.periode_type_antall]]); }
        }
        /// <summary>
        /// AvrundResMedGrense and AvrundResTil are the only double getters here, converted with
        /// Null2doubleMin, so unlike the int columns above they can hold fractional values.
        /// </summary>
        public double AvrundResMedGrense
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)PeriodeTypeReaderEnum.avrund_res_med_grense]]); }
        }
        public double AvrundResTil
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)PeriodeTypeReaderEnum.avrund_res_til]]); }
        }

        #region Private enums
        /// <summary>
        /// There is one member per property, listed in the same order as the getters.
        /// </summary>
        enum PeriodeTypeReaderEnum
        {
            periode_type_nr,
            periode_type_navn,
            periode_type_type,
            periode_type_start_dag,
            periode_type_antall,
            avrund_res_med_grense,
            avrund_res_til
        }
        #endregion
    }
}
