/*
 * Reads paired registration result rows for an employee number, date and job: category, pair
 * in-time, result and minimum result, quantity, vrak value, approval and transfer flags, and a
 * start day. The class is internal to its assembly. Each property indexes indexArray by its
 * private enum member's ordinal and converts the value through DataHelper.
 */
using System;
using System.Data;
using Dapper;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Registrering;

internal class StempParResultatReader : DataReaderWrapper
{
    public StempParResultatReader(IDataReader reader) : base(reader, typeof(StempParResultatReaderEnum))
    {
    }

    public long AnsattNr => DataHelper.Null2LongMin(dataReader[indexArray[(int)StempParResultatReaderEnum.ansatt_nr]]);

    /// <summary>
    /// Dato and StempParInntid are separate DateTime columns, both converted by Null2EmptyDateTime.
    /// </summary>
    public DateTime Dato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)StempParResultatReaderEnum.dato]]);

    public long JobbNr => DataHelper.Null2LongMin(dataReader[indexArray[(int)StempParResultatReaderEnum.jobb_nr]]);

    public int KategoriNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)StempParResultatReaderEnum.kategori_nr]]);

    public DateTime StempParInntid => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)StempParResultatReaderEnum.stemp_par_inntid]]);

    /// <summary>
    /// The result, minimum result, count and vrak values are all read as double through
    /// Null2doubleMin.
    /// </summary>
    public double StempParResResultat => DataHelper.Null2doubleMin(dataReader[indexArray[(int)StempParResultatReaderEnum.stemp_par_res_resultat]]);

    /// <summary>
    /// StempParResGodkjent and StempParResOverfort go through Null2bool, so these two columns come
    /// back as bool rather than as a number.
    /// </summary>
    public bool StempParResGodkjent => DataHelper.Null2bool(dataReader[indexArray[(int)StempParResultatReaderEnum.stemp_par_res_godkjent]]);

    public bool StempParResOverfort => DataHelper.Null2bool(dataReader[indexArray[(int)StempParResultatReaderEnum.stemp_par_res_overfort]]);

    /// <summary>
    /// StempParStartDag is an int column, not a date.
    /// </summary>
    public int StempParStartDag => DataHelper.Null2IntMin(dataReader[indexArray[(int)StempParResultatReaderEnum.stemp_par_start_dag]]);

    public double StempParResResultatMin => DataHelper.Null2doubleMin(dataReader[indexArray[(int)StempParResultatReaderEnum.stemp_par_res_resultat_min]]);

    public double StempParResAntall => DataHelper.Null2doubleMin(dataReader[indexArray[(int)StempParResultatReaderEnum.stemp_par_res_antall]]);

    public double StempParResVrak => DataHelper.Null2doubleMin(dataReader[indexArray[(int)StempParResultatReaderEnum.stemp_par_res_vrak]]);

    private enum StempParResultatReaderEnum
    {
        ansatt_nr,
        dato,
        jobb_nr,
        kategori_nr,
        stemp_par_inntid,
        stemp_par_res_resultat,
        stemp_par_res_godkjent,
        stemp_par_res_overfort,
        stemp_par_start_dag,
        stemp_par_res_resultat_min,
        stemp_par_res_antall,
        stemp_par_res_vrak
    }
}
