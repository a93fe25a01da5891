/*
 * Holds idsStempParTempRad rows in insertion order and hands them out as new sorted or filtered
 * lists, along with sums over single fields. OrderBy is stable, so rows with equal keys keep the
 * order they were added in. The returned lists are new, but they hold the same row objects, so
 * changing a row through one changes it here too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.Beregning
{
    [Serializable]
    public class idsStempParTemp : IEnumerable<idsStempParTempRad>
    {
        private readonly List<idsStempParTempRad> tableRows;

        public idsStempParTemp()
        {
            tableRows = new List<idsStempParTempRad>();
        }

        public void Add(idsStempParTempRad rad)
        {
            tableRows.Add(rad);
        }

        /// <summary>
        /// Removes only the first row equal to rad, and does nothing if there is none.
        /// </summary>
        public void Remove(idsStempParTempRad rad)
        {
            tableRows.Remove(rad);
        }

        public List<idsStempParTempRad> GetAllRowsOrderedByZone()
        {
            return tableRows.OrderBy(x => x.SoneNr).ToList();
        }

        public List<idsStempParTempRad> GetAllRowsOrderedByJobCategoryZone()
        {
            return tableRows.OrderBy(x => x.JobbNr).ThenBy(x => x.KategoriNr).ThenBy(x => x.SoneNr).ToList();
        }

        /// <summary>
        /// Any monstprod other than 0, 1 or -1 returns every row, sorted by SoneNr like the
        /// filtered cases.
        /// </summary>
        public List<idsStempParTempRad> GetAllRowsForJobType(int monstprod)
        {
            switch (monstprod)
            {
                case 0: // Hvis man ønsker alle månedsrader
                    {
                        return tableRows.FindAll(x => x.JobbNr == 0).OrderBy(x => x.SoneNr).ToList();
                    }
                case 1: // Hvis man kun ønsker produksjonsrader (positive jobnr.)
                    {
                        return tableRows.FindAll(x => x.JobbNr > 0).OrderBy(x => x.SoneNr).ToList();
                    }
                case -1: // Hvis man kun ønsker postive summeringsrader (negative jobnr.)
                    {
                        return tableRows.FindAll(x => x.JobbNr < 0).OrderBy(x => x.SoneNr).ToList();
                    }
                default:
                    {
                        return tableRows.OrderBy(x => x.SoneNr).ToList();
                    }
            }
        }

        public double SumResultat { get { return tableRows.Select(x => x.Resultat).Sum(); } }
        /// <summary>
        /// Only rows with JobbNr 0 and KategoriNr from 1 to 29 are summed. Every sum here gives 0
        /// on an empty list.
        /// </summary>
        public int SumResultatMinMonst { get { return tableRows.FindAll(x => x.JobbNr == 0 && x.KategoriNr < 30 && x.KategoriNr > 0).Select(x => x.ResultatMin).Sum(); } }
        public int SumFleksGrunnlag { get { return tableRows.Select(x => x.FleksGrunnlag).Sum(); } }
        public int SumJukseNorm { get { return tableRows.Select(x => x.JukseNorm).Sum(); } }

        #region Interface-implementations

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<idsStempParTempRad> GetEnumerator()
        {
            return this.tableRows.GetEnumerator();
        }

        #endregion

    }
}
