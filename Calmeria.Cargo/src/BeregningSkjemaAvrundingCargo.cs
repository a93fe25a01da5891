/*
 * Holds one BeregningSkjemaAvrunding row: a FraTid/TilTid pair, an AvrundetTid, a TypeTid string
 * and three day numbers. Setters set IsChanged on any difference. ReellFraTid and ReellTilTid
 * place the stored clock times on a concrete date by adding the matching day offset.
 */
using System;
using SupportLibrary.Data;
using System.Diagnostics.CodeAnalysis;

// ReSharper disable CheckNamespace
namespace Calmeria.Cargo {
	// ReSharper restore CheckNamespace
	
    [Serializable]
	public class BeregningSkjemaAvrundingCargo {
		private int _skjema_nr;
		private DateTime _fra_tid;
		private DateTime _til_tid;
		private DateTime _avrundet_tid;
		private string _type_tid;
		private int _bsa_dag_nr;
		private int _fratid_dagnr;
		private int _tiltid_dagnr;

		/// <summary>
		/// The fields are set directly, so IsChanged stays false after construction. The empty
		/// constructor leaves every field at its type default.
		/// </summary>
		public BeregningSkjemaAvrundingCargo(int skjemaNr, DateTime fra, DateTime til, DateTime avrundetTid,
		                                     string typeTid, int bsaDagNr, int fraTidDagNr, int tilTidDagNr) {
			_skjema_nr = skjemaNr;
			_fra_tid = fra;
			_til_tid = til;
			_avrundet_tid = avrundetTid;
			_type_tid = typeTid;
			_bsa_dag_nr = bsaDagNr;
			_fratid_dagnr = fraTidDagNr;
			_tiltid_dagnr = tilTidDagNr;
		}

		public BeregningSkjemaAvrundingCargo() { }

		public int SkjemaNr {
			get { return _skjema_nr; }
			set {
				if (_skjema_nr != value) IsChanged = true;
				_skjema_nr = value;
			}
		}

		public DateTime FraTid {
			get { return _fra_tid; }
			set {
				if (_fra_tid != value) IsChanged = true;
				_fra_tid = value;
			}
		}

		public DateTime TilTid {
			get { return _til_tid; }
			set {
				if (_til_tid != value) IsChanged = true;
				_til_tid = value;
			}
		}

		public DateTime AvrundetTid {
			get { return _avrundet_tid; }
			set {
				if (_avrundet_tid != value) IsChanged = true;
				_avrundet_tid = value;
			}
		}

		public string TypeTid {
			get { return _type_tid; }
			set {
				if (_type_tid != value) IsChanged = true;
				_type_tid = value;
			}
		}

		public int BsaDagNr {
			get { return _bsa_dag_nr; }
			set {
				if (_bsa_dag_nr != value) IsChanged = true;
				_bsa_dag_nr = value;
			}
		}

		public int FratidDagnr {
			get { return _fratid_dagnr; }
			set {
				if (_fratid_dagnr != value) IsChanged = true;
				_fratid_dagnr = value;
			}
		}

		public int TiltidDagnr {
			get { return _tiltid_dagnr; }
			set {
				if (_tiltid_dagnr != value) IsChanged = true;
				_tiltid_dagnr = value;
			}
		}

        /// <summary>
        /// Uses only the hour and minute of FraTid, ignoring its date and seconds, and keeps any
        /// time already on dato. With dato at midnight, FratidDagnr 1 and FraTid 22:30, the result
        /// is the next day at 22:30, before DataHelper.DateTime2dbDateTimeFormat is applied.
        /// </summary>
        [SuppressMessage("ReSharper", "UseStringInterpolation")]
		public DateTime ReellFraTid(DateTime dato) {
			DateTime temp = dato.AddDays(_fratid_dagnr);
			temp = temp.AddHours(_fra_tid.Hour);
			return DataHelper.DateTime2dbDateTimeFormat(temp.AddMinutes(_fra_tid.Minute));
		}

        /// <summary>
        /// Works like ReellFraTid but uses TilTid and TiltidDagnr. For example, a TilTid of 06:00
        /// with offset 1 lands on the following morning.
        /// </summary>
        [SuppressMessage("ReSharper", "UseStringInterpolation")]
        public DateTime ReellTilTid(DateTime dato) {
			DateTime temp = dato.AddDays(_tiltid_dagnr);
			temp = temp.AddHours(_til_tid.Hour);
			return DataHelper.DateTime2dbDateTimeFormat(temp.AddMinutes(_til_tid.Minute));
		}

		/// <summary>
		/// Only the setters set this flag, and nothing here resets it. The class does not implement
		/// IPersistable.
		/// </summary>
		public bool IsChanged { get; set; }
	}
}
