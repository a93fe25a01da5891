/*
 * Wraps a data reader so the current row of a result set can be read as typed properties. The
 * constructor hands the reader and the private enum type to DataReaderWrapper. Each getter reads
 * one column of the row the reader is positioned on, through a fixed slot in indexArray. It then
 * passes the raw value through a DataHelper conversion chosen for the property's type. The wrapper
 * holds no row data of its own, so the results change as the caller advances the underlying
 * reader.
 */
namespace Calmeria.DataAccess
{
    using SupportLibrary.Data;
    using System;
    using System.Data;
    using System.Data.Common;

    public class AnsattDatoReader : DataReaderWrapper
    {
        /// <summary>
        /// The caller still owns and moves the reader, so Read must have returned true before any
        /// getter is used; otherwise the reader's indexer has no current row to read from.
        /// </summary>
        public AnsattDatoReader(IDataReader reader)
            : base(reader, typeof(AnsattDatoReaderEnum))
        {
        }

        public long AnsattNr
        {
            // Slot numbers here are literal copies of the AnsattDatoReaderEnum values. If the enum
            // is renumbered, these literals must change with it, or the getters silently read the
            // wrong column.
            get { return DataHelper.Null2LongMin(this.dataReader[this.indexArray[0]]); }
        }

        public DateTime Dato
        {
            // The DateTime comes from DataHelper.Null2EmptyDateTime, which is also what
            // GodkjentDato and OverfortDato use.
            get { return DataHelper.Null2EmptyDateTime(this.dataReader[this.indexArray[1]]); }
        }

        public int PeriodeNr
        {
            get { return DataHelper.Null2IntMin(this.dataReader[this.indexArray[2]]); }
        }

        public int BerKode
        {
            get { return DataHelper.Null2IntMin(this.dataReader[this.indexArray[3]]); }
        }

        public bool AmlIsCalculated
        {
            // This getter reads slot 23 (aml_is_calculated), the last enum member, although the
            // property is declared between BerKode and SisteOtKode. The slot follows the enum, not
            // the order of the properties. Like BerFra, FordeltFerdig and ProdOverfort, it is
            // turned into a bool by Int2bool.
            get { return DataHelper.Int2bool(this.dataReader[this.indexArray[23]]); }
        }

        public int SisteOtKode
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[4]]);
            }
        }

        public int SisteFravaerKode
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[5]]);
            }
        }

        public long SisteJobbNr
        {
            get
            {
                return DataHelper.Null2LongMin(this.dataReader[this.indexArray[6]]);
            }
        }

        public int MSkjema
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[7]]);
            }
        }

        public int PSkjema
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[8]]);
            }
        }
        public int KorrMskjema
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[9]]);
            }
        }

        public int KorrPskjema
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[10]]);
            }
        }

        public double RestSumTid
        {
            get
            {
                // This is the only double column; it goes through Null2doubleMin rather than the
                // int or long helpers.
                return DataHelper.Null2doubleMin(this.dataReader[this.indexArray[11]]);
            }
        }

        public int Godkjent
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[12]]);
            }
        }

        public string GodkjentAv
        {
            get
            {
                return DataHelper.Null2EmptyString(this.dataReader[this.indexArray[13]]);
            }
        }

        public DateTime GodkjentDato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(this.dataReader[this.indexArray[14]]);
            }
        }

        public bool BerFra
        {
            get { return DataHelper.Int2bool(this.dataReader[this.indexArray[15]]); }
        }

        public bool FordeltFerdig
        {
            get { return DataHelper.Int2bool(this.dataReader[this.indexArray[16]]); }
        }

        public long SisteKsted
        {
            get
            {
                return DataHelper.Null2LongMin(this.dataReader[this.indexArray[17]]);
            }
        }

        public bool ProdOverfort
        {
            get
            {
                return DataHelper.Int2bool(this.dataReader[this.indexArray[18]]);
            }
        }

        /// <summary>
        /// LonnOverfort and FravOverfort are read as ints, while the similarly named ProdOverfort
        /// at slot 18 is read as a bool. Changing one to match the others changes the property's
        /// public type.
        /// </summary>
        public int LonnOverfort
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[19]]);
            }
        }

        public int FravOverfort
        {
            get
            {
                return DataHelper.Null2IntMin(this.dataReader[this.indexArray[20]]);
            }
        }

        public string OverfortAv
        {
            get
            {
                return DataHelper.Null2EmptyString(this.dataReader[this.indexArray[21]]);
            }
        }

        public DateTime OverfortDato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(this.dataReader[this.indexArray[22]]);
            }
        }

        /// <summary>
        /// The enum's type is passed to the base constructor, and its values are the indexArray
        /// slots that the getters use. The values run from 0 to 23 without gaps, 24 members in all.
        /// Adding a column means adding a member here and a getter that uses its value.
        /// </summary>
        private enum AnsattDatoReaderEnum
        {
            ansatt_nr = 0,
            dato = 1,
            periode_nr = 2,
            ansatt_dato_berkode = 3,
            ansatt_dato_siste_ot_kode = 4,
            ansatt_dato_siste_frv_kode = 5,
            ansatt_dato_siste_jobb_nr = 6,
            ansatt_dato_mskjema = 7,
            ansatt_dato_pskjema = 8,
            ansatt_dato_korr_Mskjema = 9,
            ansatt_dato_korr_Pskjema = 10,
            ansatt_dato_rest_sumtid = 11,
            ansatt_dato_godkjent = 12,
            ansatt_dato_godkjent_av = 13,
            ansatt_dato_godkjent_dato = 14,
            ansatt_dato_berfra = 15,
            ansatt_dato_fordelt_ferdig = 16,
            ansatt_dato_siste_ksted = 17,
            prod_overfort = 18,
            lonn_overfort = 19,
            frav_overfort = 20,
            OverfortAv = 21,
            OverfortDato = 22,
            aml_is_calculated = 23,
        }
    }
}
