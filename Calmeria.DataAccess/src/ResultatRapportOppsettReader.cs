/*
 * Presents a saved report setup row from a wrapped IDataReader: its id, names, owning user,
 * sharing flag and last-change details. Getters map an enum member's integer value through
 * indexArray to a reader column and then convert the field. All but one of these conversions go
 * through a DataHelper call.
 */
using System;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class ResultatRapportOppsettReader : DataReaderWrapper
    {
        public ResultatRapportOppsettReader(System.Data.IDataReader reader)
            : base(reader, typeof(ResultatRapportOppsettReaderEnum))
        {
        }

        /// <summary>
        /// RapportNavn is slot 2 and SistEndretAv slot 6, fixed by this order rather than by where
        /// their properties appear below.
        /// </summary>
        private enum ResultatRapportOppsettReaderEnum
        {
            OppsettId,
            Navn,
            RapportNavn,
            BrukerId,
            KanBrukesAvAndre,
            SistEndret,
            SistEndretAv
        }

        public int OppsettId
        {
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResultatRapportOppsettReaderEnum.OppsettId]]); }
        }

        public string Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)ResultatRapportOppsettReaderEnum.Navn]]); }
        }

        public string BrukerId
        {
            get { return DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)ResultatRapportOppsettReaderEnum.BrukerId]]); }
        }

        public bool KanBrukesAvAndre
        {
            // This getter uses Convert.ToBoolean instead of a DataHelper call, so a DBNull field
            // throws InvalidCastException. A numeric field counts as true when it is nonzero, and
            // a string field must parse as "True" or "False".
            get { return Convert.ToBoolean(dataReader[this.indexArray[(int)ResultatRapportOppsettReaderEnum.KanBrukesAvAndre]]); }
        }

        public DateTime SistEndret
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)ResultatRapportOppsettReaderEnum.SistEndret]]); }
        }

        public string RapportNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)ResultatRapportOppsettReaderEnum.RapportNavn]]); }
        }

        public string SistEndretAv
        {
            get { return DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)ResultatRapportOppsettReaderEnum.SistEndretAv]]); }
        }
    }
}
