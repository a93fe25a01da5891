/*
 * Exposes one row of the inndata result as typed values: status, date, sequence number, the raw
 * registration line, a read flag and a timestamp. Each column lookup goes through indexArray at
 * the ordinal of the matching private enum member. Each value is converted by a DataHelper helper
 * chosen for its type.
 */
using System;
using System.Data;
using Dapper;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Registrering;

public class InnDataReader : DataReaderWrapper
{
    public InnDataReader(IDataReader reader) : base(reader, typeof(InnDataReaderEnum))
    {
    }

    public int Status => DataHelper.Null2IntMin(dataReader[indexArray[(int)InnDataReaderEnum.inndata_status]]);

    public DateTime Dato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)InnDataReaderEnum.inndata_dato]]);

    /// <summary>
    /// The sequence number is read as a long, while the status and read flag are ints.
    /// </summary>
    public long Sekvensnummer =>
        DataHelper.Null2LongMin(dataReader[indexArray[(int)InnDataReaderEnum.inndata_sekvensnummer]]);

    public string RegistrationString =>
        DataHelper.Null2EmptyString(dataReader[indexArray[(int)InnDataReaderEnum.inndata_linje]]);

    /// <summary>
    /// ReadOk returns the int from inndata_lest_inn_ok as it is, not as a bool.
    /// </summary>
    public int ReadOk => DataHelper.Null2IntMin(dataReader[indexArray[(int)InnDataReaderEnum.inndata_lest_inn_ok]]);

    public DateTime DateAndTime =>
        DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)InnDataReaderEnum.inndata_stemp_datotid]]);

    private enum InnDataReaderEnum : int
    {
        inndata_status,
        inndata_dato,
        inndata_sekvensnummer,
        inndata_linje,
        inndata_lest_inn_ok,
        inndata_stemp_datotid
    }
}
