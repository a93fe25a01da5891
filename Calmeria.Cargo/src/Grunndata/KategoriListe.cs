/*
 * Collects category cargos keyed by int in a status-tracking dictionary. It offers three views
 * over them: a comma-separated string of numbers, a number-to-name list, and a list sorted by
 * category number.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;
using System.Globalization;
using System.Linq;

namespace Calmeria.Cargo.Grunndata {
    [Serializable()]
    public class KategoriListe : AbstractStatusChangingIdAndCargoDictionary<Int32, KategoriCargo> {
        /// <summary>
        /// Joins the numbers in enumeration order, with commas between them but not after the last.
        /// For KategoriNr values 3, 7 and 12 it returns "3,7,12"; for one entry it returns just
        /// "3"; for an empty list it returns "".
        /// </summary>
        public override string ToString() {
            string kategoriNumreString = "";
            int antall = base.Count;
            int counter = 1;

            foreach (KategoriCargo kategoriCargo in (from de in this select de.Value)) {
                kategoriNumreString += kategoriCargo.KategoriNr.ToString(CultureInfo.InvariantCulture);
                // counter starts at 1, so it is below antall for every entry except the last.
                if (counter < antall) {
                    kategoriNumreString += ",";
                }
                counter++;
            }
            return kategoriNumreString;
        }

        /// <summary>
        /// Each category's number becomes the id and its name the text, in enumeration order.
        /// </summary>
        public IdOgStrengListe NrOgNavnListe() {
            IdOgStrengListe list = new IdOgStrengListe();
            foreach (KategoriCargo kategori in from de in this select de.Value) {
                list.Add(kategori.KategoriNr, kategori.KategoriNavn);
            }
            return list;
        }

        /// <summary>
        /// Copies the values into a new list before sorting, so the dictionary's own order is left
        /// alone. The sort is ascending by KategoriNr.
        /// </summary>
        public List<KategoriCargo> SortedListOnIDOfKategoriCargos() {
            List<KategoriCargo> list = _dictionary.Values.ToList();
            list.Sort((cargo1, cargo2) => cargo1.KategoriNr.CompareTo(cargo2.KategoriNr));
            return list;
        }
    }
}
