// ReSharper disable once RedundantUsingDirective
using System.Diagnostics.CodeAnalysis;
using SupportLibrary.SupportLib;
using System;

namespace Calmeria.Cargo {

	[Serializable]
	public class BeregningSkjemaSonerCargo {
		
		#region Properties

		/// <summary>
		/// Int32.MinValue and PublicConstants.DATETIME_MINVALUE_FOR_WINTID() mark the fields as
		/// unset when the empty constructor is used.
		/// </summary>
		private int _skjemaNr = Int32.MinValue;
		private DateTime _fravaersoneStart = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private DateTime _fravaersoneSlutt = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private int _startdag = Int32.MinValue;
		private int _sluttdag = Int32.MinValue;

		public BeregningSkjemaSonerCargo() {}

		/// <summary>
		/// Writes the fields directly and then clears IsChanged, so a newly built object reads as
		/// unmodified.
		/// </summary>
		public BeregningSkjemaSonerCargo(int skjemaNr, DateTime fravaersoneStart, DateTime fravaersoneSlutt, int startDag, int sluttDag) {
			_skjemaNr = skjemaNr;
			_fravaersoneStart = fravaersoneStart;
			_fravaersoneSlutt = fravaersoneSlutt;
			_startdag = startDag;
			_sluttdag = sluttDag;
		    IsChanged = false;
		}

		/// <summary>
		/// Each setter here sets IsChanged only on a real difference and never clears it, so
		/// putting a value back still leaves the flag set.
		/// </summary>
		public int SkjemaNr {
			get { return _skjemaNr; }
			set {
			    if (_skjemaNr != value) IsChanged = true;
			    _skjemaNr = value;
			}
		}

		public int StartDag {
			get { return _startdag; }
			set {
			    if (_startdag != value) IsChanged = true;
			    _startdag = value;
			}
		}

		public int SluttDag {
			get { return _sluttdag; }
			set {
			    if (_sluttdag != value) IsChanged = true;
			    _sluttdag = value;
			}
		}

		public DateTime FravaerSoneStart {
			get { return _fravaersoneStart; }
			set {
			    if (_fravaersoneStart != value) IsChanged = true;
			    _fravaersoneStart = value;
			}
		}

		public DateTime FravaerSoneSlutt {
			get { return _fravaersoneSlutt; }
			set {
			    if (_fravaersoneSlutt != value) IsChanged = true;
			    _fravaersoneSlutt = value;
			}
		}

		#endregion

		#region IPersistable Members

		/// <summary>
		/// Flags that the object has changed it's state.
		/// </summary>
		public bool IsChanged { get; set; }

		#endregion

		/// <summary>
		/// string.Format uses the current culture, so the two dates print in the local default
		/// format, followed by the two day numbers.
		/// </summary>
		[SuppressMessage("ReSharper", "UseStringInterpolation")]
		public override string ToString() {
			return string.Format("Skjema {0} - fra {1} til {2}. Startdag: {3}, Sluttdag: {4}", SkjemaNr, FravaerSoneStart, FravaerSoneSlutt, StartDag, SluttDag);
		}
        
    }
}
