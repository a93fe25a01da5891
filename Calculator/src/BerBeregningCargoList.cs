/*
 * Keeps the time zones of one calculation day as an ordered list of BerBeregningCargo rows.
 * Registration times split zones in two: the earlier part keeps the old start, the new row
 * inherits the zone flags, and the SoneNr values of later rows are pushed up by one. The row
 * indices returned by the split methods are then used as inclusive ranges to mark pause, core-time
 * and extra-time zones. SettStempDetaljer writes stamp values from a given row to the end of the
 * list. The summing methods then add up each row's derived minutes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Calculator
{
	[Serializable]
	public class BerBeregningCargoList : IEnumerable<BerBeregningCargo>
	{
		/// <summary>
		/// Rows are kept in time order and are changed in place. Every lookup returns the first
		/// matching index, or -1.
		/// </summary>
		private readonly List<BerBeregningCargo> _tableRows = new List<BerBeregningCargo>();

		public void  Add(BerBeregningCargo cargo)
		{
			_tableRows.Add(cargo);
		}

		/// <summary>
		/// Returns the internal list itself, so a caller that adds, removes or edits rows changes
		/// this collection.
		/// </summary>
		public List<BerBeregningCargo> GetAllRows()
		{
			return _tableRows;
		}




		private int FindRow(DateTime fraKlokke)
		{
			return _tableRows.FindIndex(i => i.FraKlokke == fraKlokke);
		}

		private int FindRowForEndTime(DateTime tilKlokke)
		{
			return _tableRows.FindIndex(i => i.TilKlokke == tilKlokke);
		}

		// søker etter tidssonene som har måtidspunktet mellom sonens til og fra, det vil si modulærtiden ligger midt i sonen
		public int FindRowToSplit(int minuteOfDay)
		{
			// Both bounds are strict, so a minute on a zone edge matches nothing. Example: for a
			// zone from 480 to 600, minute 480 returns -1.
			return _tableRows.FindIndex(i => i.FraMinutter < minuteOfDay && i.TilMinutter > minuteOfDay);
		}

		public int FindRowToSplit(DateTime timeOfDay)
		{
			return _tableRows.FindIndex(i => i.FraKlokke < timeOfDay && i.TilKlokke > timeOfDay);
		}

		/// <summary>
		/// Example: the row at index 2 runs from 08:00 to 12:00 and the registration is at
		/// 09:15:40. Row 2 becomes 08:00–09:15, a new row 3 runs 09:15–12:00, and the method
		/// returns 3. When no zone strictly contains the time, it returns -1 and newRowAdded stays
		/// false.
		/// </summary>
		public int SplitRowDueToRegistration(DateTime registrationTime, ref bool newRowAdded)
		{
			newRowAdded = false;
			// Drops seconds and fractions so the split falls on a whole minute.
			var regTime = registrationTime.Date + new TimeSpan(registrationTime.Hour, registrationTime.Minute, 0);
			var rowToSplit = FindRowToSplit(regTime);
			if(rowToSplit > -1)
			{
				// The new row is built through the constructor with StartDag 0, so its stamp
				// fields start at 0 and only the zone flags are carried over.
				var newRow = new BerBeregningCargo(_tableRows[rowToSplit].BeregningsDato, _tableRows[rowToSplit].SkjemaNr, regTime, _tableRows[rowToSplit].TilKlokke, 0, 
				                                   _tableRows[rowToSplit].SluttDag, _tableRows[rowToSplit].SoneNr+1, _tableRows[rowToSplit].BerTidsTypeNr, _tableRows[rowToSplit].KategoriNr, 
				                                   _tableRows[rowToSplit].FravaerSone, _tableRows[rowToSplit].ForEtterFravaerSone, _tableRows[rowToSplit].NormOverTil, _tableRows[rowToSplit].FleksSoneLor,
				                                   _tableRows[rowToSplit].Kjernetid, _tableRows[rowToSplit].PauseSone, _tableRows[rowToSplit].MertidSone);
				
				_tableRows[rowToSplit].TilKlokke = regTime;
				_tableRows.Insert(rowToSplit + 1, newRow);
				// Renumbers the rows after the new one, because the new row has taken the old
				// row's SoneNr plus one.
				OppdaterSoneNr(rowToSplit);
				newRowAdded = true;
			}
			if (newRowAdded)
				return rowToSplit + 1;
			else
				return rowToSplit;
		}

		private void OppdaterSoneNr(int radNr)
		{
			// Only rows whose index is above radNr + 1 are incremented. Example: SoneNr 1, 2, 3
			// with a split at index 1 gives the new row 3 and moves the old third row to 4.
			_tableRows.ForEach(x => { if (_tableRows.IndexOf(x) > radNr + 1) { x.SoneNr++; } } );
		}

		/// <summary>
		/// Looks first for a row that starts at tid, or ends at tid when sluttMarkering is set.
		/// Failing that, it splits the first zone whose bounds include tid. After a split, an end
		/// marker gets the earlier half, which ends at tid, and a start marker gets the new row,
		/// which starts at tid. nyRadSoneNr is written only when a split happens.
		/// </summary>
		public int FindOrSplitRow(DateTime tid, int dagNr, bool sluttMarkering, ref bool nyradLaget, ref int nyRadSoneNr)
		{
			nyradLaget = false;
			var lineNo = sluttMarkering ? FindRowForEndTime(tid) : FindRow(tid);
			if (lineNo == -1)
			{
				// Fant ingen eksakt treff på tidspunkt. Må dele raden opp i to.
				lineNo = _tableRows.FindIndex(i => i.FraKlokke <= tid && i.TilKlokke >= tid);

				if (lineNo == -1)
					return lineNo;	//Ingen sone inneholder tidspunktet, så ingen rad deles.

				// Sletter tidspunkt i forrige rad
				nyRadSoneNr =  _tableRows[lineNo].SoneNr + 1;
				var nyRad = new BerBeregningCargo(_tableRows[lineNo].BeregningsDato, _tableRows[lineNo].SkjemaNr, tid, _tableRows[lineNo].TilKlokke, dagNr,
				                                  _tableRows[lineNo].SluttDag, nyRadSoneNr, _tableRows[lineNo].BerTidsTypeNr, _tableRows[lineNo].KategoriNr, _tableRows[lineNo].FravaerSone,
				                                  _tableRows[lineNo].ForEtterFravaerSone, _tableRows[lineNo].NormOverTil, _tableRows[lineNo].FleksSoneLor, _tableRows[lineNo].Kjernetid, 
				                                  _tableRows[lineNo].PauseSone, _tableRows[lineNo].MertidSone);
				_tableRows[lineNo].TilKlokke = tid;
				// The earlier half now ends on day dagNr, and the new row starts on the same day.
				_tableRows[lineNo].SluttDag = dagNr;
				_tableRows.Insert(lineNo + 1, nyRad);
				nyradLaget = true;
				OppdaterSoneNr(lineNo);
				
			}
			if (nyradLaget)
			{
				if(sluttMarkering == true)
				{
					return lineNo;
				}
				else
				{					
					return lineNo + 1;
				}
			}
			else
				return lineNo;
		}

		/// <summary>
		/// Rows before the first absence zone get -1, rows after the last get 2, and rows in
		/// between keep their value. Nothing is marked when there is no absence zone (index -1) or
		/// when the first row is itself an absence zone (index 0).
		/// </summary>
		public void MarkAbsenceZoneBeforeAndAfter()
		{
			var firstAbsenceZoneRow = _tableRows.FindIndex(i => i.FravaerSone == 1);

			var lastAbsenceZoneRow = _tableRows.FindLastIndex(i => i.FravaerSone == 1);

			if (firstAbsenceZoneRow > 0)
			{
				_tableRows.ForEach(tr => 
				{ if (_tableRows.IndexOf(tr) < firstAbsenceZoneRow) { tr.ForEtterFravaerSone = -1; }
					if (_tableRows.IndexOf(tr) > lastAbsenceZoneRow) { tr.ForEtterFravaerSone = 2; }
				} );
			}
			
		}

		/// <summary>
		/// The range is inclusive at both ends, and a -1 at either end, as returned by the find
		/// methods, leaves all rows unchanged.
		/// </summary>
		public void MerkPauseSone(int fraRad, int tilRad)
		{
			if(fraRad > -1 && tilRad > -1)
			{
				_tableRows.ForEach(tr => 
				{ if (_tableRows.IndexOf(tr) >= fraRad && _tableRows.IndexOf(tr) <= tilRad) { tr.PauseSone = 1; }
				} );
			}
		}

		public void MerkKjernetidSone(int fraRad, int tilRad)
		{
			if (fraRad > -1 && tilRad > -1)
			{
				_tableRows.ForEach(tr =>
				{
					// Merker sonen som Kjernetid sone om indeksen til den aktuelle raden er innenfor grensene (rad fra og med rad til)
					if (_tableRows.IndexOf(tr) >= fraRad && _tableRows.IndexOf(tr) <= tilRad)
					{
						tr.Kjernetid = 1;
						// The original core-time mark is kept in OpprKjernetid, next to Kjernetid.
						tr.OpprKjernetid = 1;
					}
				});
			}
		}
		
		public void MerkMertidSone(int fraRad, int tilRad)
		{
			if (fraRad > -1 && tilRad > -1)
			{
				_tableRows.ForEach(tr =>
				{
					// Merker sonen som Mertid sone om indeksen til den aktuelle raden er innenfor grensene (rad fra og med rad til)
					if (_tableRows.IndexOf(tr) >= fraRad && _tableRows.IndexOf(tr) <= tilRad)
					{
						tr.MertidSone = 1;
					}
				});
			}
		}
		
		/// <summary>
		/// Writes to every row from fraRad to the end, so a later call with a larger fraRad
		/// overwrites the tail. Calling once per stamp in time order therefore leaves each stamp's
		/// values in force until the next stamp. A fraRad of -1 matches every row.
		/// </summary>
		public void SettStempDetaljer(int fraRad, int stempKode, int oNorm, int oFleks, Calmeria.Cargo.FravaerskodeCargo frav, int oOt, int fravTrekkKategori, int begrensetFravaer,
		                              int utenPause, int erstattTillegg, int oTill, int oProd)
		{
			_tableRows.ForEach(tr =>
		{
				if (_tableRows.IndexOf(tr) >= fraRad)
				{
					tr.StempKode = stempKode;
					tr.ONorm = oNorm;
					tr.OFleks = oFleks;
					// Får fraværskategorien fra FravaerList, vil den få den kategorien som er knyttet til fraværskoden. Men i tilfelle av støydata der man har
					// brukt gult stempel eller har slettet stempelet som kunne skygget for dette stempelet
					if (frav.FravaerskodeNr == 1)
						tr.FravKategoriNr = 0;
					else
						tr.FravKategoriNr = frav.KategoriNr;
					
					tr.FravTrekkKategoriNr = fravTrekkKategori;
					tr.OOt = oOt;
					tr.BegrensetFravaer = begrensetFravaer;
					tr.FravUtenPause = utenPause;
					tr.ErstattTillegg = erstattTillegg;
					tr.OTill = oTill;
					tr.OProd = oProd;

					// Skal fravær med Kun i kjernetid bare reduseres av kjernetidsmerking, må nullstille disse feltene siden de inneholder Fravær data
					if ((tr.PauseSone == 1) && (stempKode > 1) && (frav.KunIKtid == 1))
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
		#region Summeringsmetoder


		/// <summary>
		/// Each sum reads the derived property of every row at call time, so it reflects the latest
		/// splits and stamp details.
		/// </summary>
		public int GetSumFravMinutter()
		{
			int sum = 0;
			_tableRows.ForEach(tr => { sum = sum + tr.Frav; } );
			return sum;
		}

        public int GetSumNormMinutter()
        {
            int sum = 0;
            // Uses ReelNorm, so only rows with BerTidsTypeNr 1 or 20 count.
            _tableRows.ForEach(tr => { sum = sum + tr.ReelNorm; });
            return sum;
        }

		public int GetSumTidMinutter()
		{
			int sum = 0;
			_tableRows.ForEach(tr => { sum = sum + tr.SumTid; } );
			return sum;
		}

		public int GetSumBegrFrav()
		{
			int sum = 0;
			_tableRows.ForEach(tr => { sum = sum + tr.BegrensetFravaer; } );
			return sum;
		}

		public int GetSumFravbegrensning()
		{
			int sum = 0;
			_tableRows.ForEach(tr => { sum = sum + tr.FravBegrensning; } );
			return sum;
		}

		public int GetSumFravUNorm()
		{
			int sum = 0;
			_tableRows.ForEach(tr => { sum = sum + tr.FravUtenNormaltid; } );
			return sum;
		}

		public int GetSumFravMNorm()
		{
			int sum = 0;
			_tableRows.ForEach(tr => { sum = sum + tr.FravMedNormaltid; } );
			return sum;
		}

        public int GetSumSkoftMinutter()
        {
            int sum = 0;
            _tableRows.ForEach(tr => { sum = sum + tr.SkoftFravaer; });
            return sum;
        }
		#endregion

		#region IEnumerable<BerBeregningCargo> Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Enumerates the internal list directly, so adding or inserting rows during a foreach
		/// makes List throw.
		/// </summary>
		public IEnumerator<BerBeregningCargo> GetEnumerator()
		{
			return _tableRows.GetEnumerator();
		}

		#endregion
	}
}
