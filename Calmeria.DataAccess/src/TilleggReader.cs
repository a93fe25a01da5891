/*
 * Exposes the columns of the reader's current row as typed properties. The constructor hands the
 * enum type to the base wrapper. Each property then casts its enum member to int, uses that as the
 * slot in indexArray, reads the raw value at the resulting column, and converts it with a
 * DataHelper method chosen by type. Advancing the reader is left to the caller.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class TilleggReader : DataReaderWrapper
    {
        /// <summary>
        /// The reader must already be open. Call Read on it before reading any property, since
        /// every getter reads the current row.
        /// </summary>
        public TilleggReader(IDataReader reader)
            : base(reader, typeof (TilleggReaderEnum))
        {
        }

        public long AnsattNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int) TilleggReaderEnum.ansatt_nr]]); }
        }

        public DateTime Dato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) TilleggReaderEnum.dato]]); }
        }

        public long JobbNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int) TilleggReaderEnum.jobb_nr]]); }
        }

        public string BrukerId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int) TilleggReaderEnum.deler_uttak_bruker_id]]); }
        }

        public string DelNr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int) TilleggReaderEnum.del_nr]]); }
        }

        public DateTime RegistrertDato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) TilleggReaderEnum.deler_registrert]]); }
        }

        public double Antall
        {
            get { return DataHelper.Null2doubleZero(dataReader[indexArray[(int) TilleggReaderEnum.deler_uttak_antall]]); }
        }

        public int Merk
        {
            // Merk, TasMed, Belastes and Monstring all go through Null2IntMin, as the count
            // methods in TilgangskontrollSqlDB do, where an Int32.MinValue result is handled as a
            // special value.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int) TilleggReaderEnum.deler_merk]]); }
        }


        public int TasMed
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int) TilleggReaderEnum.deler_uttak_tasmed]]); }
        }

        public int Belastes
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int) TilleggReaderEnum.deler_uttak_belastes]]); }
        }

        public int Monstring
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int) TilleggReaderEnum.deler_uttak_monstr]]); }
        }

        public DateTime FraDato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) TilleggReaderEnum.fradato]]); }
        }

        public DateTime TilDato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) TilleggReaderEnum.tildato]]); }
        }

        public string Generelt
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int) TilleggReaderEnum.generelt]]); }
        }

        /// <summary>
        /// The only property returning a nullable type. Object2NullableInt lets callers test for no
        /// value with HasValue instead of comparing against a sentinel.
        /// </summary>
        public int? CountryCodeId
        {
            get { return DataHelper.Object2NullableInt(dataReader[indexArray[(int)TilleggReaderEnum.country_code_id]]); }
        }

        /// <summary>
        /// Member ordinals index indexArray directly. Reordering, inserting or removing a member
        /// shifts which slot each property reads. A new column needs both a member here and a
        /// property that reads it.
        /// </summary>
        private enum TilleggReaderEnum
        {
            ansatt_nr,
            dato,
            jobb_nr,
            del_nr,
            deler_registrert,
            deler_uttak_antall,
            deler_merk,
            deler_uttak_bruker_id,
            deler_uttak_tasmed,
            deler_uttak_belastes,
            deler_uttak_monstr,
            fradato,
            tildato,
            generelt,
            country_code_id
        }
    }
}
