/*
 * Exposes one log row from the wrapped IDataReader as typed properties, picking each column's
 * indexArray slot by casting a private enum member to int. The enum names the columns as they
 * arrive, while the properties carry different names: AnsattLoggId feeds EmployeePositionLogId,
 * VarslingId feeds WarningId and AnsattNr feeds PositionId. Opprettet and OpprettetAv feed
 * CreatedDate and CreatedBy.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Konfigurasjon
{
    public class EmployeePositionLogReader : DataReaderWrapper
    {
        /// <summary>
        /// Member order sets the slot each property reads, so IsEncrypted, the ninth member, reads
        /// slot 8.
        /// </summary>
        private enum EmployeePositionLogReaderEnum
        {
            AnsattLoggId,
            VarslingId,
            LoggType,
            AnsattNr,
            Tittel,
            Tekst,
            Opprettet,
            OpprettetAv,
            IsEncrypted
        }

        public EmployeePositionLogReader(IDataReader reader)
            : base(reader, typeof(EmployeePositionLogReaderEnum))
        {

        }

        public int EmployeePositionLogId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionLogReaderEnum.AnsattLoggId]]);
            }
        }

        public int WarningId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionLogReaderEnum.VarslingId]]);
            }
        }

        public int LoggType
        {
            get
            {
                // LoggType goes through Null2intZero, while the other int columns here go through
                // Null2IntMin, so null handling differs between them.
                return DataHelper.Null2intZero(dataReader[indexArray[(int)EmployeePositionLogReaderEnum.LoggType]]);
            }
        }

        public long PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeePositionLogReaderEnum.AnsattNr]]);
            }
        }

        public string Title
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionLogReaderEnum.Tittel]]);
            }
        }

        public string Text
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionLogReaderEnum.Tekst]]);
            }
        }

        public DateTime CreatedDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeePositionLogReaderEnum.Opprettet]]);
            }
        }

        public string CreatedBy
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionLogReaderEnum.OpprettetAv]]);
            }
        }

        public bool IsEncrypted
        {
            get
            {
                // The column is converted through Int2bool rather than compared with 1 as the
                // approval readers do.
                return DataHelper.Int2bool(dataReader[indexArray[(int)EmployeePositionLogReaderEnum.IsEncrypted]]);
            }
        }
    }
}
