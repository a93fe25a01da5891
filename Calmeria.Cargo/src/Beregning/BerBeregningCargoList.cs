/*
 * Keeps an ordered list of BerBeregningCargo rows, each a time span from FraKlokke to TilKlokke
 * with zone flags. Callers split a row at a time, mark flags over index ranges, write stamp
 * details and total single fields. A split shortens the row that covers the time so it ends there
 * and inserts a copy after it, running from the time to the old end. SoneNr is then renumbered on
 * the rows after the copy. The marking methods take indices that reflect earlier splits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Calmeria.Cargo.Beregning
{
    [Serializable]
    public class BerBeregningCargoList : IEnumerable<BerBeregningCargo>
    {
        #region Fields

        /// <summary>
        /// Rows in calculation order. A split inserts at index + 1, so every later row moves one
        /// place and indices held from before the split no longer point to the same rows.
        /// </summary>
        private readonly List<BerBeregningCargo> tableRows;

        #endregion

        #region Constructors

        public BerBeregningCargoList()
        {
            this.tableRows = new List<BerBeregningCargo>();
        }

        #endregion

        #region Interface-implementations

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<BerBeregningCargo> GetEnumerator()
        {
            return this.tableRows.GetEnumerator();
        }

        #endregion

        public void Add(BerBeregningCargo cargo)
        {
            this.tableRows.Add(cargo);
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so changes made through it change this
        /// collection.
        /// </summary>
        public List<BerBeregningCargo> GetAllRows()
        {
            return tableRows;
        }

        private int FindRow(DateTime fraKlokke)
        {
            return tableRows.FindIndex(i => i.FraKlokke == fraKlokke);
        }

        private int FindRowForEndTime(DateTime tilKlokke)
        {
            return tableRows.FindIndex(i => i.TilKlokke == tilKlokke);
        }

        /// <summary>
        /// Strict bounds: a minute equal to a row's FraMinutter or TilMinutter matches nothing, so
        /// -1 comes back unless the minute lies inside a row.
        /// </summary>
        public int FindRowToSplit(int minuteOfDay)
        {
            return tableRows.FindIndex(i => i.FraMinutter < minuteOfDay && i.TilMinutter > minuteOfDay);
        }

        // Reelt gjelder disse to funksjonene kun for registrering av ferdigmeldte tidskoder
        public int FindRowToSplit(DateTime timeOfDay)
        {
            return tableRows.FindIndex(i => i.FraKlokke < timeOfDay && i.TilKlokke > timeOfDay);
        }

        /// <summary>
        /// Splits the row that strictly contains registrationTime and returns the index of the new
        /// second half, or -1 with nyRadLaget false when no row contains it. Example: one row
        /// 08:00–12:00 at 10:00 gives 08:00–10:00 at index 0, a new 10:00–12:00 row at index 1 with
        /// SoneNr one higher, and the result 1.
        /// </summary>
        public int SplitRowDueToRegistration(DateTime registrationTime, ref bool nyRadLaget)
        {
            nyRadLaget = false;
            var index = FindRowToSplit(registrationTime);
            if (index > -1)
            {
                var tableRow = new BerBeregningCargo(
                    this.tableRows[index].BeregningsDato, this.tableRows[index].SkjemaNr, registrationTime,
                    this.tableRows[index].TilKlokke, 0, this.tableRows[index].SluttDag, this.tableRows[index].SoneNr + 1,
                    this.tableRows[index].BerTidsTypeNr, this.tableRows[index].KategoriNr, this.tableRows[index].FravaerSone,
                    this.tableRows[index].ForEtterFravaerSone, this.tableRows[index].NormOverTil, this.tableRows[index].FleksSoneLor,
                    this.tableRows[index].Kjernetid, this.tableRows[index].PauseSone, this.tableRows[index].MertidSone);
                this.tableRows[index].TilKlokke = registrationTime;
                this.tableRows.Insert(index + 1, tableRow);
                OppdaterSoneNr(index);
                nyRadLaget = true;
            }

            return nyRadLaget ? index + 1 : index;
        }

        /// <summary>
        /// Adds one to SoneNr on each row after the newly inserted one, found by IndexOf.
        /// Consecutive numbers stay consecutive: splitting row 2 with SoneNr 5 gives the new row 6,
        /// and the old row 3 moves from 6 to 7.
        /// </summary>
        private void OppdaterSoneNr(int radNr)
        {
            this.tableRows.ForEach(x => { if (this.tableRows.IndexOf(x) > radNr + 1) x.SoneNr++; });
        }

        /// <summary>
        /// A row that starts at tid, or ends at it when sluttMarkering is set, is returned
        /// unchanged. Otherwise the covering row is split, and nyRadSoneNr is written only in that
        /// case. After a split a start mark returns the new row beginning at tid. An end mark
        /// returns the shortened row ending at tid. Example: 08:00–12:00 split at 10:00 gives 1 for
        /// a start mark and 0 for an end mark.
        /// </summary>
        public int FindOrSplitRow(DateTime tid, int dagNr, bool sluttMarkering, ref bool nyradLaget, ref int nyRadSoneNr)
        {
            nyradLaget = false;
            int index = -1;
            index = sluttMarkering ? FindRowForEndTime(tid) : FindRow(tid);
            if (index == -1)
            {
                // Inclusive bounds here, unlike FindRowToSplit. If no row covers the time, -1 is
                // returned and no row is split.
                index = tableRows.FindIndex(i => i.FraKlokke <= tid && i.TilKlokke >= tid);
                if (index == -1)
                {
                    // No row covers the time (or the list is empty), so there is nothing to split.
                    return index;
                }

                nyRadSoneNr = tableRows[index].SoneNr + 1;
                var tableRow = new BerBeregningCargo(
                    this.tableRows[index].BeregningsDato, this.tableRows[index].SkjemaNr,
                    tid, this.tableRows[index].TilKlokke, dagNr, this.tableRows[index].SluttDag, nyRadSoneNr,
                    this.tableRows[index].BerTidsTypeNr, this.tableRows[index].KategoriNr, this.tableRows[index].FravaerSone,
                    this.tableRows[index].ForEtterFravaerSone, this.tableRows[index].NormOverTil, this.tableRows[index].FleksSoneLor,
                    this.tableRows[index].Kjernetid, this.tableRows[index].PauseSone, this.tableRows[index].MertidSone);
                this.tableRows[index].TilKlokke = tid;
                // The first half now ends on dagNr. The new row got dagNr as its fifth constructor
                // argument and the old SluttDag.
                this.tableRows[index].SluttDag = dagNr;
                tableRows.Insert(index + 1, tableRow);
                nyradLaget = true; // Markerer at det ble laget en ny rad
                OppdaterSoneNr(index);
            }

            return nyradLaget ? !sluttMarkering ? index + 1 : index : index;
        }

        /// <summary>
        /// Sets rows before the first absence row to -1 and rows after the last one to 2. Nothing
        /// is changed when there is no absence row.
        /// </summary>
        public void MarkAbsenceZoneBeforeAndAfter()
        {
            // Rows between the first and last absence rows keep their value even when they are not
            // absence rows.
            var firstAbsenceZoneRow = tableRows.FindIndex(i => i.FravaerSone == 1);
            var lastAbsenceZoneRow = tableRows.FindLastIndex(i => i.FravaerSone == 1);

            if (firstAbsenceZoneRow > -1)
            {
                tableRows.ForEach(tr =>
                {
                    if (tableRows.IndexOf(tr) < firstAbsenceZoneRow)
                        tr.ForEtterFravaerSone = -1;

                    if (tableRows.IndexOf(tr) > lastAbsenceZoneRow)
                        tr.ForEtterFravaerSone = 2;
                });
            }
        }


        /// <summary>
        /// Marks rows fraRad through tilRad inclusive. A negative bound changes nothing, and fraRad
        /// above tilRad matches no row.
        /// </summary>
        public void MerkPauseSone(int fraRad, int tilRad)
        {
            if (fraRad > -1 && tilRad > -1)
                tableRows.ForEach(tr => { if (tableRows.IndexOf(tr) >= fraRad && tableRows.IndexOf(tr) <= tilRad) tr.PauseSone = 1; });
        }

        /// <summary>
        /// Same range rule as MerkPauseSone, and OpprKjernetid is set along with Kjernetid.
        /// </summary>
        public void MerkKjernetidSone(int fraRad, int tilRad)
        {
            if (fraRad > -1 && tilRad > -1)
                tableRows.ForEach(tr =>
                {
                    if (tableRows.IndexOf(tr) >= fraRad && tableRows.IndexOf(tr) <= tilRad)
                    {
                        tr.Kjernetid = 1;
                        tr.OpprKjernetid = 1;
                    }
                });
        }

        public void MerkMertidSone(int fraRad, int tilRad)
        {
            if (fraRad > -1 && tilRad > -1)
                tableRows.ForEach(tr => { if (tableRows.IndexOf(tr) >= fraRad && tableRows.IndexOf(tr) <= tilRad) tr.MertidSone = 1; });
        }

        /// <summary>
        /// Writes to every row from fraRad to the end, and a negative fraRad covers all rows.
        /// FravKategoriNr becomes 0 when the absence code number is 1, and otherwise takes the
        /// code's category.
        /// </summary>
        public void SettStempDetaljer(int fraRad, int stempKode, int oNorm, int oFleks, FravaerskodeCargo frav, int oOt,
           int fravTrekkKategori, int begrensetFravaer, int utenPause, int erstattTillegg, int oTill, int oProd)
        {
            tableRows.ForEach(tr =>
            {
                if (tableRows.IndexOf(tr) >= fraRad)
                {
                    tr.StempKode = stempKode;
                    tr.ONorm = oNorm;
                    tr.OFleks = oFleks;
                    tr.FravKategoriNr = frav.FravaerskodeNr == 1 ? 0 : frav.KategoriNr;
                    tr.FravTrekkKategoriNr = fravTrekkKategori;
                    tr.OOt = oOt;
                    tr.BegrensetFravaer = begrensetFravaer;
                    tr.FravUtenPause = utenPause;
                    tr.ErstattTillegg = erstattTillegg;
                    tr.OTill = oTill;
                    tr.OProd = oProd;
                    // These fields are zeroed again, while FravUtenPause and OProd keep the values
                    // just written.
                    if (tr.PauseSone == 1 && stempKode > 1 && frav.KunIKtid == 1) // Flytter minutter i pausesonen
                    {
                        tr.StempKode = 0;
                        tr.ONorm = 0;
                        tr.OFleks = 0;
                        tr.FravKategoriNr = 0;
                        tr.FravTrekkKategoriNr = 0;
                        tr.OOt = 0;
                        tr.BegrensetFravaer = 0;
                        tr.ErstattTillegg = 0;
                        tr.OTill = 0;
                    }
                }
            });
        }

        /// <summary>
        /// Each GetSum method adds one int field over all rows and gives 0 for an empty list.
        /// </summary>
        public int GetSumFravMinutter()
        {
            int sum = 0;
            tableRows.ForEach(tr => { sum += tr.Frav; });
            return sum;
        }

        public int GetSumNormMinutter()
        {
            int sum = 0;
            tableRows.ForEach(tr => { sum += tr.ReelNorm; });
            return sum;
        }

        public int GetSumTidMinutter()
        {
            int sum = 0;
            tableRows.ForEach(tr => { sum += tr.SumTid; });
            return sum;
        }

        public int GetSumBegrFrav()
        {
            int sum = 0;
            tableRows.ForEach(tr => { sum += tr.BegrensetFravaer; });
            return sum;
        }

        public int GetSumFravbegrensning()
        {
            int sum = 0;
            tableRows.ForEach(tr => { sum += tr.FravBegrensning; });
            return sum;
        }

        public int GetSumFravUNorm()
        {
            int sum = 0;
            tableRows.ForEach(tr => { sum += tr.FravUtenNormaltid; });
            return sum;
        }

        public int GetSumFravMNorm()
        {
            int sum = 0;
            tableRows.ForEach(tr => { sum += tr.FravMedNormaltid; });
            return sum;
        }

        public int GetSumSkoftMinutter()
        {
            int sum = 0;
            tableRows.ForEach(tr => { sum += tr.SkoftFravaer; });
            return sum;
        }

    }
}
