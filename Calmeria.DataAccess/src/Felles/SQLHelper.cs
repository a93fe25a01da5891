using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Dapper;
using Calmeria.Cargo.Kalender;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Felles
{
    /// <summary>
    /// En samling statiske hjelpemetoder for å forenkle sql mot databasen.
    /// </summary>
    public class SQLHelper
    {
        /// <summary>
        /// Overstyrer maks antall elementer i en in() clause i en sql når verdien er større enn 0. Ellers brukes MaxInClauseDefault (1000) - som er standard for de aller fleste RDBMS rundt.
        /// 
        /// -- Dersom database har forskjellig oppførsel enn dette kan det endres. 
        /// -- ResetMaxInClause() fjerner virkningen av en endring.
        /// </summary>
        public static int MaxInClause;

        /// <summary>
        /// Upper limit on items per IN list, used when MaxInClause is 0 or less.
        /// </summary>
        public const int MaxInClauseDefault = 1000;

        /// <summary>
        /// Sets the override back to 0, so MaxInClauseDefault applies again. MaxInClause is static
        /// and shared by every caller in the process.
        /// </summary>
        public static void ResetMaxInClause()
        {
            MaxInClause = 0;
        }

        /// <summary>
        /// Ekspanderer inClause til en OR-utleder som matcher alle nevnte elementer.
        /// Utlederen blir forsynt med parenteser.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny OR..()..
        /// </summary>
        /// <typeparam name="T">The generic type T.</typeparam>
        /// <param name="inClause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0}), må ikke være null</param>
        /// <param name="list">Liste med elementer som skal evalueres, må ikke være null</param>
        /// <param name="maxItemsInClause">Valgfritt: Antall elementer i per in clause (som OR-utleder).</param>
        /// <returns>Den nye OR-utleder som dekker til alle element </returns>
        public static string ExpandInClause<T>(string inClause, IEnumerable<T> list, int maxItemsInClause = MaxInClauseDefault)
        {
            // Dispatches on T to the typed overloads. Each branch casts the list to the matching
            // IEnumerable type.
            Type genericType = typeof (T);
            // Only the long branch passes maxItemsInClause on. The int and DateTime overloads use
            // the default chunk size.
            if (genericType == typeof (int))
            {
                return ExpandInClause(inClause, list as IEnumerable<int>);
            }
            if (genericType == typeof(long))
            {
                return ExpandInClause(inClause, list as IEnumerable<long>, maxItemsInClause);
            }
            if (genericType == typeof(DateTime))
            {
                return ExpandInClause(inClause, list as IEnumerable<DateTime>);
            }
            // Strings are rejected, not quoted. Literal values are written straight into the SQL,
            // so only numbers and dates are allowed.
            if (genericType == typeof(string))
            {
                throw new InvalidOperationException("String type is not supported for in clause expansion! Maybe use temp tables instead?");
            }
            throw new InvalidOperationException("Type not implemented for in clause expansion!");
        }

        /// <summary>
        /// Ekspanderer inClause til en OR-utleder som matcher alle nevnte elementer.
        /// Utlederen blir forsynt med parenteser.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny OR..()..
        /// </summary>
        /// <param name="inClause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0}), må ikke være null</param>
        /// <param name="list">Liste med elementer som skal evalueres, må ikke være null</param>
        /// <returns>Den nye OR-utleder som dekker til alle element </returns>
        public static string ExpandInClause(string inClause, IEnumerable<int> list)
        {
            // Invariant culture keeps digits free of culture-specific group separators, so the
            // literals stay valid SQL.
            return ExpandClause(inClause, list, number => number.ToString(CultureInfo.InvariantCulture), Hjelper.ReturnerListeSomCSV);
        }

        /// <summary>
        /// Ekspanderer inClause til en OR-utleder som matcher alle nevnte elementer.
        /// Utlederen blir forsynt med parenteser.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny OR..()..
        /// </summary>
        /// <param name="inClause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0}), må ikke være null</param>
        /// <param name="list">Liste med elementer som skal evalueres, må ikke være null</param>
        /// <param name="maxItemsInClause">Valgfritt: Hvor mange elementer som kan være i hver OR.</param>
        /// <returns>Den nye OR-utleder som dekker til alle element </returns>
        public static string ExpandInClause(string inClause, IEnumerable<long> list, int maxItemsInClause = MaxInClauseDefault)
        {
            return ExpandClause(inClause, list, number => number.ToString(CultureInfo.InvariantCulture), Hjelper.ReturnerListeSomCSV, maxItemsInClause : maxItemsInClause);
        }

        /// <summary>
        /// Ekspanderer inClause til en OR-utleder som matcher alle nevnte elementer.
        /// Utlederen blir forsynt med parenteser.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny OR..()..
        /// </summary>
        /// <param name="inClause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0}), må ikke være null</param>
        /// <param name="list">Liste med elementer som skal evalueres, må ikke være null</param>
        /// <returns>Den nye OR-utleder som dekker til alle element </returns>
        public static string ExpandInClause(string inClause, IEnumerable<DateTime> list)
        {
            // Dates are written as literals in the format
            // DataHelper.DateTime2dbDateTimeStringFormat gives.
            return ExpandClause(inClause, list, DataHelper.DateTime2dbDateTimeStringFormat, Hjelper.ReturnerListeSomCSV);
        }

        /// <summary>
        /// Ekspanderer inClause til en OR-utleder som matcher alle nevnte elementer, og returnerer en query med parameterliste.
        /// Utlederen blir forsynt med parenteser.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny OR..()..
        /// Merk: Denne metoden er beregnet for å holde ClassLoader eller tilsvarende fri å håndtere parameterlister
        ///       selv.
        /// </summary>
        /// <typeparam name="T">The generic type T.</typeparam>
        /// <param name="inClause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0})</param>
        /// <param name="list">Liste med elementer som i parameterlisten (dvs. til TaskUserRights.Commit(..) ) som skal evalueres</param>
        /// <param name="maxItemsInClause">Valgfritt: Hvor mange elementer som kan være i hver OR.</param>
        /// <returns>Den nye OR-utleder som dekker til alle elementer </returns>
        public static QueryWithParameters ExpandInClauseAndParameterList<T>(string inClause, IEnumerable<T> list, string parameterPlaceHolder = null, int maxItemsInClause = MaxInClauseDefault)
        {
            // Create structure used to store query and parameters
            List<System.Data.IDataParameter> dataParameters = new List<System.Data.IDataParameter>();

            // Get the list with indexes
            IEnumerable<(T Item, int Index)> listWithIndexes = GetListWithIndexes(list);

            // Create query
            string query = ExpandClause(inClause, listWithIndexes, 
                element => DataHelper.GetParameterName($"{parameterPlaceHolder ?? "element"}{element.Index}") ?? ""
                , Hjelper.ReturnerListeSomCSV, maxItemsInClause: maxItemsInClause);

            // listWithIndexes is a deferred Select over list, so list is enumerated again here.
            // The list must give the same items in the same order both times, or the parameter
            // names will not line up with the placeholders in the query.
            foreach ((T Item, int Index) element in listWithIndexes)
            {
                // Parameter names take the form placeholder + index. With the default placeholder
                // and three items, the query gets element0, element1 and element2.
                T en = element.Item;
                int i = element.Index;

                // Add parameter
                dataParameters.Add(DataHelper.GetParameter($"{parameterPlaceHolder ?? "element"}{i}", en));
            }

            // Add query and parameterlist to QueryDbStruct.
            return new QueryWithParameters(query, dataParameters);
        }

        /// <summary>
        /// Ekspanderer inClause til en OR-utleder som matcher alle nevnte elementer, og returnerer en query med parametre sendt inn enkeltvis for Dapper.
        /// Utlederen blir forsynt med parenteser.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny OR..()..
        /// Merk: Denne metoden er beregnet for å holde klasser som bruker Dapper fri å håndtere parametere med det dynamiske objektet selv.
        /// </summary>
        /// <typeparam name="T">The generic type T.</typeparam>
        /// <param name="inClause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0}).</param>
        /// <param name="list">Liste med elementer som i parameterlisten (dvs. til Dapper.DynamicParameters().Add(..) ) som skal evalueres.</param>
        /// <param name="parameterPlaceHolder">Den parameter-navnet som skal settes i en SQL query til Dapper som ikke skal være nummerert (dvs. ":element"). Legg merke til kolonet.</param>
        /// <param name="maxItemsInClause">Valgfritt: Hvor mange elementer som kan være i hver OR.</param>
        /// <returns>Den nye OR-utleder som dekker til alle elementer.</returns>
        public static QueryWithParameters ExpandInClauseAndDynamicParameters<T>(string inClause, IEnumerable<T> list, string parameterPlaceHolder = null, int maxItemsInClause = MaxInClauseDefault)
        {
            // Create structure used to store query and parameters
            Dapper.DynamicParameters parameters = new DynamicParameters(); 

            // Get the list with indexes
            IEnumerable<(T Item, int Index)> listWithIndexes = GetListWithIndexes(list);

            // Create query
            string query = ExpandClause(inClause, listWithIndexes, 
                element => parameterPlaceHolder ?? DataHelper.GetParameterName($"element{element.Index}") ?? ""
                , Hjelper.ReturnerListeSomCSV, maxItemsInClause: maxItemsInClause);

            // Parameters are always named element{index}, matching the generated placeholders when
            // no parameterPlaceHolder is given. A supplied placeholder puts that same text in
            // every slot of the clause.
            foreach ((T Item, int Index) element in listWithIndexes)
            {
                // Add parameter
                parameters.Add(name: $"element{element.Index}", value: element.Item);
            }

            // Add query and parameterlist to QueryDbStruct.
            return new QueryWithParameters(query, parameters);
        }

        /// <summary>
        /// Ekspanderer notInClause til en NOT OR-utleder som filtrerer ut alle nevnte elementer.
        /// Utlederen blir forsynt med parenteser.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny NOT OR..()..
        /// </summary>
        /// <typeparam name="T">The generic type T.</typeparam>
        /// <param name="inClause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0}), må ikke være null</param>
        /// <param name="list">Liste med elementer som i parameterlisten (dvs. til TaskUserRights.Commit(..) ) som skal evalueres, må ikke være null</param>
        /// <returns>Den nye OR-utleder som dekker til alle element </returns>
        public static string ExpandNotInClause<T>(string inClause, IEnumerable<T> list)
        {
            // Same type dispatch as ExpandInClause. No chunk size is passed, so the default or the
            // MaxInClause override applies.
            Type genericType = typeof(T);
            if (genericType == typeof(int))
            {
                return ExpandNotInClause(inClause, list as IEnumerable<int>);
            }
            if (genericType == typeof(long))
            {
                return ExpandNotInClause(inClause, list as IEnumerable<long>);
            }
            if (genericType == typeof(DateTime))
            {
                return ExpandNotInClause(inClause, list as IEnumerable<DateTime>);
            }
            if (genericType == typeof(string))
            {
                throw new InvalidOperationException("String type is not supported for not in clause expansion! Maybe use temp tables instead?");
            }
            throw new InvalidOperationException("Type not implemented for not in clause expansion!");
        }

        /// <summary>
        /// Ekspanderer notInClause til en NOT OR-utleder som filtrerer ut alle nevnte elementer.
        /// Utlederen blir forsynt med parenteser.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny NOT OR..()..
        /// </summary>
        /// <param name="notInClause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0}), må ikke være null</param>
        /// <param name="list">Liste med elementer som i parameterlisten (dvs. til TaskUserRights.Commit(..) ) som skal evalueres, må ikke være null</param>
        /// <returns>Den nye OR-utleder som dekker til alle element </returns>
        public static string ExpandNotInClause(string notInClause, IEnumerable<int> list)
        {
            // Groups are joined with AND. Every chunk must exclude the value, so "x NOT IN (a) AND
            // x NOT IN (b)" matches the whole exclusion list.
            return ExpandClause(notInClause, list, number => number.ToString(CultureInfo.InvariantCulture), Hjelper.ReturnerListeSomCSV, "AND");
        }

        /// <summary>
        /// Ekspanderer notInClause til en NOT OR-utleder som filtrerer ut alle nevnte elementer.
        /// Utlederen blir forsynt med parenteser.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny NOT OR..()..
        /// </summary>
        /// <param name="notInClause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0}), må ikke være null</param>
        /// <param name="list">Liste med elementer som i parameterlisten (dvs. til TaskUserRights.Commit(..) ) som skal evalueres, må ikke være null</param>
        /// <returns>Den nye OR-utleder som dekker til alle element </returns>
        public static string ExpandNotInClause(string notInClause, IEnumerable<long> list)
        {
            return ExpandClause(notInClause, list, number => number.ToString(CultureInfo.InvariantCulture), Hjelper.ReturnerListeSomCSV, "AND");
        }

        /// <summary>
        /// Ekspanderer notInClause til en NOT OR-utleder som filtrerer ut alle nevnte elementer.
        /// Utlederen blir forsynt med parenteser.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny NOT OR..()..
        /// </summary>
        /// <param name="notInClause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0}), må ikke være null</param>
        /// <param name="list">Liste med elementer som i parameterlisten (dvs. til TaskUserRights.Commit(..) ) som skal evalueres, må ikke være null</param>
        /// <returns>Den nye OR-utleder som dekker til alle element </returns>
        public static string ExpandNotInClause(string notInClause, IEnumerable<DateTime> list)
        {
            // DateTime values are written through DataHelper.DateTime2dbDateTimeStringFormat, as in
            // the IN variant.
            return ExpandClause(notInClause, list, DataHelper.DateTime2dbDateTimeStringFormat, Hjelper.ReturnerListeSomCSV, "AND");
        }

        /// <summary>
        /// Ekspanderer notInClause til en NOT OR-utleder som filtrerer ut alle nevnte elementer.
        /// Utlederen blir forsynt med parenteser.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny NOT OR..()..
        /// Merk: Denne metoden er beregnet for å holde ClassLoader eller tilsvarende fri å håndtere parameterlister
        ///       selv.
        /// </summary>
        /// <param name="notInClause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0})</param>
        /// <param name="list">Liste med elementer som i parameterlisten (dvs. til TaskUserRights.Commit(..) ) som skal evalueres</param>
        /// <returns>Den nye OR-utleder som dekker til alle elementer </returns>
        public static QueryWithParameters ExpandNotInClauseAndParameterList(string notInClause, IEnumerable<string> list, string parameterPlaceHolder = null, int maxItemsInClause = MaxInClauseDefault)
        {
            // Create structure for holding parameters in this metod to return
            List<System.Data.IDataParameter> parameters = new List<System.Data.IDataParameter>();

            // Get the list with indexes
            IEnumerable<(string Item, int Index)> listWithIndexes = GetListWithIndexes(list);

            // Create query with references to parameters
            string query = ExpandClause(notInClause, listWithIndexes, 
                param => { return parameterPlaceHolder ?? DataHelper.GetParameterName($"element{param.Index}") ?? ""; }, 
                Hjelper.ReturnerListeSomCSV, "AND", maxItemsInClause);

            // Add parameters to structure
            foreach ((string Item, int Index) param in listWithIndexes)
            {
                // Strings are sent as parameters, never as literals, so only this parameterised
                // NOT IN variant accepts them.
                string elementValue = param.Item;
                int i = param.Index;

                // Add parameter
                parameters.Add(DataHelper.GetParameter($"element{i}", elementValue));
            }

            // Add query and parameterlist to QueryDbStruct.
            return new QueryWithParameters(query, parameters);
        }

        /// <summary>
        /// Tar inn en liste med elementer og omgjør de til 
        /// følgende format som kan settes inn i et sql over f.eks.:
        /// 
        /// (1001), (1002), ...
        /// 
        /// Merk at denne kun støtter int, long for øyeblikket - men kan lett utvides til andre typer
        /// 
        /// </summary>
        /// <typeparam name="T">De generiske verdiene, int og long støttes, ellers kastes unntaket InvalidOperationException dersom noe annet.</typeparam>
        /// <param name="list">Listen av int eller long</param>
        /// <returns>En sammensatt streng av dataene i riktig format, eller throws unntaket InvalidOperationException</returns>
        public static string ExpandValuesList<T>(IEnumerable<T> list)
        {
            // Only int and long are allowed, since items go through string.Format with the current
            // culture, with no quoting.
            var supportedTypes = new List<Type>
                {
                    typeof(int),
                    typeof(long),
                };

            // String is checked first so it gets its own message, which suggests temp tables.
            if (typeof(T) == typeof(string))
            {
                throw new InvalidOperationException("String type is not supported for in clause expansion! Maybe use temp tables instead?");
            }
            if (!supportedTypes.Contains(typeof(T)))
            {
                throw new InvalidOperationException("Type not implemented for in clause expansion!");
            }
            // Each item becomes "(n)". Chunks are joined with a comma, the same as the joiner
            // within a chunk, so the result is one flat VALUES list. For example, 1, 2 gives "(1),
            // (2)" at any chunk size.
            return ExpandClause("{0}",
                                list,
                                item => string.Format("({0})", item), Hjelper.ReturnerListeSomCSV, ",");
        }

        #region Helper methods

        /// <summary>
        /// Pairs each item with its zero-based position. The result is lazy and runs Select again
        /// each time it is enumerated.
        /// </summary>
        private static IEnumerable<(T Item, int Index)> GetListWithIndexes<T>(IEnumerable<T> list)
        {
            // Checked here because the lazy Select would otherwise defer the failure until the
            // first enumeration.
            if (list == null)
            {
                throw new ArgumentException("list cannot be null.", nameof(list));
            }

            // Index is the position in the source order, and it becomes the parameter number.
            IEnumerable<(T, int)> listWithIndexes = list.Select((item, index) => (item, index));

            return listWithIndexes;
        }

        /// <summary>
        /// Ekspanderer clause til en OR/AND/, utleder som matcher alle nevnte elementer.
        /// Dersom det er flere enn MaxInClause i en liste, så legges disse til i en ny OR/AND..()..
        /// </summary>
        /// <typeparam name="T">The generic type T.</typeparam>
        /// <param name="clause">Den gitte sql i clausen som skal ekspanderes (må inneholde en {0}), må ikke være null</param>
        /// <param name="list">Liste med elementer som i parameterlisten (dvs. til TaskUserRights.Commit(..) ) som skal evalueres, må ikke være null</param>
        /// <param name="listItemToString">Prosedyren som ekspanderer hvert element</param>
        /// <param name="listItemToCsv">Prosedyren som ekspanderer hver liste med string til en CSV (med riktige paranteser)</param>
        /// <param name="sqlOperator">Kjedingsoperator, enten OR eller AND</param>
        /// <param name="maxItemsInClause">Hvor mange elementer som tillates i en in-clause før den legges til en tilleggs-clause</param>
        /// <param name="tableAlias">(Valgfritt). Alias-navnet brukt til in clausen som skal brukes</param>
        /// <returns>Den nye OR/AND-utleder som dekker til alle elementer</returns>
        private static string ExpandClause<T>(string clause, 
            IEnumerable<T> list, 
            Func<T, string> listItemToString, 
            Func<List<string>, string> listItemToCsv, 
            string sqlOperator = "OR",
            int maxItemsInClause = MaxInClauseDefault,
            string tableAlias = "")
        {
            // The clause is a composite format string. {0} receives the CSV of one chunk, and {1}
            // receives tableAlias plus the chunk number when an alias is set.
            if (string.IsNullOrEmpty(clause))
            {
                throw new ArgumentException("inClause cannot be null or empty.", nameof(clause));
            }
            if (list == null)
            {
                throw new ArgumentException("list cannot be null.", nameof(list));
            }

            // The global override applies only when the caller left the default. An explicit chunk
            // size always wins, even one equal to MaxInClauseDefault.
            if (MaxInClause > 0 && maxItemsInClause == MaxInClauseDefault)
            {
                maxItemsInClause = MaxInClause;
            }

            // For example, 2500 items with a chunk size of 1000 give groups of 1000, 1000 and 500.
            List<List<string>> groupedList = CreateGroupedList(list, maxItemsInClause, listItemToString);
            
            string result;
            // An empty list gives an empty string, not a clause. Callers that splice the result
            // after AND or WHERE must handle that case.
            if (!groupedList.Any())
            {
                result = string.Empty;
            }
            else
            {
                // Create final clause for all items
                StringBuilder buf = new StringBuilder();
                // The first chunk gets no operator in front. Each later chunk is prefixed with "
                // OR " or " AND ".
                bool first = true;
                // counter numbers the chunks from 0, which makes alias names like t0, t1 for
                // tableAlias "t".
                int counter = 0;

                // Loop through all grouped lists
                foreach (List<string> lst in groupedList)
                {
                    // Convert each group to a comma separated string
                    List<string> formatParameters = new List<string> { listItemToCsv(lst) };

                    // Add table name to format parameters if set
                    if (!string.IsNullOrEmpty(tableAlias))
                    {
                        // Only clauses that contain {1} use this value. AppendFormat ignores extra
                        // arguments.
                        formatParameters.Add(tableAlias + counter.ToString());
                    }

                    // Add output for each group
                    if (first)
                    {
                        // A format string with braces other than {0} or {1} throws FormatException
                        // here. Literal braces in the SQL must be doubled.
                        buf.AppendFormat(clause, formatParameters.ToArray());
                        first = false;
                    }
                    else
                    {
                        buf.AppendFormat(" " + sqlOperator + " " + clause, formatParameters.ToArray());
                    }

                    counter++;
                }

                result = buf.ToString();
            }

            return result;
        }

        /// <summary>
        /// Creates a list with the inner list containing a string representation of each item in the original list param called "itemList".
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="itemList">The item list.</param>
        /// <param name="maxItemsPerInClause">The max items per in clause.</param>
        /// <param name="listItemToString">The list item to string.</param>
        /// <returns></returns>
        private static List<List<string>> CreateGroupedList<T>(IEnumerable<T> itemList, int maxItemsPerInClause, Func<T, string> listItemToString)
        {
            // Counts items in the chunk being filled. It is reset to 1 when an overflowing item
            // starts a new chunk.
            int elementsInCurrentIn = 0;
            List<List<string>> result = new List<List<string>>();

            List<string> current = new List<string>();
            // Enumerates the source exactly once.
            foreach (T item in itemList)
            {
                elementsInCurrentIn++;
                // A chunk size of 0 or less makes this test fail for every item after the first
                // chunk, so each item lands in its own group and the first group is empty.
                if (elementsInCurrentIn <= maxItemsPerInClause)
                {
                    current.Add(listItemToString(item));
                }
                else
                {
                    // Store the current and start a new, reusing the memory
                    result.Add(current);
                    // A new list is needed because the filled one is now owned by result.
                    current = new List<string>();
                    
                    // Don't forget to reset the count....
                    elementsInCurrentIn = 1;
                    // The item that overflowed becomes the first item of the new chunk, so no item
                    // is lost.
                    current.Add(listItemToString(item));
                }
            }
            // Add the final until flushed
            if (current.Count > 0)
            {
                // Skipped for empty input, so an empty source gives no groups at all.
                result.Add(current);
            }

            return result;
        }
        #endregion
    }
}
