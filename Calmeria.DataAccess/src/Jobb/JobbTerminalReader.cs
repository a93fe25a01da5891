/*
 * Reads the terminal address and the work center value from each row of a wrapped data reader and
 * converts both to strings through DataHelper.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.Jobb
{
    public class JobbTerminalReader : DataReaderWrapper
    {
        private enum JobbTerminalReaderEnum
        {
            terminal_adresse,
            koblings_verdi
        }

        public JobbTerminalReader(IDataReader reader) : base(reader, typeof(JobbTerminalReaderEnum))
        {
        }

        /// <summary>
        /// Casting the enum member to int gives the same index as the GetHashCode calls in the
        /// other readers here.
        /// </summary>
        public string TerminalAddress => DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobbTerminalReaderEnum.terminal_adresse]]);
        public string WorkCenter => DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobbTerminalReaderEnum.koblings_verdi]]);
    }
}
