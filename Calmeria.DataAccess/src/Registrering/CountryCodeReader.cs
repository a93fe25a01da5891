/*
 * Reads country code rows (an id, a code and a name) from an IDataReader, finding each column slot
 * in indexArray by the ordinal of its private enum member and converting the value with a
 * DataHelper helper.
 */
using System.Data;
using Dapper;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Registrering;

public class CountryCodeReader : DataReaderWrapper
{
    public CountryCodeReader(IDataReader reader) : base(reader, typeof(CountryCodeReaderEnum))
    {
    }

    public int Id => DataHelper.Null2IntMin(dataReader[indexArray[(int)CountryCodeReaderEnum.id]]);

    public string Code => DataHelper.Null2EmptyString(dataReader[indexArray[(int)CountryCodeReaderEnum.code]]);

    public string Name => DataHelper.Null2EmptyString(dataReader[indexArray[(int)CountryCodeReaderEnum.name]]);
    
    private enum CountryCodeReaderEnum
    {
        id,
        code,
        name
    }
}
