/*
 * Pairs a query string with either an IDataParameter list or a Dapper DynamicParameters set.
 * Whichever one the constructor does not assign keeps the empty instance from its initializer.
 */
using Dapper;
using System.Collections.Generic;
using System.Data;

namespace Calmeria.DataAccess
{
    public class QueryWithParameters
    {
        public QueryWithParameters()
        {
        }

        /// <summary>
        /// Keeps the caller's list reference, so later changes to that list show here, and a null
        /// argument leaves Parameters null.
        /// </summary>
        public QueryWithParameters(string query, List<IDataParameter> parameters)
        {
            this.Query = query;
            this.Parameters = parameters;
        }

        public QueryWithParameters(string query, DynamicParameters parameters)
        {
            this.Query = query;
            this.DynamicParameters = parameters;
        }

        public string Query { get; set; }

        public List<IDataParameter> Parameters { get; } = new List<IDataParameter>();

        public DynamicParameters DynamicParameters { get; } = new DynamicParameters();

       
    }
}
