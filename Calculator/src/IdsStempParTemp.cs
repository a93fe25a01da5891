/*
 * Collects result rows and gives them back sorted, filtered by job number, or summed. Every query
 * builds a new list or value from the current rows, so callers can change the returned lists
 * without touching the collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Calculator
{
    [Serializable]
    public class IdsStempParTemp : IEnumerable<IdsStempParTempRad>
    {
        private readonly List<IdsStempParTempRad> _tableRows = new List<IdsStempParTempRad>();

        public void Add(IdsStempParTempRad rad)
        {
            _tableRows.Add(rad);
        }

        public void Remove(IdsStempParTempRad rad)
        {
            // Removes the first row that is the same instance, because IdsStempParTempRad does not
            // override Equals.
            _tableRows.Remove(rad);
        }

        /// <summary>
        /// OrderBy keeps insertion order for rows that share a SoneNr.
        /// </summary>
        public List<IdsStempParTempRad> GetAllRowsOrderedByZone()
        {
            return (from rows in _tableRows
                    orderby rows.SoneNr
                    select rows).ToList();
        }

        public List<IdsStempParTempRad> GetAllRowsOrderedByJobCategoryZone()
        {
            return (from rows in _tableRows
                    orderby rows.JobbNr, rows.KategoriNr, rows.SoneNr
                    select rows).ToList();
        }

        /// <summary>
        /// Henter opp linjene fra IdsStempParTemp basert på tilhørighet til monstret eller tidsørefsbasert
        /// </summary>
        /// <param name="monstprod">0= Monstringsdata / -1 = tidsørefsdata</param>
        /// <returns></returns>
        public List<IdsStempParTempRad> GetAllRowsForJobType(int monstprod)
        {
            // 0 selects the rows with JobbNr 0, 1 the positive ones and −1 the negative ones. Any
            // other value returns all rows, each time sorted by SoneNr.
            switch (monstprod)
            {
                case 0:
                    return (from rows in _tableRows
                            where rows.JobbNr == 0
                            orderby rows.SoneNr
                            select rows).ToList();
                case 1:
                    return (from rows in _tableRows
                            where rows.JobbNr > 0
                            orderby rows.SoneNr
                            select rows).ToList();
                case -1:
                    // Prod-data av typen ditt/fravær, job negativ, dvs. jobbnr =  -1
                    return (from rows in _tableRows
                            where rows.JobbNr < 0
                            orderby rows.SoneNr
                            select rows).ToList();
                default:
                    return (from rows in _tableRows
                            orderby rows.SoneNr
                            select rows).ToList();
            }
        }

        public double SumResultat
        {
            get
            {
                return (from rows in _tableRows
                        select rows.Resultat).Sum();
            }
        }

        /// <summary>
        /// Counts only rows with JobbNr 0 and KategoriNr from 1 to 29. An empty collection sums to
        /// 0.
        /// </summary>
        public int SumResultatMinMonst
        {
            get
            {
                return (from rows in _tableRows
                        where rows.JobbNr == 0 && rows.KategoriNr < 30 && rows.KategoriNr > 0
                        select rows.ResultatMin).Sum();
            }
        }

        public int SumFleksGrunnlag
        {
            get
            {
                return (from rows in _tableRows
                        select rows.FleksGrunnlag).Sum();
            }
        }

        public int SumJukseNorm
        {
            get
            {
                return (from rows in _tableRows
                        select rows.JukseNorm).Sum();
            }
        }

        #region IEnumerable<IdsStempParTempRad> Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<IdsStempParTempRad> GetEnumerator()
        {
            return _tableRows.GetEnumerator();
        }

        #endregion
    }
}
