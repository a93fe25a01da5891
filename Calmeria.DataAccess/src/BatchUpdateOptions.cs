/*
 * Adds what an update by id needs to the shared batch settings: an alias for the joined rows, the
 * SET list, and how to read each row's id.
 */
using SupportLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Calmeria.DataAccess
{
    public class BatchUpdateOptions<T> : BatchOptions<T>
    {
        public string UpdateTableName => TableName + "_updateFrom";

        /// <summary>
        /// With TableName "T" and Properties ["A","B"], this gives "T.A = T_updateFrom.A, T.B =
        /// T_updateFrom.B".
        /// </summary>
        public string GetPropertySetCombined()
        {
            return string.Join(", ", Properties.Select(x => TableName + "." + x + " = " + UpdateTableName + "." + x));
        }

        /// <summary>
        /// Its parameter is added after the value parameters and aliased as IdProperty, so the
        /// value parameters must come in Properties order.
        /// </summary>
        public Func<T, KeyValuePair<string, dynamic>> GetIdParameterFromObject { get; set; }

        public static BatchUpdateOptions<T> FromBase(BatchOptions<T> baseOptions, Func<T, KeyValuePair<string, dynamic>> getIdParameterFromObject, List<T> items)
        {
            return new BatchUpdateOptions<T>
            {
                Items = items,
                IdProperty = baseOptions.IdProperty,
                GetParametersFromObject = baseOptions.GetParametersFromObject,
                GetDynamicParametersFromObject = baseOptions.GetDynamicParametersFromObject,
                GetIdParameterFromObject = getIdParameterFromObject,
                Properties = baseOptions.Properties,
                TableName = baseOptions.TableName                
            };
        }
    }
}
