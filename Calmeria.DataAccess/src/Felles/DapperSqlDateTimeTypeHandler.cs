/*
 * Dapper type handler for DateTime. Outgoing values are bound as DbType.DateTime parameters, and
 * incoming values are accepted either as a DateTime or as a string parsed with the current
 * culture.
 */
using System;
using System.Data;
using Dapper;

namespace Calmeria.DataAccess.Felles
{
    public class DapperSqlDateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
    {
        public override void SetValue(IDbDataParameter parameter, DateTime dateTime)
        {
            parameter.DbType = DbType.DateTime;
            parameter.Value = dateTime;
        }

        public override DateTime Parse(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }

            // A string is read as local time. An unparseable string, or a value of any other type,
            // falls through to the exception.
            if (value is string && DateTime.TryParse(value as string, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime dt))
            {
                return dt;
            }

            throw new InvalidCastException("The value provided cant be parsed into a date");
        }
    }
}
