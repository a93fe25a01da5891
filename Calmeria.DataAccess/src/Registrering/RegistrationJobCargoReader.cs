/*
 * Reads per-registration job counts: registration id, job number, and succeeded and failed items.
 * Properties look up their column slot in indexArray by enum member, so the property order and the
 * enum order need not agree. Here ItemsFailed comes before ItemsSucceeded among the properties but
 * after it in the enum.
 */
using System.Data;
using Dapper;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Registrering;

public class RegistrationJobCargoReader : DataReaderWrapper
{
    public RegistrationJobCargoReader(IDataReader reader) : base(reader, typeof(RegistrationJobCargoReaderEnum))
    {
    }

    public long RegistrationId => DataHelper.Null2LongMin(dataReader[indexArray[(int)RegistrationJobCargoReaderEnum.registration_id]]);

    public long JobNr => DataHelper.Null2LongMin(dataReader[indexArray[(int)RegistrationJobCargoReaderEnum.job_nr]]);

    public double ItemsFailed => DataHelper.Null2doubleMin(dataReader[indexArray[(int)RegistrationJobCargoReaderEnum.items_failed]]);

    public double ItemsSucceeded => DataHelper.Null2doubleMin(dataReader[indexArray[(int)RegistrationJobCargoReaderEnum.items_succeeded]]);

    private enum RegistrationJobCargoReaderEnum
    {
        registration_id,
        job_nr,
        items_succeeded,
        items_failed
    }
}
