using Calmeria.DataAccess.Felles;
using System;
using System.Collections.Generic;
using Dapper;
using System.Data;
using System.Linq;
using Log = SupportLibrary.Logging.LogAttribute;
using SupportLibrary.Data;
using System.Collections;
using SupportLibrary.Extensions;
using System.Data.Common;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Purpose:
    /// All data access classes which inherit from this class gets logging.
    /// 
    /// Responsibility:
    /// Gives the data access classes default log functionality. E.g. when an exception occurs
    /// in a data access class, it gets logged automatically.
    /// </summary>
    
    [Log]
    public abstract class AbstractDataAccess
    {
        /// <summary>
        /// Each constructor call sets Dapper's global settings, so they affect every query in the
        /// process, not just this class. Underscore matching lets a column such as ansatt_nr map to
        /// a property named AnsattNr.
        /// </summary>
        protected AbstractDataAccess()
        {
            // : MatchNamesWithUnderscores sørger for at vi kan mappe underscore-kolonner til CSharp-properties i Felles-DTOer
            DefaultTypeMap.MatchNamesWithUnderscores = true;
            // The default DateTime map is removed first so that the custom handler registered next
            // is the one Dapper uses for DateTime values.
            SqlMapper.RemoveTypeMap(typeof(DateTime));
            SqlMapper.AddTypeHandler(new DapperSqlDateTimeTypeHandler());
        }

        protected string PasswordEncryptionKey
        {
            get
            {
                return "PASSWORD_ENCRYPTION_KEY_PLACEHOLDER";
            }
        }

        /// <summary>
        /// Tilgjengeliggjøre batch insert for både interne og eksterne databaser.
        /// En metode som tar inn en ItemType og et lambda som tar inn ItemType og returnerer
        /// </summary>        
        /// <param name="sqlInsert">Sql query til en insert, slutter med VALUES.</param>
        /// <param name="items">En liste/array av ItemType. Itemtypen kan være en klasse, struct, whatever. Predikatet som sendes inn må håndtere Itemtypen dvs lage IDataparameteres av den.</param>
        /// <param name="bindFunc">En lambda/delegate som tar inn en av elementene i items. Denne skal navigere igjennom alle properties og lag et datapameter av hver av dem.</param>
        /// <param name="chunkSize">Det kan bli for stor datamengde hvis man legger inn alt i en batch. Bruk denne parametern fornuftig.</param>
        /// <param name="transaction">Default parameter som er null. Men hvis en transaksjon finnes må denne sendes med også.</param>
        /// <returns>Antall rader som er påvirket</returns>
        [Obsolete("Use BatchInsert with BatchInsertOptions instead")]
        public int BatchInsert<T>(string sqlInsert, IEnumerable<T> items, Func< T, List<object>> bindFunc, int chunkSize, ITransactionHelper transaction)
        {
            // Legacy path: each value becomes a positional parameter objToBind0, objToBind1 and so
            // on, numbered across the whole batch.
            IDataHelper dh = DataHelper.GetDataHelperObject();
            string my_join = ", ";
            // The caller's SQL must end just before VALUES, because the keyword is appended here
            // once, ahead of all batches.
            sqlInsert += " VALUES ";
            int rows = 0;
            foreach (var batch in items.Batch(chunkSize))
            {
                List<string> valueBuilderList = new List<string>();
                List<IDataParameter> listSqlParameters = new List<IDataParameter>();
                // The counter is reset for every batch so parameter names restart at zero in each
                // statement. With three values per row and a chunk size of 2, names run objToBind0
                // to objToBind5.
                var pNumber = 0;
                foreach (var dataRow in batch)
                {
                    List<IDataParameter> parameters = new List<IDataParameter>();
                    List<object> ob = bindFunc.Invoke(dataRow);
                    for (int k = 0; k < ob.Count; k++)
                    {
                        // Nulls become DBNull so they are sent as SQL NULL instead of being left
                        // out of the command.
                        parameters.Add(DataHelper.GetParameter("objToBind" + pNumber, DataHelper.NullToDbNull(ob[k])));
                        pNumber++;
                    }

                    listSqlParameters.AddRange(parameters);
                    string parameterQuery = string.Join(",", parameters.Select(param => DataHelper.GetParameterName(param.ParameterName)));

                    valueBuilderList.Add(" (" + parameterQuery + ")");
                }

                string sqlInsertSt = sqlInsert + string.Join(my_join, valueBuilderList);
                // The row counts of all batches are added together. An empty items list runs no
                // statement and returns 0.
                rows += transaction == null
                        ? dh.ExecuteNonQuery(System.Data.CommandType.Text, sqlInsertSt, listSqlParameters.ToArray())
                        : dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sqlInsertSt, listSqlParameters.ToArray());
            }

            return rows;
        }

        /// <summary>
        /// As above, with as many rows per batch as one statement takes: at most 1000 rows in a VALUES list and
        /// fewer than 2100 parameters, counted from the values the first item gives.
        /// </summary>
        [Obsolete("Use BatchInsert with BatchInsertOptions instead")]
        public int BatchInsert<T>(string sqlInsert, IEnumerable<T> items, Func<T, List<object>> bindFunc, ITransactionHelper transaction)
        {
            if (!items.Any())
            {
                return 0;
            }

            int valuesPerRow = Math.Max(1, bindFunc.Invoke(items.First()).Count);
            return BatchInsert(sqlInsert, items, bindFunc, Math.Min(1000, 2099 / valuesPerRow), transaction);
        }

        /// <summary>
        /// Tar en hel del items, og oppretter en liste med dem i chunskts for å unngå å utnytte 2100 paramtergrensen til sql server.
        /// </summary>
        /// <typeparam name="ItemType">Typen på en liste som skal inn i databasen. </typeparam>
        /// <param name="options">Generiske parametere som må settes for hver metode som bruker BatchInsert. BatchInsertOptions er bygget av BatchOptions, som har klassens felles variabler. Denne må overskrives hvis det er noen spesielle metoder som må gjøres på objektet, og returneres.</param>
        /// <param name="t">Transaksjonsobject som utføres med mindre den er NULL. I tilfelle den er null, utføres metoden uten å bruke en transaksjon. Se eksempler i metodene som bruker denne for å sette opp nødvendig transaksjonsobject.</param>
        protected static void BatchInsert<ItemType, IdType>(BatchInsertOptions<ItemType, IdType> options, ITransactionHelper t) where IdType : struct
        {
            BatchInsertAndSetItemIds(options, t);
        }

        /// <summary>
        /// Builds INSERT ... OUTPUT inserted.Id SELECT * FROM (VALUES ...) SUB(columns). The {0}
        /// placeholder is filled in later with the row tuples of each batch.
        /// </summary>
        protected static void BatchInsertAndSetItemIds<ItemType, IdType>(BatchInsertOptions<ItemType, IdType> options, ITransactionHelper t) where IdType : struct
        {
            string combinedProperties = options.GetCombinedProperties();
           
            // The OUTPUT clause is added only when IdProperty is set. Without it no ids come back,
            // so OnNewId is never called.
            string query = "\r\n                INSERT INTO " + options.TableName + " (" + combinedProperties + ")\r\n                " +
                           (options.IdProperty != null ? ("OUTPUT inserted." + options.IdProperty) : "") +
                           "\r\n                SELECT * FROM (VALUES {0}) SUB(" + combinedProperties + ")\r\n            ";

            BatchInsertItemsAndSetIds<ItemType, IdType>(query, options, t);
        }

        protected static void BatchUpdate<T>(BatchUpdateOptions<T> options, ITransactionHelper t)
        {
            string propertySetCombined = options.GetPropertySetCombined();
            // Updates by joining the table to a derived table of SELECT rows joined with UNION,
            // aliased as UpdateTableName, and matches rows on IdProperty.
            string query = "\r\n                UPDATE " + options.TableName + "\r\n                SET " + propertySetCombined + "\r\n                FROM " + options.TableName + "\r\n                INNER JOIN ({0}) AS " + options.UpdateTableName + "\r\n                ON " + options.TableName + "." + options.IdProperty + " = " + options.UpdateTableName + "." + options.IdProperty + "\r\n            ";
                                   
            BatchUpdateItems<T>(query, options, t);
        }

        /// <summary>
        /// Returns -1 when T is not in mappingTypes.
        /// </summary>
        protected static int GetTypeIndexInMap<T>(Type[] mappingTypes)
        {
            return Array.FindIndex(mappingTypes, type => type == typeof(T) );
        }

        private static void BatchUpdateItems<T>(string baseQuery, BatchUpdateOptions<T> options, ITransactionHelper t)
        {
            foreach (var batch in options.Items.Batch(options.BatchSize))
            {
                var batchUpdateQuery = BuildBatchUpdateQuery(batch, options, baseQuery);
                DapperHelper.Execute(batchUpdateQuery.Query, batchUpdateQuery.DynamicParameters, t);
            }
        }

        /// <summary>
        /// indexer counts across all batches, so the n-th id returned maps to Items[n]. This relies
        /// on the ids coming back in the same order as the rows were inserted.
        /// </summary>
        private static void BatchInsertItemsAndSetIds<ItemType, IdType>(string baseQuery, BatchInsertOptions<ItemType, IdType> options, ITransactionHelper t) where IdType : struct
        {
            int indexer = 0;
            foreach (var batch in options.Items.Batch(options.BatchSize))
            {
                QueryWithParameters batchQuery = BuildBatchInsertIdQuery(batch, options, baseQuery);
                // The counter is captured by the lambda and increases once for each returned id.
                DapperHelper.Query<IdType>(batchQuery.Query, batchQuery.DynamicParameters, t).AsList().ForEach(id => { SetNewIdToItem(options, indexer, id); indexer ++; });
            }
        }

        private static QueryWithParameters BuildBatchUpdateQuery<T>(IEnumerable<T> batch, BatchUpdateOptions<T> options, string baseQuery)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            List<string> selectQueries = new List<string>();

            // Each parameter name gets the row index as a suffix. For example, Navn becomes Navn0
            // and Navn1, so names do not collide inside one batch.
            for (int rowIndex = 0; rowIndex < batch.Count(); rowIndex++)
            {
                var item = batch.ElementAt(rowIndex);
                DynamicParameters dynamicParametersForOneItem = new DynamicParameters();

                // If both delegates are set, the dictionary delegate wins. If neither is set, the
                // call fails.
                if(options.GetDynamicParametersFromObject != null)
                {
                    foreach (var parameter in options.GetDynamicParametersFromObject.Invoke(item))
                    {
                        AddParameterToDynamicParameters(parameter.Key, parameter.Value, rowIndex, dynamicParameters, dynamicParametersForOneItem);
                    }
                }
                else
                {
                    foreach (var parameter in options.GetParametersFromObject.Invoke(item))
                    {
                        AddParameterToDynamicParameters(parameter.ParameterName, DataHelper.DbNullToNull(parameter.Value), rowIndex, dynamicParameters, dynamicParametersForOneItem);
                    }
                }

                // The id parameter is added last so that it lines up with IdProperty, which is
                // appended last to allProperties.
                KeyValuePair<string, object> kvp = options.GetIdParameterFromObject.Invoke(item);
                AddParameterToDynamicParameters(kvp.Key, kvp.Value, rowIndex, dynamicParameters, dynamicParametersForOneItem);

                var allProperties = options.Properties.Concat(new List<string>() { options.IdProperty }).ToList();
                
                // Parameters are aliased by position. The parameter delegate must therefore return
                // values in exactly the same order and count as Properties, otherwise values end
                // up in the wrong columns.
                var parameterString = string.Join(",", dynamicParametersForOneItem.ParameterNames.Select((x, j) => DataHelper.GetParameterName(x) + " AS " + allProperties[j]));
                var selectQuery = "SELECT " + parameterString;

                selectQueries.Add(selectQuery);
            }

            // UNION removes duplicate rows, so two identical items in one batch produce only one
            // source row.
            string finalQuery = string.Join(" UNION ", selectQueries);
            return new QueryWithParameters(string.Format(baseQuery, finalQuery), dynamicParameters);
        }

        private static QueryWithParameters BuildBatchInsertIdQuery<T>(IEnumerable<T> batch, BatchOptions<T> options, string baseQuery)
        {
            System.Text.StringBuilder queries = new System.Text.StringBuilder();
            DynamicParameters dynamicParameters = new DynamicParameters();
            string comma = "";

            // Each row becomes one tuple, for example (@a0,@b0), (@a1,@b1). Its values must follow
            // the order of Properties, because SUB names the columns by position.
            for (int rowIndex = 0; rowIndex < batch.Count(); rowIndex++)
            {
                var item = batch.ElementAt(rowIndex);
                DynamicParameters dynamicParametersForOneItem = new DynamicParameters();

                if (options.GetDynamicParametersFromObject != null)
                {
                    foreach (var parameter in options.GetDynamicParametersFromObject.Invoke(item))
                    {
                        AddParameterToDynamicParameters(parameter.Key, parameter.Value, rowIndex, dynamicParameters, dynamicParametersForOneItem);
                    }
                }
                else
                {
                    foreach (var parameter in options.GetParametersFromObject.Invoke(item))
                    {
                        AddParameterToDynamicParameters(parameter.ParameterName, DataHelper.DbNullToNull(parameter.Value), rowIndex, dynamicParameters, dynamicParametersForOneItem);
                    }
                }

                var parameterString = string.Join(",", dynamicParametersForOneItem.ParameterNames.Select(x => DataHelper.GetParameterName(x)));
                queries.Append(comma + " (" + parameterString + ")");
                comma = ",";
            }

            // queries is formatted into {0} through its string value.
            return new QueryWithParameters(string.Format(baseQuery, queries), dynamicParameters);
        }
        
        private static void SetNewIdToItem<ItemType, IdType>(BatchInsertOptions<ItemType, IdType> options, int index, IdType newId) where IdType : struct
        {
            // Without a callback the returned ids are discarded.
            if (options.OnNewId == null)
            {
                return;
            }

            var item = options.Items[index];
            options.OnNewId(item, newId);
        }

        private static void AddParameterToDynamicParameters(string name, object value, int i, DynamicParameters dynamicParameters, DynamicParameters dynamicParametersForOneItem)
        {
            // Example: name "dato" with row index 3 gives "dato3".
            var parameterName = $"{name}{i}";
            dynamicParameters.Add(parameterName, value);
            dynamicParametersForOneItem.Add(parameterName, value);
        }

        protected static void AddDynamicParameters(QueryWithParameters queryBuilder, params QueryWithParameters[] queriesWithParameters)
        {
            AddDynamicParameters(queryBuilder, queriesWithParameters.AsEnumerable());
        }
        
        /// <summary>
        /// Merges both the plain IDataParameter list and the Dapper parameters of each query into
        /// queryBuilder. A duplicate parameter name replaces the earlier value.
        /// </summary>
        protected static void AddDynamicParameters(QueryWithParameters queryBuilder, IEnumerable<QueryWithParameters> queriesWithParameters)
        {
            foreach (var queryWithParameters in queriesWithParameters)
            {
                foreach (IDataParameter parameter in queryWithParameters.Parameters)
                {
                    queryBuilder.DynamicParameters.Add(parameter.ParameterName, parameter.Value);
                }

                queryBuilder.DynamicParameters.AddDynamicParams(queryWithParameters.DynamicParameters);
            }
        }
    }
}
