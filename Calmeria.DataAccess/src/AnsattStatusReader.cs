/*
 * Reads the current row of a status result set through DataReaderWrapper, which it sets up with a
 * private enum of seven columns. Each getter casts an enum member to int to pick its indexArray
 * slot. It then converts the raw column value with the DataHelper function that matches the
 * property's type. The wrapper keeps no data itself; it always reflects the row the caller's
 * reader is positioned on.
 */
namespace Calmeria.DataAccess
{
    using SupportLibrary.Data;
    using System;

    public class AnsattStatusReader : DataReaderWrapper
    {
        /// <summary>
        /// The reader must already be on a row, via Read, before any property is read.
        /// </summary>
        public AnsattStatusReader(System.Data.IDataReader reader)
            : base(reader, typeof(AnsattStatusReaderEnum))
        {
        }

        public long AnsattNr
        {
            get
            {
                // The slot comes from casting the enum member rather than from a literal number,
                // so renumbering the enum keeps each getter on its own column.
                return
                    DataHelper.Null2LongMin(this.dataReader[this.indexArray[(int)AnsattStatusReaderEnum.ansatt_nr]]);
            }
        }

        public int Sendt
        {
            get
            {
                return
                    DataHelper.Null2IntMin(this.dataReader[this.indexArray[(int)AnsattStatusReaderEnum.status_sendt]]);
            }
        }

        public string StempType
        {
            get
            {
                return
                    DataHelper.Null2EmptyString(
                        this.dataReader[this.indexArray[(int)AnsattStatusReaderEnum.status_stemp_type]]);
            }
        }

        public int StempKode
        {
            get
            {
                return
                    DataHelper.Null2IntMin(
                        this.dataReader[this.indexArray[(int)AnsattStatusReaderEnum.status_stemp_kode]]);
            }
        }

        /// <summary>
        /// ReturDato, ReturTid and DatoTid all come back as DateTime through the same
        /// Null2EmptyDateTime conversion.
        /// </summary>
        public DateTime ReturDato
        {
            get
            {
                return
                    DataHelper.Null2EmptyDateTime(
                        this.dataReader[this.indexArray[(int)AnsattStatusReaderEnum.status_stemp_retur_dato]]);
            }
        }

        public DateTime ReturTid
        {
            get
            {
                return
                    DataHelper.Null2EmptyDateTime(
                        this.dataReader[this.indexArray[(int)AnsattStatusReaderEnum.status_stemp_retur_tid]]);
            }
        }

        public DateTime DatoTid
        {
            get
            {
                return
                    DataHelper.Null2EmptyDateTime(
                        this.dataReader[this.indexArray[(int)AnsattStatusReaderEnum.status_stemp_datotid]]);
            }
        }

        /// <summary>
        /// Values 0 to 6 are the indexArray slots and must stay unique, because each getter picks
        /// its column by casting one member.
        /// </summary>
        private enum AnsattStatusReaderEnum
        {
            ansatt_nr = 0,
            status_sendt = 1,
            status_stemp_type = 2,
            status_stemp_kode = 3,
            status_stemp_retur_dato = 4,
            status_stemp_retur_tid = 5,
            status_stemp_datotid = 6
        }
    }
}
