/*
 * Exposes each row of a data reader as a record: a number and a name as strings, three integer
 * status columns, an active flag and an optional active date range. Every getter casts its private
 * enum member to int to pick the indexArray slot it reads, so the enum passed to the base
 * constructor defines the column set.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Jobb
{
    public class PfeltReader : DataReaderWrapper
    {
        private enum PfeltReaderEnum
        {
            pfelt_nr,
            pfelt_navn,
            avsluttet,
            godkjent,
            overfort,
            aktivt,
            AktivtFraDato,
            AktivtTilDato,
        }

        public PfeltReader(IDataReader reader)
             : base(reader, typeof(PfeltReaderEnum))
        {
        }

        public string Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PfeltReaderEnum.pfelt_nr]]); }
        }

        public string Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PfeltReaderEnum.pfelt_navn]]); }
        }

        public int Avsluttet
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PfeltReaderEnum.avsluttet]]); }
        }

        public int Godkjent
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PfeltReaderEnum.godkjent]]); }
        }

        public int Overfort
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PfeltReaderEnum.overfort]]); }
        }

        public bool Aktivt
        {
            // The value goes straight to Convert.ToInt32 instead of through a DataHelper call, so
            // it must convert to an int. Any nonzero value, for example 2, gives true.
            get { return Convert.ToInt32(dataReader[indexArray[(int)PfeltReaderEnum.aktivt]]) != 0; }
        }

        public DateTime? AktivtFraDato
        {
            get { return DataHelper.GetNullableField<DateTime>(dataReader[indexArray[(int)PfeltReaderEnum.AktivtFraDato]]); }
        }

        public DateTime? AktivtTilDato
        {
            get { return DataHelper.GetNullableField<DateTime>(dataReader[indexArray[(int)PfeltReaderEnum.AktivtTilDato]]); }
        }
    }
}
