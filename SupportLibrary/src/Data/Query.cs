/*
 * Pairs an SQL text with the parameters to send along with it.
 */
using System.Collections.Generic;
using System.Data;

namespace SupportLibrary.Data
{
    public class Query
    {
        public List<IDataParameter> Parameters { get; set; }

        public string Sql { get; set; }
    }
}
