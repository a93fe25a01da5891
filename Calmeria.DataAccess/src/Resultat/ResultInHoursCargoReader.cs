/*
 * Reads daily result rows for an employee: employee number, date, category number and the daily
 * result value. Properties look up their column slot in indexArray by their private enum member
 * and convert the value through DataHelper helpers.
 */
using System;
using System.Data;
using Dapper;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Resultat;

public class ResultInHoursCargoReader : DataReaderWrapper
{
    public ResultInHoursCargoReader(IDataReader reader) : base(reader, typeof(ResultInHoursCargoReaderEnum))
    {
    }

    public long AnsattNr => DataHelper.Null2LongMin(dataReader[indexArray[(int)ResultInHoursCargoReaderEnum.ansatt_nr]]);

    public DateTime Date => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ResultInHoursCargoReaderEnum.dato]]);

    public int KategoriNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)ResultInHoursCargoReaderEnum.kategori_nr]]);

    /// <summary>
    /// The daily result comes back as a double from daglig_resultat_resultat.
    /// </summary>
    public double DagligResultatResultat => DataHelper.Null2doubleMin(dataReader[indexArray[(int)ResultInHoursCargoReaderEnum.daglig_resultat_resultat]]);

    private enum ResultInHoursCargoReaderEnum
    {
        ansatt_nr,
        dato,
        kategori_nr,
        daglig_resultat_resultat
    }
}
