/*
 * Wraps a data reader over per-employee work-hour rows. Each of four enum members maps to a typed
 * property, and every access reads the current row through the inherited indexArray and a
 * DataHelper converter.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class EmployeeWorkHourReader : DataReaderWrapper
    {
        /// <summary>
        /// Slots follow enum order, not property order. SchemaNr is slot 0 and Dato is slot 3, even
        /// though AnsattNr is the first property declared.
        /// </summary>
        private enum EmployeeWorkHourReaderEnum
        {
            SchemaNr,
            AnsattNr,
            SkjemaArbLengde,
            Dato
        }

        public EmployeeWorkHourReader(IDataReader reader) : base(reader, typeof(EmployeeWorkHourReaderEnum))
        {
        }

        public long AnsattNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int) EmployeeWorkHourReaderEnum.AnsattNr]]); }
        }

        public int SchemaNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int) EmployeeWorkHourReaderEnum.SchemaNr]]); }
        }

        /// <summary>
        /// Converted into a DateTime like Dato, even though its name suggests a length.
        /// </summary>
        public DateTime SkjemaArbLengde
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) EmployeeWorkHourReaderEnum.SkjemaArbLengde]]); }
        }

        public DateTime Dato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) EmployeeWorkHourReaderEnum.Dato]]); }
        }
    }
}
