/*
 * Turns a list of long ids into a parenthesised SQL value list, split into groups of at most 1000
 * joined with or.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Calmeria.Cargo {
	[Serializable]
	public class AnsattNrListe {

		private readonly List<long> _ansattNrList;

		/// <summary>
		/// Stores the caller's list itself rather than a copy, so later changes to that list show
		/// up in the output.
		/// </summary>
		public AnsattNrListe(List<long> ansattNrList) { _ansattNrList = ansattNrList; }

		public List<long> AnsattNrList { get { return _ansattNrList; } }

		private static string ToSQLString(List<long> ansattNrList) {
			return "(" + string.Join(",", ansattNrList) + ")";
		}

		/// <summary>
		/// Returns a SQL "or" statement = if there are more then 1000 items in the collection
		/// </summary>
		/// <returns></returns>
		public string GetStringToSql() {
			// An empty list gives (null) instead of empty parentheses.
			if (_ansattNrList.Count == 0) {
				return "(null)";
			}
			StringBuilder strIn = new StringBuilder();
			int iStart = 0;
			do {
				if (strIn.Length > 0) {
					strIn.Append(" or ");
				}
				// iStop is a count, not an index. With 2500 items the passes take 1000, 1000 and
				// 500 items, giving ((...) or (...) or (...)).
				int iStop = Math.Min(iStart + 1000, _ansattNrList.Count) - iStart;
				strIn.Append(ToSQLString(_ansattNrList.GetRange(iStart, iStop)));
				iStart += 1000;
			} while (iStart < _ansattNrList.Count);
			var inStr = strIn.ToString();
			if (inStr.Contains("or")) {
				inStr = "(" + inStr + ")";
			}
			return inStr;
		}
	}
}
