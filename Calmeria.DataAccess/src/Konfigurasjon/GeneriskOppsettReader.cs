/*
 * Exposes the current row of a wrapped data reader as typed configuration properties: setting id,
 * type, name, owner, sharing flag, change time and author, plus one key/value entry and its id.
 * Each getter finds its column position through the base class's indexArray and converts the raw
 * value on every read.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Konfigurasjon
{
    internal class GeneriskOppsettReader : DataReaderWrapper
    {
        public GeneriskOppsettReader(IDataReader reader) : base(reader, typeof(ReaderEnum))
        {
        }

        public int OppsettID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ReaderEnum.OppsettID.GetHashCode()]]); }
        }

        public string OppsettType
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[ReaderEnum.OppsettType.GetHashCode()]]); }
        }

        public string Navn
        {
            // Direct cast: a DBNull value here throws InvalidCastException instead of going
            // through DataHelper like OppsettType or Verdi.
            get { return (string)dataReader[indexArray[ReaderEnum.navn.GetHashCode()]]; }
        }

        public string BrukerId
        {
            get { return (string)dataReader[indexArray[ReaderEnum.BrukerID.GetHashCode()]]; }
        }

        public bool KanBrukesAvAndre
        {
            // Convert.ToBoolean treats any nonzero numeric as true and throws on DBNull.
            get { return Convert.ToBoolean(dataReader[indexArray[ReaderEnum.KanBrukesAvAndre.GetHashCode()]]); }
        }

        public DateTime SistEndret
        {
            get { return (DateTime)dataReader[indexArray[ReaderEnum.SistEndret.GetHashCode()]]; }
        }

        public string Verdi
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[ReaderEnum.Verdi.GetHashCode()]]); }
        }

        public string Noekkel
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[ReaderEnum.Noekkel.GetHashCode()]]); }
        }

        public int VerdiId
        {
            get { return Convert.ToInt32(dataReader[indexArray[ReaderEnum.OppsettVerdiId.GetHashCode()]]); }
        }

        public string SistEndretAv
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[ReaderEnum.SistEndretAv.GetHashCode()]]); }
        }

        /// <summary>
        /// Each member's GetHashCode is its int value (OppsettID 0 through SistEndretAv 9), and
        /// that value is the indexArray slot the getters read, so reordering members changes which
        /// slot each property uses.
        /// </summary>
        enum ReaderEnum
        {
            OppsettID,
            OppsettType,
            navn,
            BrukerID,
            KanBrukesAvAndre,
            SistEndret,
            OppsettVerdiId,
            Noekkel,
            Verdi,
            SistEndretAv
        }
    }
}
