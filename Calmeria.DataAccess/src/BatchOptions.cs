/*
 * Holds the settings shared by batched inserts and updates: the rows, the target table and
 * columns, and how each row is turned into parameters.
 */
using SupportLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace Calmeria.DataAccess
{
    public class BatchOptions<T>
    {
        public List<T> Items { get; set; }
        public string TableName { get; set; }
        public string IdProperty { get; set; }
        public List<string> Properties { get; set; }
        [Obsolete("Use GetDynamicParametersFromObject instead")]
        public Func<T, List<IDataParameter>> GetParametersFromObject { get; set; }
        public Func<T, Dictionary<string, dynamic>> GetDynamicParametersFromObject { get; set; }
        /// <summary>
        /// Items is split into chunks of this many rows, with one statement per chunk.
        /// </summary>
        public int BatchSize { get; set; } = 2;
    }
}
