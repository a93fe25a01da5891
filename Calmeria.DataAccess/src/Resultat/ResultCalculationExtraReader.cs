/*
 * Reads per-position daily result rows: results in days and hours, the category's day value,
 * number and name, and a travel flag. Each property indexes indexArray by its private enum
 * member's ordinal and converts the raw value through a DataHelper helper.
 */
using System;
using System.Data;
using Dapper;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Resultat;

public class ResultCalculationExtraReader : DataReaderWrapper
{
    public ResultCalculationExtraReader(IDataReader reader) : base(reader, typeof(ResultCalculationExtraReaderEnum))
    {
    }

    public long PositionId => DataHelper.Null2LongMin(dataReader[indexArray[(int)ResultCalculationExtraReaderEnum.position_id]]);

    public DateTime Date => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ResultCalculationExtraReaderEnum.dato]]);

    /// <summary>
    /// ResultDays uses Null2doubleZero while ResultTime uses Null2doubleMin, so the two result
    /// columns go through different null conversions.
    /// </summary>
    public double ResultDays => DataHelper.Null2doubleZero(dataReader[indexArray[(int)ResultCalculationExtraReaderEnum.resultat_dager]]);

    public double ResultTime => DataHelper.Null2doubleMin(dataReader[indexArray[(int)ResultCalculationExtraReaderEnum.resultat_timer]]);

    public int CategoryDays => DataHelper.Null2IntMin(dataReader[indexArray[(int)ResultCalculationExtraReaderEnum.kategori_dager]]);

    public int CategoryNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)ResultCalculationExtraReaderEnum.kategori_nr]]);

    public string CategoryName => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ResultCalculationExtraReaderEnum.kategori_navn]]);

    /// <summary>
    /// IsTravel is derived from type_reisetid through Int2bool, so that column is read as an
    /// integer flag.
    /// </summary>
    public bool IsTravel => DataHelper.Int2bool(dataReader[indexArray[(int)ResultCalculationExtraReaderEnum.type_reisetid]]);
    
    private enum ResultCalculationExtraReaderEnum
    {
        position_id,
        dato,
        resultat_dager,
        resultat_timer,
        kategori_dager,
        kategori_nr,
        kategori_navn,
        type_reisetid
    }
}
