/*
 * Exposes the current row of a wrapped IDataReader as typed properties describing one category
 * line of a result setup. The constructor hands the reader and the private enum type to
 * DataReaderWrapper. Each getter takes an enum member's integer value as a slot in indexArray,
 * uses the entry stored there to index dataReader, and passes the raw field through a DataHelper
 * conversion. No values are cached, so every property reflects whichever row the reader is
 * positioned on when it is read.
 */
using System;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class ResultatOppsettReader : DataReaderWrapper
    {
        public ResultatOppsettReader(System.Data.IDataReader reader)
            : base(reader, typeof(ResultatOppsettReaderEnum))
        {
        }

        /// <summary>
        /// Member order fixes each getter's slot in indexArray: KategoriNr is slot 0 and
        /// TotalRegnesFraDato is slot 8. Reordering or inserting members changes the number every
        /// getter casts to.
        /// </summary>
        private enum ResultatOppsettReaderEnum
        {
            KategoriNr,
            kategori_navn,
            AkkumulertType,
            SumType,
            VisningsModus,
            TotalsOfClassSecondaryLimit,
            OppsettId,
            TotalFraDato,
            TotalRegnesFraDato
        }

        public int KategoriNr
        {
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResultatOppsettReaderEnum.KategoriNr]]); }
        }

        public decimal TotalsOfClassSecondaryLimit
        {
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResultatOppsettReaderEnum.TotalsOfClassSecondaryLimit]]); }
        }

        public string KategoriNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)ResultatOppsettReaderEnum.kategori_navn]]); }
        }

        public int AkkumulertType
        {
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResultatOppsettReaderEnum.AkkumulertType]]); }
        }

        public int SumType
        {
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResultatOppsettReaderEnum.SumType]]); }
        }

        public int VisningsModus
        {
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResultatOppsettReaderEnum.VisningsModus]]); }
        }

        public int OppsettId
        {
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResultatOppsettReaderEnum.OppsettId]]); }
        }

        public bool TotalFraDato
        {
            // This column alone is read through Int2bool rather than an integer or string helper,
            // so it comes back as a bool.
            get { return DataHelper.Int2bool(dataReader[this.indexArray[(int)ResultatOppsettReaderEnum.TotalFraDato]]); }
        }

        public DateTime TotalRegnesFraDato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)ResultatOppsettReaderEnum.TotalRegnesFraDato]]); }
        }
    }
}
