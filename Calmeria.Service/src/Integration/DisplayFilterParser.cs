/*
 * Decides whether a string passes a filter text made of in(...) and ex(...) clauses, each holding
 * comma-separated exact values or prefixes ending in *.
 */
using System.Text.RegularExpressions;

namespace Calmeria.Service.Integration
{
    public class DisplayFilterParser
    {
        private readonly string filter;

        public DisplayFilterParser(string filter)
        {
            this.filter = filter;
        }

        public bool Matches(string input)
        {
            // Input passes only if some in clause matches and no ex clause does. With
            // "in(12*),ex(123)", "124" passes and "123" fails, and an empty filter passes nothing.
            var mc = Regex.Matches(filter, @"(?<type>in|ex)\((?<queries>.+?)\),?");
            var p = false;
            var e = false;
            foreach (Match m in mc)
            {
                var type = m.Groups["type"].Value;
                // Queries are not trimmed, so a space after a comma becomes part of the value.
                var queries = m.Groups["queries"].Value.Split(',');
                if (IsMatch(input, queries))
                    if (type == "in")
                        p = true;
                    else
                        e = true;
            }
            return p && !e;
        }

        private bool IsMatch(string input, string[] queries)
        {
            var p = false;
            foreach (var q in queries)
            {
                // Only the text before the first * is used as a prefix; anything after it is
                // ignored.
                var star = q.IndexOf('*');
                if (star != -1)
                {
                    var q2 = q.Substring(0, star);
                    if (input.StartsWith(q2))
                    {
                        p = true;
                        break;
                    }
                }
                else
                {
                    if (input == q)
                    {
                        p = true;
                        break;
                    }
                }
            }
            return p;
        }
    }
}
