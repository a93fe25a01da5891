/*
 * Exposes each column of a processed-notification result row as a typed property, one per member
 * of the private enum. Each getter uses the enum member's integer value as an index into the
 * inherited indexArray, reads that position from the current row of the underlying reader, and
 * converts it with the DataHelper method for the property's type. Values come from whichever row
 * the reader is on, so getters only make sense after a successful read.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Konfigurasjon
{
    public class BehandletVarslingReader : DataReaderWrapper
    {
        /// <summary>
        /// Member order sets the integer used to index indexArray, so reordering or inserting
        /// members changes which slot every property reads. The enum type itself is handed to the
        /// base constructor together with the reader.
        /// </summary>
        private enum BehandletVarslingReaderEnum
        {
            VarslingId,
            AnsattNr,
            KategoriNr,
            Verdi,
            UtsattTil,
            SistEndret,
            SistEndretAv
        }

        /// <summary>
        /// Konstruktør.
        /// </summary>
        /// <param name="reader">IDataReader </param>
        public BehandletVarslingReader(IDataReader reader) : base(reader, typeof(BehandletVarslingReaderEnum))
        {}

        #region Properties
        /// <summary>
        /// VarlingId.
        /// </summary>
        public int VarslingId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)BehandletVarslingReaderEnum.VarslingId]]); }
        }

        /// <summary>
        /// AnsattNr.
        /// </summary>
        public long AnsattNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)BehandletVarslingReaderEnum.AnsattNr]]); }
        }

        /// <summary>
        /// KategoriNr.
        /// </summary>
        public int KategoriNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)BehandletVarslingReaderEnum.KategoriNr]]); }
        }

        /// <summary>
        /// Verdi.
        /// </summary>
        public double Verdi
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BehandletVarslingReaderEnum.Verdi]]); }
        }

        /// <summary>
        /// UtsattTil.
        /// </summary>
        public DateTime UtsattTil
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BehandletVarslingReaderEnum.UtsattTil]]); }
        }

        /// <summary>
        /// SistEndret.
        /// </summary>
        public DateTime SistEndret
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BehandletVarslingReaderEnum.SistEndret]]); }
        }

        /// <summary>
        /// SistEndretAv.
        /// </summary>
        public string SistEndretAv
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BehandletVarslingReaderEnum.SistEndretAv]]); }
        }
        #endregion
    }
}
