/*
 * Reads the same columns as PfeltReader plus a leading type column, which it returns as a
 * PfeltTypeEnum value. The other getters index indexArray by their enum member's ordinal.
 */
using System;
using System.Data;
using Calmeria.Cargo;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Jobb
{
    public class PfeltWithTypeReader : DataReaderWrapper
    {
        private enum PfeltWithTypeReaderEnum
        {
            /// <summary>
            /// This member must stay first, because Type reads indexArray[0] directly instead of
            /// casting this member; moving it would make Type read a different column.
            /// </summary>
            pfeltType,
            pfelt_nr,
            pfelt_navn,
            avsluttet,
            godkjent,
            overfort,
            aktivt,
            AktivtFraDato,
            AktivtTilDato,
        }

        public PfeltWithTypeReader(IDataReader reader)
             : base(reader, typeof(PfeltWithTypeReaderEnum))
        {
        }

        public PfeltTypeEnum Type
        {
            get
            {
                // A plain enum cast does no range check, so an integer with no matching
                // PfeltTypeEnum member still comes back as that numeric value. Convert.ToInt32
                // needs a value that converts to int.
                return (PfeltTypeEnum)Convert.ToInt32(dataReader[indexArray[0]]);
            }
        }

        public string Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PfeltWithTypeReaderEnum.pfelt_nr]]); }
        }

        public string Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PfeltWithTypeReaderEnum.pfelt_navn]]); }
        }

        public int Avsluttet
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PfeltWithTypeReaderEnum.avsluttet]]); }
        }

        public int Godkjent
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PfeltWithTypeReaderEnum.godkjent]]); }
        }

        public int Overfort
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PfeltWithTypeReaderEnum.overfort]]); }
        }

        public bool Aktivt
        {
            // Any nonzero value counts as active. Unlike the DataHelper getters, this one passes
            // the raw value straight to Convert.ToInt32.
            get { return Convert.ToInt32(dataReader[indexArray[(int)PfeltWithTypeReaderEnum.aktivt]]) != 0; }
        }

        public DateTime? AktivtFraDato
        {
            get { return DataHelper.GetNullableField<DateTime>(dataReader[indexArray[(int)PfeltWithTypeReaderEnum.AktivtFraDato]]); }
        }

        public DateTime? AktivtTilDato
        {
            get { return DataHelper.GetNullableField<DateTime>(dataReader[indexArray[(int)PfeltWithTypeReaderEnum.AktivtTilDato]]); }
        }
    }

}
