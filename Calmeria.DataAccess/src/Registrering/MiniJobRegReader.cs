/*
 * Reads job registration rows of three columns through the shared wrapper lookup.
 */
using System.Data;
using Dapper;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Registrering;

public class MiniJobRegReader : DataReaderWrapper
{
    public MiniJobRegReader(IDataReader reader) : base(reader, typeof(MiniJobRegReaderEnum))
    {
    }

    /// <summary>
    /// PositionId is read from the ansatt_nr column. The enum order differs from the property
    /// order, which is harmless because each property indexes by its named member.
    /// </summary>
    public long PositionId => DataHelper.Null2LongMin(dataReader[indexArray[(int) MiniJobRegReaderEnum.ansatt_nr]]);
    public long RegistrationJobNr => DataHelper.Null2LongMin(dataReader[indexArray[(int) MiniJobRegReaderEnum.stemp_jobb_nr]]);
    public string RegistrationType => DataHelper.Null2EmptyString(dataReader[indexArray[(int) MiniJobRegReaderEnum.stempling_type]]);
    private enum MiniJobRegReaderEnum
    {
        ansatt_nr,
        stempling_type,
        stemp_jobb_nr
    }
}
