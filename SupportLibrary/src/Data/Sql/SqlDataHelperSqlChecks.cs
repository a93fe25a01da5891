/*
 * Flags SQL command text that may contain inlined string literals. It strips known-harmless quoted
 * forms and returns the original text if a single quote still remains. A one-shot bypass flag, a
 * list of exempt text markers and a static set of already-seen stripped texts all return null
 * instead. The bypass flag and the set are static, so they are shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SupportLibrary.Data.Sql
{
    public class SqlDataHelperSqlChecks
    {
                /// <summary>
                /// A stripped query text found in this set counts as already reviewed and is not
                /// reported.
                /// </summary>
                private static readonly HashSet<string> AlreadyParsedDangerousQueries = new HashSet<string> ();

        //Some queries are "dangerous". That is they are executed with a string that MIGHT contain malicious content
        public static bool BypassInjectionAnalysisForNextQuery = false;
        /// <summary>
        /// Writes to standard output only; the query itself is not blocked or changed.
        /// </summary>
        public static void ConsoleLogQueryIfPotentiallyDangerous ( string commandText ) {
            if ( GetQueryIfPotentiallyDangerous ( commandText ) == null ) return;
            Console.WriteLine ( "Warning: DANGEROUS QUERY - '" + commandText + "'" );
        }

        public static string GetQueryIfPotentiallyDangerous ( string commandText ) {

            if ( BypassInjectionAnalysisForNextQuery ) {
                // The flag clears itself, so one assignment exempts exactly the next checked
                // query.
                BypassInjectionAnalysisForNextQuery = false;
                return null;
            }

            if ( QueryTextMatchesThingsWeDontCheck ( commandText ) ) {
                return null;
            }
            // commandText is dereferenced before this, so null input throws.
            string parsedOutQueryText = GetCommandTextWithReplacedItems ( commandText.Trim () );

            // Example: "WHERE n = ''" loses its '' and has no quote left, so it returns null;
            // "WHERE n = 'x'" keeps its quotes and is returned.
            if ( !parsedOutQueryText.Contains ( "'" ) ) {
                return null;
            }

            if ( AlreadyParsedDangerousQueries.Contains ( parsedOutQueryText ) ) {
                return null;
            }
            return commandText;
        }

        private static bool QueryTextMatchesThingsWeDontCheck ( string originalText ) {
            if ( originalText.Contains ( "/*Requested data must overlap with positions intervals*/" ) ) {
                return true;
            }
            if ( originalText.StartsWith ( "SELECT ordinal_position" ) ) {
                return true;
            }
            if ( originalText.Contains ( "--join by stempling type and we only need kort nr startindex and length within inndata_linje" ) ) {
                return true;
            }
            if ( originalText.Contains ( "'A' pfelt1_nr" ) ) {
                return true;
            }
            if ( originalText.Contains ( "as event_type_translation" ) ) {
                return true;
            }
            if ( originalText.Contains ( "--just working with temp table here" ) ) {
                return true;
            }
            return false;
        }

        private static string GetCommandTextWithReplacedItems ( string originalText ) {
            // Removes quoted timestamps such as '2000-01-01 12:00:00.000'. The time part is
            // required, so a bare date literal is not removed and still counts as a quote.
            string cleanedText = Regex.Replace ( originalText, @"'(([0-9]\d{3}-(0[1-9]|1[0-2])-(0[1-9]|[12]\d|3[01]))( [0-9:]*.[0-9]*)( [0-9:]*.[0-9]*)*)'", "" );
            // Empty literals are removed first, then the ' ', '%' and ', ' literals, each by exact
            // text.
            cleanedText = Regex.Replace ( cleanedText, @"''", "" );
            cleanedText = Regex.Replace ( cleanedText, @"' '", "" );
            cleanedText = Regex.Replace ( cleanedText, @"'%'", "" );
            cleanedText = Regex.Replace ( cleanedText, @"', '", "" );
            return cleanedText;
        }
    }
}
