/*
 * Exposes one row of ansatt_nr, avdeling_nr, ansatt_dato_godkjent and dato from the wrapped
 * IDataReader as typed properties. Each property finds its indexArray slot by casting its private
 * enum member to int, so member order decides the slot.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Godkjenning
{

    public class UnapprovedDayReader : DataReaderWrapper
    {
        private enum UnapprovedDayReaderEnum
        {
            ansatt_nr,
            avdeling_nr,
            ansatt_dato_godkjent,
            dato
        }

        public UnapprovedDayReader(IDataReader reader)
            : base(reader, typeof(UnapprovedDayReaderEnum))
        {
        }

        public long AnsattNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)UnapprovedDayReaderEnum.ansatt_nr]]);
            }
        }

        public int DepartmentNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)UnapprovedDayReaderEnum.avdeling_nr]]);
            }
        }

        public int ApprovedBy
        {
            get
            {
                // Returns the raw int stored in ansatt_dato_godkjent; it is not cast to an
                // approval enum as the other readers in this folder do.
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)UnapprovedDayReaderEnum.ansatt_dato_godkjent]]);
            }
        }

        public DateTime Date
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)UnapprovedDayReaderEnum.dato]]);
            }
        }
    }
}
