/*
 * Reads rows of an absence-check result set, one typed property per column, on top of
 * DataReaderWrapper. The constructor hands the private enum's type to the base class. Each
 * property casts one enum member to int, uses that as a slot in indexArray to find the column in
 * dataReader, and converts the raw value through a DataHelper helper. Values describe whichever
 * row the underlying reader is currently positioned on.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class FravaersSjekkResultatReader : DataReaderWrapper
    {
        /// <summary>
        /// Each member's numeric value is the slot a property reads from indexArray, so values must
        /// stay distinct, and the type itself is what the constructor passes to the base class.
        /// </summary>
        private enum FravaersSjekkResultatReaderEnum
        {
            ansatt_nr = 0,
            fravaerskode = 1,
            fravaer_fradato = 2,
            ansatt_navn = 3,
            feiltekst = 4,
            feilet_dato = 5,
            behandlet = 6
        }

        public FravaersSjekkResultatReader(IDataReader reader) :
            base(reader, typeof (FravaersSjekkResultatReaderEnum))
        {
        }

        public long AnsattNr => DataHelper.Null2LongMin(dataReader[indexArray[(int) FravaersSjekkResultatReaderEnum.ansatt_nr]]);

        public int FravaersKodeNr => DataHelper.Null2IntMin(dataReader[indexArray[(int) FravaersSjekkResultatReaderEnum.fravaerskode]]);

        public DateTime FravaerFraDato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) FravaersSjekkResultatReaderEnum.fravaer_fradato]]);

        public string AnsattNavn => DataHelper.Null2EmptyString(dataReader[indexArray[(int) FravaersSjekkResultatReaderEnum.ansatt_navn]]);
        public string FeilTekst => DataHelper.Null2EmptyString(dataReader[indexArray[(int) FravaersSjekkResultatReaderEnum.feiltekst]]);

        public DateTime FeiletDato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) FravaersSjekkResultatReaderEnum.feilet_dato]]);

        /// <summary>
        /// The column is read through Int2bool rather than a direct cast, so the stored value is
        /// converted from an integer form to bool.
        /// </summary>
        public bool Behandlet => DataHelper.Int2bool(dataReader[indexArray[(int) FravaersSjekkResultatReaderEnum.behandlet]]);
    }
}
