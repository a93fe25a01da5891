/*
 * Holds one project's row of weekly time data: a decimal amount, an invoice text, an integer
 * approval code and a lock flag for each of the seven weekdays, plus the project number, name,
 * category and two flags. Every property reads and writes its backing field directly, with no
 * validation, so callers must keep values consistent themselves. The static comparison orders rows
 * by name and then by category, and its signature lets it be passed to List.Sort as a Comparison
 * delegate.
 */
using System;

namespace Calmeria.Cargo.Prosjekt
{
    /// <summary>
    /// One project line in the weekly allocation: hours, invoice text, approval code and lock flag
    /// for each weekday.
    /// </summary>
    [Serializable]
    public class ProsjektfordelingLinjeCargo
    {
        /// <summary>
        /// Defaults to 0 until set; nothing here checks that it is positive or unique among lines.
        /// </summary>
        private long _prosjektNr;
        /// <summary>
        /// Guid.Empty until set, so new lines share this value.
        /// </summary>
        private System.Guid _uniqueId = Guid.Empty;
        /// <summary>
        /// The seven weekday amounts default to 0 and accept any decimal, including negative
        /// values, with no rounding or upper limit applied.
        /// </summary>
        private decimal _mandag;
        private decimal _tirsdag;
        private decimal _onsdag;
        private decimal _torsdag;
        private decimal _fredag;
        private decimal _lordag;
        private decimal _sondag;
        /// <summary>
        /// Name and invoice texts start empty rather than null, but setters accept null.
        /// </summary>
        private string _prosjektNavn = string.Empty;
        /// <summary>
        /// Each weekday's invoice text is separate from its amount, so clearing an amount leaves
        /// its text in place.
        /// </summary>
        private string _fakturaTekstMan = string.Empty;
        private string _fakturaTekstTir = string.Empty;
        private string _fakturaTekstOns = string.Empty;
        private string _fakturaTekstTor = string.Empty;
        private string _fakturaTekstFre = string.Empty;
        private string _fakturaTekstLor = string.Empty;
        private string _fakturaTekstSon = string.Empty;
        /// <summary>
        /// Approval codes default to 0 and the setters store any int; this class gives no meaning
        /// to particular values.
        /// </summary>
        private int _godkjentMan;
        private int _godkjentTir;
        private int _godkjentOns;
        private int _godkjentTor;
        private int _godkjentFre;
        private int _godkjentLor;
        private int _godkjentSon;
        private bool _skjulFerdigProsjekt;
        /// <summary>
        /// int.MinValue marks a category that has not been set; it also sorts before every real
        /// category.
        /// </summary>
        private int _kategoriNr = int.MinValue;
        /// <summary>
        /// Lock flags default to false and are stored separately from the amounts: setting
        /// MondayLocked does not stop the Mandag setter from changing that day's amount.
        /// </summary>
        private bool _mondayLocked;
        private bool _tuesdayLocked;
        private bool _wednesdayLocked;
        private bool _thursdayLocked;
        private bool _fridayLocked;
        private bool _saturdayLocked;
        private bool _sundayLocked;
        /// <summary>
        /// Nothing here keeps only one line marked as the default project; several lines can each
        /// hold true.
        /// </summary>
        private bool _defaultProject;
        public string ProsjektNavn
        {
            get { return _prosjektNavn; }
            set { _prosjektNavn = value; }
        }


        public long ProsjektNr
        {
            get { return _prosjektNr; }
            set { _prosjektNr = value; }
        }


        public decimal Mandag
        {
            get { return _mandag; }
            set { _mandag = value; }
        }


        public decimal Tirsdag
        {
            get { return _tirsdag; }
            set { _tirsdag = value; }
        }


        public decimal Onsdag
        {
            get { return _onsdag; }
            set { _onsdag = value; }
        }


        public decimal Torsdag
        {
            get { return _torsdag; }
            set { _torsdag = value; }
        }


        public decimal Fredag
        {
            get { return _fredag; }
            set { _fredag = value; }
        }


        public decimal Lordag
        {
            get { return _lordag; }
            set { _lordag = value; }
        }


        public decimal Sondag
        {
            get { return _sondag; }
            set { _sondag = value; }
        }

        public bool SkjulFerdigProsjekt
        {
            get { return _skjulFerdigProsjekt; }
            set { _skjulFerdigProsjekt = value; }
        }

