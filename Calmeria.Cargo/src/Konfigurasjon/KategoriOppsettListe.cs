/*
 * Dictionary of category setups keyed by int, whose ToString joins the category numbers with
 * commas.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// Holder liste med kategori oppsett cargo.
	/// </summary>
    [Serializable]
    public class KategoriOppsettListe : AbstractStatusChangingIdAndCargoDictionary<int, KategoriOppsettCargo>
    {
        public override string ToString()
        {
            string retVal = "";

            int max = Count;
            int i = 1;

            foreach (KeyValuePair<int, KategoriOppsettCargo>  kategori in _dictionary)
            {
                KategoriOppsettCargo kategoriCargo = kategori.Value;
                retVal += kategoriCargo.KategoriNr.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // Adds a comma after every item except the last, so numbers 3 and 7 give "3,7". An
                // empty dictionary gives "".
                if (i < max) retVal += ",";

                i++;
            }
            return retVal;
        }
    }
}
