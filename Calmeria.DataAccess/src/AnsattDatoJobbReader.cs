/*
 * Wraps a data reader so each column of an employee, date and job row is read through a typed
 * property. Each getter takes the ordinal of a private enum member, reads that slot of indexArray,
 * uses the stored value as the reader's column index and converts the raw value with a DataHelper
 * routine. The getters read the row the wrapped reader currently stands on.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class AnsattDatoJobbReader : DataReaderWrapper
    {
        /// <summary>
        /// Each getter casts its member to int, so these six members take slots 0 to 5 and
        /// indexArray needs at least six entries.
        /// </summary>
        private enum AnsattDatoJobbReaderEnum
        {
            ansatt_nr,
            dato,
            jobb_nr,
            ansatt_dato_jobb_avsluttet,
            ansatt_dato_jobb_godkjent,
            ansatt_dato_jobb_kommer_fra
        }

        public AnsattDatoJobbReader(IDataReader reader)
            : base(reader, typeof(AnsattDatoJobbReaderEnum))
        {
        }

        public long AnsattNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)AnsattDatoJobbReaderEnum.ansatt_nr]]);
            }
        }

        public DateTime Dato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AnsattDatoJobbReaderEnum.dato]]);
            }
        }

        public long JobbNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)AnsattDatoJobbReaderEnum.jobb_nr]]);
            }
        }

        public int Avsluttet
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AnsattDatoJobbReaderEnum.ansatt_dato_jobb_avsluttet]]);
            }
        }

        public int Godkjent
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AnsattDatoJobbReaderEnum.ansatt_dato_jobb_godkjent]]);
            }
        }

        public int JobbKommerFra
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)AnsattDatoJobbReaderEnum.ansatt_dato_jobb_kommer_fra]]);
            }
        }
    }
}