        /// <summary>
        /// The setter accepts any Guid, including Guid.Empty, and nothing checks that two lines
        /// hold different values.
        /// </summary>
        public Guid UniqeId
        {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        public string FakturaTekstMan
        {
            get { return _fakturaTekstMan; }
            set { _fakturaTekstMan = value; }
        }

        public string FakturaTekstTir
        {
            get { return _fakturaTekstTir; }
            set { _fakturaTekstTir = value; }
        }

        public string FakturaTekstOns
        {
            get { return _fakturaTekstOns; }
            set { _fakturaTekstOns = value; }
        }

        public string FakturaTekstTor
        {
            get { return _fakturaTekstTor; }
            set { _fakturaTekstTor = value; }
        }

        public string FakturaTekstFre
        {
            get { return _fakturaTekstFre; }
            set { _fakturaTekstFre = value; }
        }

        public string FakturaTekstLor
        {
            get { return _fakturaTekstLor; }
            set { _fakturaTekstLor = value; }
        }

        public string FakturaTekstSon
        {
            get { return _fakturaTekstSon; }
            set { _fakturaTekstSon = value; }
        }

        public int GodkjentMan
        {
            get { return _godkjentMan; }
            set { _godkjentMan = value; }
        }

        public int GodkjentTir
        {
            get { return _godkjentTir; }
            set { _godkjentTir = value; }
        }

        public int GodkjentOns
        {
            get { return _godkjentOns; }
            set { _godkjentOns = value; }
        }

        public int GodkjentTor
        {
            get { return _godkjentTor; }
            set { _godkjentTor = value; }
        }

        public int GodkjentFre
        {
            get { return _godkjentFre; }
            set { _godkjentFre = value; }
        }

        public int GodkjentLor
        {
            get { return _godkjentLor; }
            set { _godkjentLor = value; }
        }

        public int GodkjentSon
        {
            get { return _godkjentSon; }
            set { _godkjentSon = value; }
        }        

        /// <summary>
        /// Setting int.MinValue makes a line look unset again, since no separate flag records
        /// whether a category was assigned.
        /// </summary>
        public int KategoriNr
        {
            get { return _kategoriNr; }
            set { _kategoriNr = value; }
        }

        public bool DefaultProject
        {
            get { return _defaultProject; }
            set { _defaultProject = value; }
        }
        public bool MondayLocked
        {
            get { return _mondayLocked; }
            set { _mondayLocked = value; }
        }

        public bool TuesdayLocked
        {
            get { return _tuesdayLocked; }
            set { _tuesdayLocked = value; }
        }

        public bool WednesdayLocked
        {
            get { return _wednesdayLocked; }
            set { _wednesdayLocked = value; }
        }

        public bool ThursdayLocked
        {
            get { return _thursdayLocked; }
            set { _thursdayLocked = value; }
        }

        public bool FridayLocked
        {
            get { return _fridayLocked; }
            set { _fridayLocked = value; }
        }

        public bool SaturdayLocked
        {
            get { return _saturdayLocked; }
            set { _saturdayLocked = value; }
        }

        public bool SundayLocked
        {
            get { return _sundayLocked; }
            set { _sundayLocked = value; }
        }

        /// <summary>
        /// Comparison for Sort: by project name, with a null name treated as empty, then by
        /// category. Example: two lines named "A" with categories 3 and 1 give 1, so category 1
        /// comes first. When the names are equal, the categories decide the order both ways.
        /// </summary>
        public static int SammenlikneProsjektfordelingLinjeMedNavn(ProsjektfordelingLinjeCargo x, ProsjektfordelingLinjeCargo y)
        {
            // Both arguments must be non-null, because their names are read without a check; only
            // the name itself may be null.
            var minX = x.ProsjektNavn ?? "";
            var minY = y.ProsjektNavn ?? "";
            // CompareTo on string uses the current culture, so the order can differ between
            // cultures.
            if(minX.CompareTo(minY) == 0)
            {
                // Equal names fall back to the category. Example: names "A" and "A" with
                // categories int.MinValue and 2 give a negative result, so the line with no
                // category set sorts first.
                return x.KategoriNr.CompareTo(y.KategoriNr);
            }
            // Different names decide the order on their own. Example: "B" against "A" gives a
            // positive result, so the "A" line sorts first whatever the categories are.
            return minX.CompareTo(minY);
        }
    }
}
