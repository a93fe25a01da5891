/*
 * Reads job rows carrying a job number, succeeded and failed item counts, five text fields, a name
 * and a status. Each property indexes indexArray by the ordinal of its private enum member and
 * converts through DataHelper, except JobStatus.
 */
using System;
using System.Data;
using Dapper;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Registrering;

public class RegistrationJobReader : DataReaderWrapper
{
    public RegistrationJobReader(IDataReader reader) : base(reader, typeof(RegistrationJobReaderEnum))
    {
    }

    public long JobNr => DataHelper.Null2LongMin(dataReader[indexArray[(int) RegistrationJobReaderEnum.job_nr]]);

    public double ItemsSucceeded => DataHelper.Null2doubleMin(dataReader[indexArray[(int) RegistrationJobReaderEnum.items_succeeded]]);

    public double ItemsFailed => DataHelper.Null2doubleMin(dataReader[indexArray[(int) RegistrationJobReaderEnum.items_failed]]);

    /// <summary>
    /// Pfield1 to Pfield5 read the columns pfield1_nr to pfield5_nr and return them as strings.
    /// </summary>
    public String Pfield1 => DataHelper.Null2EmptyString(dataReader[indexArray[(int) RegistrationJobReaderEnum.pfield1_nr]]);

    public String Pfield2 => DataHelper.Null2EmptyString(dataReader[indexArray[(int) RegistrationJobReaderEnum.pfield2_nr]]);

    public String Pfield3 => DataHelper.Null2EmptyString(dataReader[indexArray[(int) RegistrationJobReaderEnum.pfield3_nr]]);

    public String Pfield4 => DataHelper.Null2EmptyString(dataReader[indexArray[(int) RegistrationJobReaderEnum.pfield4_nr]]);

    public String Pfield5 => DataHelper.Null2EmptyString(dataReader[indexArray[(int) RegistrationJobReaderEnum.pfield5_nr]]);

    public String JobName => DataHelper.Null2EmptyString(dataReader[indexArray[(int) RegistrationJobReaderEnum.job_name]]);

    /// <summary>
    /// JobStatus skips DataHelper and calls Convert.ToInt32 directly, so a DBNull value throws
    /// InvalidCastException instead of being mapped. A fractional value is rounded to the nearest
    /// even integer, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    public int JobStatus => Convert.ToInt32(dataReader[indexArray[(int) RegistrationJobReaderEnum.job_status]]);


    private enum RegistrationJobReaderEnum
    {
        job_nr,
        items_succeeded,
        items_failed,
        pfield1_nr,
        pfield2_nr,
        pfield3_nr,
        pfield4_nr,
        pfield5_nr,
        job_name,
        job_status
    }
}
