/*
 * Wraps a data reader to give typed access to each row's OppsettID and Navn, locating the columns
 * through the enum handed to DataReaderWrapper.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.Konfigurasjon
{
    public class OppsettListeReader : DataReaderWrapper
    {
        private enum ReaderEnum
        {
            OppsettID = 0,
            Navn = 1,
        }

        public OppsettListeReader(IDataReader reader)
            : base(reader, typeof(ReaderEnum))
        {
        }

        public int OppsettID
        {
            // Direct casts: a database null in either column throws InvalidCastException.
            get { return (int)dataReader[indexArray[(int)ReaderEnum.OppsettID]]; }
        }

        public string Navn
        {
            get { return (string)dataReader[indexArray[(int)ReaderEnum.Navn]]; }
        }
    }
}
