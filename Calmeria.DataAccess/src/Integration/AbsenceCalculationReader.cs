/*
 * Wraps an IDataReader so each row's three columns come back as typed values. The private enum
 * given to the base constructor names the columns, and every getter casts its enum member to int
 * to choose the indexArray slot it reads.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
    public class AbsenceCalculationReader : DataReaderWrapper
    {
        private enum AbsenceCalculationReaderEnum
        {
            ansatt_nr,
            dato,
            skjema_arb_lengde,
        }

        public AbsenceCalculationReader(IDataReader reader)
             : base(reader, typeof(AbsenceCalculationReaderEnum))
        {
        }

        public long AnsattNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AbsenceCalculationReaderEnum.ansatt_nr]]); }
        }

        public DateTime Dato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsenceCalculationReaderEnum.dato]]); }
        }

        public DateTime SkjemaArbLengde
        {
            // Uses the same date conversion as Dato, so both columns follow one null rule.
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsenceCalculationReaderEnum.skjema_arb_lengde]]); }
        }
    }
}
