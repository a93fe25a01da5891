/*
 * Reads per-position daily rows for vacation hour balances: position id and correlation id, date,
 * results out in hours and in days, result in days, employee id and a calculation state. The class
 * is internal to its assembly. Each property finds its column slot in indexArray through its
 * private enum member and converts the value with DataHelper.
 */
using System;
using System.Data;
using Dapper;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Resultat;

internal class VacationHoursBalanceReader : DataReaderWrapper
{
    public VacationHoursBalanceReader(IDataReader reader) : base(reader, typeof(VacationHoursBalanceReaderEnum))
    {
    }

    public long PositionId =>
        DataHelper.Null2LongMin(dataReader[indexArray[(int)VacationHoursBalanceReaderEnum.position_id]]);
    /// <summary>
    /// The correlation id is a string kept apart from the numeric PositionId. The enum lists it
    /// first, but the properties look it up by member, not by position.
    /// </summary>
    public string PositionCorrelationId =>
        DataHelper.Null2EmptyString(dataReader[indexArray[(int)VacationHoursBalanceReaderEnum.position_correlation_id]]);

    public DateTime Date =>
        DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)VacationHoursBalanceReaderEnum.dato]]);

    public double ResultOutHours =>
        DataHelper.Null2doubleMin(dataReader[indexArray[(int)VacationHoursBalanceReaderEnum.daglig_resultat_ut]]);

    public double ResultOutDays =>
        DataHelper.Null2doubleMin(dataReader[indexArray[(int)VacationHoursBalanceReaderEnum.daglig_resultat_ut_dager]]);

    public double ResultDays =>
        DataHelper.Null2doubleMin(dataReader[indexArray[(int)VacationHoursBalanceReaderEnum.daglig_resultat_dager]]);

    public int EmployeeId =>
        DataHelper.Null2IntMin(dataReader[indexArray[(int)VacationHoursBalanceReaderEnum.employee_id]]);

    /// <summary>
    /// CalculationState returns the int from ansatt_dato_berkode without mapping it to any other
    /// type.
    /// </summary>
    public int CalculationState =>
        DataHelper.Null2IntMin(dataReader[indexArray[(int)VacationHoursBalanceReaderEnum.ansatt_dato_berkode]]);

    private enum VacationHoursBalanceReaderEnum
    {
        position_correlation_id,
        position_id,
        dato,
        daglig_resultat_ut,
        daglig_resultat_ut_dager,
        daglig_resultat_dager,
        employee_id,
        ansatt_dato_berkode
    }
}
