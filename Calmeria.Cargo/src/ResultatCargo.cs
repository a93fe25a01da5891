/*
 * Serializable carrier for one result row of a category: job and category numbers, category name
 * and type, hours, days, count, correction, daily in and out values, approval status and display
 * flags. Every setter compares the new value with the stored one, and only on a difference stores
 * it and raises IsChanged. A caller can therefore tell whether anything was edited since the
 * object was built or since it last cleared the flag. Both parameterized constructors assign
 * fields directly, so a freshly built object reports no change. Several text fields start as
 * "00:00", and the ids and approval status start at int.MinValue, until set.
 */
using System;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Wrapper class for transporting a Resultat
    /// </summary>
    [Serializable]
    public class ResultatCargo
    {
        #region Datamembers

        private string _type;
        /// <summary>
        /// Timer, DagligResultatUt, DagligResultatInn and Korreksjon start as "00:00". This is the
        /// value seen after the empty constructor and whenever a constructor does not supply them.
        /// </summary>
        private string _timer = "00:00";
        private long _jobbnr = 0;
        private string _dagligResultatUt = "00:00";
        private string _dagligResultatInn = "00:00";
        private string _dagligResultatUtDager;
        /// <summary>
        /// The numeric day counts start at 0. Only the second constructor fills them.
        /// </summary>
        private double _dagligResultatUtDagerNum = 0;
        private double _dagligResultatInnDagerNum = 0;
        /// <summary>
        /// Category number, category type and approval status start at int.MinValue. The empty
        /// constructor keeps them there until a setter changes them.
        /// </summary>
        private int _kategori_nr = int.MinValue;
        private int _kategori_type = int.MinValue;
        private string _kategori;
        private string _dager;
        private string _antall;
        private string _korrigert_resultat = "00:00";
        private int _godkjent = int.MinValue;
        private int _visningsmodus;
        private bool _kategoriVis;
        /// <summary>
        /// Raised by any setter that receives a different value and never lowered by one. Only the
        /// IsChanged setter clears it.
        /// </summary>
        private bool _isChanged;

        #endregion

        /// <summary>
        /// Empty constructor needed by Properly.NET
        /// </summary>
        public ResultatCargo()
        {
        }

        /// <summary>
        /// 1 Parameterized constructor
        /// </summary>
        /// <param name="type"></param>
        /// <param name="jobbNr"></param>
        /// <param name="kategoriNr"></param>
        /// <param name="kategori"></param>
        /// <param name="timer"></param>
        /// <param name="dager"></param>
        /// <param name="korreksjon"></param>
        /// <param name="visningsmodus"></param>
        /// <param name="kategoritype"></param>
        /// <param name="antall"></param>
        /// <param name="dagligResultatUt"></param>
        /// <param name="dagligResultatUtDager"></param>
        /// <param name="godkjent"></param>
        /// <param name="kategoriVis"></param>
        public ResultatCargo(string type, long jobbNr, int kategoriNr, string kategori, string timer, string dager,
                             string korreksjon, int visningsmodus, int kategoritype,
                             string antall, string dagligResultatUt, string dagligResultatUtDager,
                             int godkjent, bool kategoriVis)
        {
            // This constructor does not touch DagligResultatInn or either numeric day count, so
            // they keep "00:00" and 0.
            this._type = type;
            this._jobbnr = jobbNr;
            this._kategori = kategori;
            this._kategori_nr = kategoriNr;

            this._timer = timer;
            this._dager = dager;
            this._antall = antall;
            this._korrigert_resultat = korreksjon;
            this._godkjent = godkjent;
            this._dagligResultatUt = dagligResultatUt;
            this._dagligResultatUtDager = dagligResultatUtDager;
            this._visningsmodus = visningsmodus;

            this._kategori_type = kategoritype;

            this._kategoriVis = kategoriVis;
            // Fields were set directly rather than through the setters, so construction alone
            // leaves the object unchanged.
            this._isChanged = false;
        }

        /// <summary>
        /// 2 Parameterized constructor
        /// </summary>
        /// <param name="type"></param>
        /// <param name="jobbNr"></param>
        /// <param name="kategoriNr"></param>
        /// <param name="kategori"></param>
        /// <param name="timer"></param>
        /// <param name="dager"></param>
        /// <param name="korreksjon"></param>
        /// <param name="visningsmodus"></param>
        /// <param name="kategoritype"></param>
        /// <param name="antall"></param>
        /// <param name="dagligResultatUt"></param>
        /// <param name="dagligResultatUtDager"></param>
        /// <param name="dagligResultatUtDagerNum"></param>
        /// <param name="dagligResultatInn"></param>
        /// <param name="dagligResultatInnDagerNum"></param>
        /// <param name="godkjent"></param>
        /// <param name="kategoriVis"></param>
        public ResultatCargo(string type, long jobbNr, int kategoriNr, string kategori, string timer, string dager,
                             string korreksjon, int visningsmodus, int kategoritype,
                             string antall, string dagligResultatUt, string dagligResultatUtDager,
                             double dagligResultatUtDagerNum, string dagligResultatInn, double dagligResultatInnDagerNum, int godkjent, bool kategoriVis)
        {
            // Same assignments as the first constructor, plus the daily in value and both numeric
            // day counts.
            this._type = type;
            this._jobbnr = jobbNr;
            this._kategori = kategori;
            this._kategori_nr = kategoriNr;

            this._timer = timer;
            this._dager = dager;
            this._antall = antall;
            this._korrigert_resultat = korreksjon;
            this._godkjent = godkjent;
            this._dagligResultatUt = dagligResultatUt;
            this._dagligResultatUtDager = dagligResultatUtDager;
            this._dagligResultatUtDagerNum = dagligResultatUtDagerNum;
            this._dagligResultatInn = dagligResultatInn;
            this._dagligResultatInnDagerNum = dagligResultatInnDagerNum;

            this._visningsmodus = visningsmodus;

            this._kategori_type = kategoritype;

            this._kategoriVis = kategoriVis;
            this._isChanged = false;
        }

        #region Properties

        /// <summary>
        /// Siste godkjente status for resultat av typen DAG.
        /// </summary>
        public string Type
        {
            get => _type;
            set
            {
                // Strings compare by value, so setting the same text again leaves IsChanged alone.
                // Null equals only null.
                if (value == _type)
                    return;
                _type = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Timeantall på kategori
        /// </summary>
        public string Timer
        {
            // Any text is accepted; no "hh:mm" format check is made here.
            get => _timer;
            set
            {
                if (value == _timer)
                    return;
                _timer = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Jobb nr
        /// </summary>
        public long JobbNr
        {
            get => _jobbnr;
            set
            {
                if (value == _jobbnr)
                    return;
                _jobbnr = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Resultatkategori elller utkategori som skal vises
        /// </summary>
        public int KategoriNr
        {
            get => _kategori_nr;
            set
            {
                // The category number is stored as given, with no range check against the reserved
                // numbers.
                if (value == _kategori_nr)
                    return;
                _kategori_nr = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Verdi for daglig uttellingskategori
        /// </summary>
        public string DagligResultatUt
        {
            // Text form of the daily out value. Its numeric day count is kept in
            // DagligResultatUtDagerNum, and this class does not keep the two in step.
            get => _dagligResultatUt;
            set
            {
                if (value == _dagligResultatUt)
                    return;
                _dagligResultatUt = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Verdi for daglig innkategori
        /// </summary>
        public string DagligResultatInn
        {
            // Text form of the daily in value, paired with DagligResultatInnDagerNum. Only the
            // second constructor fills both.
            get => _dagligResultatInn;
            set
            {
                if (value == _dagligResultatInn)
                    return;
                _dagligResultatInn = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Daglig uttellingskategori
        /// </summary>
        public string DagligResultatUtDager
        {
            get => _dagligResultatUtDager;
            set
            {
                if (value == _dagligResultatUtDager)
                    return;
                _dagligResultatUtDager = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Verdi for daglig innkategori
        /// </summary>
        public double DagligResultatInnDagerNum
        {
            get => _dagligResultatInnDagerNum;
            set
            {
                // Doubles compare exactly: 1.0 then 1.0 is no change, but 1.0 then 1.0000001 is.
                // NaN never equals itself, so assigning NaN always raises IsChanged.
                if (value == _dagligResultatInnDagerNum)
                    return;
                _dagligResultatInnDagerNum = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Verdi for daglig uttellingskategori (antall dager)
        /// </summary>
        public double DagligResultatUtDagerNum
        {
            get => _dagligResultatUtDagerNum;
            set
            {
                if (value == _dagligResultatUtDagerNum)
                    return;
                _dagligResultatUtDagerNum = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Atestert-status for resultat. Se GodkjentConstants
        /// </summary>
        public int Godkjent
        {
            get => _godkjent;
            set
            {
                if (value == _godkjent)
                    return;
                // ApprovalStatus casts this number straight to ApprovalStatusEnum with no range
                // check. The default int.MinValue therefore reaches the enum as is.
                _godkjent = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Atestert-status for resultat.
        /// </summary>
        public ApprovalStatusEnum ApprovalStatus => (ApprovalStatusEnum)Godkjent;

        /// <summary>
        /// Indikator som indikerer om resultatet er en fravær- overtids/ferieutkategori
        /// </summary>
        public int KategoriType
        {
            get => _kategori_type;
            set
            {
                // The category type is a plain int with no check of allowed values.
                if (value == _kategori_type)
                    return;
                _kategori_type = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Kategori som skal vises
        /// </summary>
        public string Kategori
        {
            get => _kategori;
            set
            {
                if (value == _kategori)
                    return;
                _kategori = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Summerte dager for kategori
        /// </summary>
        public string Dager
        {
            get => _dager;
            set
            {
                // Days and count are held as text, so a caller must parse them before summing or
                // comparing.
                if (value == _dager)
                    return;
                _dager = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Summerente antall for kategori
        /// </summary>
        public string Antall
        {
            get => _antall;
            set
            {
                if (value == _antall)
                    return;
                _antall = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Summert korreksjon for kategori
        /// </summary>
        public string Korreksjon
        {
            get => _korrigert_resultat;
            set
            {
                // Korreksjon reads and writes _korrigert_resultat, which the constructors fill
                // from their korreksjon argument.
                if (value == _korrigert_resultat)
                    return;
                _korrigert_resultat = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Visningsmodus for resultatkategori
        /// </summary>
        public int VisningsModus
        {
            get => _visningsmodus;
            set
            {
                // The display mode is 0 after the empty constructor and is stored unchecked.
                if (value == _visningsmodus)
                    return;
                _visningsmodus = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Indikerer om resultatkategori er lesbar (ikke i endringsmodus)
        /// </summary>
        public bool KategoriVis
        {
            get => _kategoriVis;
            set
            {
                // Unlike the other setters this one always assigns, but IsChanged is still raised
                // only when the value differs.
                if (_kategoriVis != value)
                {
                    _isChanged = true;
                }

                _kategoriVis = value;
            }
        }

        /// <summary>
        /// Indikerer om resultatet er changed by callee
        /// </summary>
        public bool IsChanged
        {
            // Returns the flag as stored. The setter lets a caller clear it or force it on.
            get => _isChanged ? true : false;
            set => _isChanged = value;
        }

        #endregion
    }
}
