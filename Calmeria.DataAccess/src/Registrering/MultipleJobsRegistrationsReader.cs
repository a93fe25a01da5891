/*
 * Reads rows that summarise registrations against several jobs: job number, counts of items that
 * succeeded and failed, job name, planned quantity and registration type. Each property reads its
 * slot in indexArray at the ordinal of its private enum member and converts the value with a
 * DataHelper helper for its type.
 */
using System.Data;
using Dapper;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Registrering;

public class MultipleJobsRegistrationsReader : DataReaderWrapper
{
    public MultipleJobsRegistrationsReader(IDataReader reader) : base(reader, typeof(MultipleJobsRegistrationsEnum))
    {
    }

    public long JobNr => DataHelper.Null2LongMin(dataReader[indexArray[(int)MultipleJobsRegistrationsEnum.job_nr]]);

    /// <summary>
    /// ItemsSucceeded, ItemsFailed and Planned are all read as double through Null2doubleMin, so
    /// fractional quantities are kept.
    /// </summary>
    public double ItemsSucceeded => DataHelper.Null2doubleMin(dataReader[indexArray[(int)MultipleJobsRegistrationsEnum.items_succeeded]]);

    public double ItemsFailed => DataHelper.Null2doubleMin(dataReader[indexArray[(int)MultipleJobsRegistrationsEnum.items_failed]]);

    public string JobName => DataHelper.Null2EmptyString(dataReader[indexArray[(int)MultipleJobsRegistrationsEnum.jobb_navn]]);

    public double Planned => DataHelper.Null2doubleMin(dataReader[indexArray[(int)MultipleJobsRegistrationsEnum.jobb_antall]]);

    public string RegistrationType => DataHelper.Null2EmptyString(dataReader[indexArray[(int)MultipleJobsRegistrationsEnum.stempling_type]]);

    private enum MultipleJobsRegistrationsEnum
    {
        job_nr,
        items_succeeded,
        items_failed,
        jobb_navn,
        jobb_antall,
        stempling_type
    }
}
