/*
 * Int-keyed collection of result corrections, with a factory that numbers entries from 1 in list
 * order; an empty list gives an empty collection.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
	public class ResultatKorreksjonListe : AbstractStatusChangingIdAndCargoDictionary<int, ResultatkorreksjonCargo>
	{
		public static ResultatKorreksjonListe FromEntries(List<ResultatkorreksjonCargo> entries)
		{
			var output = new ResultatKorreksjonListe();

			var id = 1;
			foreach (var entrie in entries)
			{
				output.Add(id, entrie);
				id++;
			}

			return output;
		}
	}
}
