/*
 * Holds one stored daily result row, keyed by employee, date, job number and category number. The
 * row carries its in, out and result figures, day counts, correction data, invoice text, lock
 * state and a per-day OK mark. The loading constructors fill every field from storage and then
 * clear IsNew and the changed flag, so a freshly loaded row reports no edits. Each tracked setter
 * writes the value and raises the changed flag only when the value really differs. Integers,
 * strings, booleans and the nullable date are compared with !=, and doubles with the
 * IsEqualToWithinTolerance extension. The rounding and factor figures are plain auto-properties
 * outside this tracking.
 */
using System;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo
{
    /// <summary>
    /// One row per employee, date, job and category; extends the corrected result with the full set
    /// of daily figures.
    /// </summary>
    [Serializable]
    public class DagligResultatTabellCargo : DagligResultatCorrectedResult
    {
        #region "Variables"
        //Table: DagligResultat
        //Pk: AnsattNr, Dato, JobbNr, KategoriNr

        //=================
        // Common Attributes -> From DagligResultatKortInfo and ResultatCargo and DagligResultatKorrigert
        //=================
        private Int64 _jobbNr = Int64.MinValue; // DagligResultat Primary Key 
        /// <summary>
        /// Both key parts start at their type's MinValue, which marks them as not yet assigned; the
        /// parameterless constructor leaves them that way.
        /// </summary>
        private int _kategoriNr = Int32.MinValue; // DagligResultat Second Primary Key

        //=================
        // Attributes from canteen
        //=================
        private double _dagligResultatUt = 0;//DagligResultatUT
        /// <summary>
        /// This result figure is the one ToString shows as its third part.
        /// </summary>
        private double _dagligResultatResultat = 0;//DagligResultatResultat

        //=================
        // Attributes from canteen
        //=================
        private double _dagligResultatInn = 0; //DagligResultatInn
        /// <summary>
        /// Every double figure defaults to 0, so a row that was never loaded reads as zero rather
        /// than as unset.
        /// </summary>
        private double _dagligResultatKorreksjon = 0; //DagligResultatKorreksjon
        /// <summary>
        /// Unlike the double figures beside it, this integer starts at Int32.MinValue, so a default
        /// row holds MinValue here, not 0.
        /// </summary>
        private int _dagligResultatMin = Int32.MinValue;//DagligResultatMin
        private double _dagligResultatDager = 0; //DagligResultatDager
        /// <summary>
        /// Approval and transfer are integer codes; ApprovalLevel reads the approval code as
        /// ApprovalStatusEnum.
        /// </summary>
        private int _dagligResultatGodkjent = 0;//DagligResultatGodkjent
        private int _dagligResultatOverfort = 0;//DagligResultatOverfort

        //=================
        // Attributes New Ones
        //=================
        //KorrigertResultat inherited
        private double _korrigertResultatMin = 0;
        //KorrigertResultatDager inherited
        // Corrected Attributes
        private double _dagligResultatDagerUt = 0;//result in complete days not framework/company
        private double _dagligResultatDagerInn = 0;//result in complete days not framework/company
        /// <summary>
        /// Correction type and origin both start at Int32.MinValue, and the calculated-row
        /// constructor passes Int32.MinValue for them explicitly.
        /// </summary>
        private int _korrTypeNr = Int32.MinValue;//Correction Type
        private int _dagligResultatKommerFra = Int32.MinValue;// DagligResultatKommerfra

        // For invoicing
        private String _fakturaTekst = null;
        /// <summary>
        /// The lock is stored and tracked like any other field; no setter in this class checks it
        /// before writing.
        /// </summary>
        private bool _isLocked = false;

        // Saldo transfer bypassing lock
        private bool _bypassLock = false;

        // For OK mark per day
        private bool _isOk = false;
        /// <summary>
        /// OK date and OK by are nullable, and the calculated-row constructor passes null for both.
        /// </summary>
        private DateTime? _okDate = null;
        private string _okBy = null;
        #endregion
        /// <summary>
        /// Leaves every field at its initializer, so the keys, minutes, correction type and origin
        /// stay at MinValue; IsNew and the changed flag keep the base class defaults.
        /// </summary>
        public DagligResultatTabellCargo() { }

        /// <summary>
        /// A calculated row: the figures of the loading constructor up to DagligResultatDagerUt, with
        /// no correction type or origin (int.MinValue), no invoice text, not locked and not OK-marked.
        /// </summary>
        public DagligResultatTabellCargo(Int64 ansattNr, DateTime dato, Int64 jobbNr,
                                    int kategoriNr, double dagligResultatInn, double dagligResultatResultat,
                                    double dagligResultatKorreksjon, double dagligResultatUt, int dagligResultatMin,
                                    double dagligResultatDager, int dagligResultatGodkjent, int dagligResultatOverfort,
                                    double korrigertResultat, double korrigertResultatMin,
                                    double korrigertResultatDager, double dagligResultatDagerInn,
                                    double dagligResultatDagerUt)
            : this(ansattNr, dato, jobbNr, kategoriNr, dagligResultatInn, dagligResultatResultat, dagligResultatKorreksjon,
                   dagligResultatUt, dagligResultatMin, dagligResultatDager, dagligResultatGodkjent, dagligResultatOverfort,
                   korrigertResultat, korrigertResultatMin, korrigertResultatDager, dagligResultatDagerInn, dagligResultatDagerUt,
                   Int32.MinValue, Int32.MinValue, null, false, null, null, false)
        {
        }

        /// <summary>
        /// Loading constructor: values come from storage, so IsNew and IsChanged are both cleared
        /// and BypassLock always starts false.
        /// </summary>
        public DagligResultatTabellCargo(Int64 ansattNr, DateTime dato, Int64 jobbNr,
                                    int kategoriNr, double dagligResultatInn, double dagligResultatResultat,
                                    double dagligResultatKorreksjon, double dagligResultatUt, int dagligResultatMin,
                                    double dagligResultatDager, int dagligResultatGodkjent, int dagligResultatOverfort,
                                    double korrigertResultat, double korrigertResultatMin,
                                    double korrigertResultatDager, double dagligResultatDagerInn,
                                    double dagligResultatDagerUt, int korrTypeNr, int dagligResultatKommerFra, string fakturatekst, bool isLocked, string okBy, DateTime? okDate, bool isOk)
        {
            // Fields are written directly rather than through the properties, so none of these
            // assignments raises the changed flag.
            _ansattNr = ansattNr;
            _dato = dato;
            _jobbNr = jobbNr;
            _kategoriNr = kategoriNr;
            _dagligResultatUt = dagligResultatUt;
            _dagligResultatResultat = dagligResultatResultat;
            _dagligResultatInn = dagligResultatInn;
            _dagligResultatKorreksjon = dagligResultatKorreksjon;
            _dagligResultatMin = dagligResultatMin;
            _dagligResultatDager = dagligResultatDager;
            _dagligResultatGodkjent = dagligResultatGodkjent;
            _dagligResultatOverfort = dagligResultatOverfort;
            _korrigertResultat = korrigertResultat;
            _korrigertResultatMin = korrigertResultatMin;
            _korrigertResultatDager = korrigertResultatDager;
            _dagligResultatDagerUt = dagligResultatDagerUt;
            _dagligResultatDagerInn = dagligResultatDagerInn;
            // Loaded rows carry their own correction type and origin, where the calculated-row
            // constructor passes Int32.MinValue.
            _korrTypeNr = korrTypeNr;
            _dagligResultatKommerFra = dagligResultatKommerFra;
            // Invoice text may be null; the calculated-row constructor passes null here.
            _fakturaTekst = fakturatekst;
            _isLocked = isLocked;
            // BypassLock is not a constructor parameter, so a loaded row never starts able to
            // write past the lock; setting it afterwards marks the row changed.
            _bypassLock = false;
            // Clearing both flags after the assignments makes the row look unmodified; the OK
            // fields below are also written through their fields, so the flag stays false.
            IsNew = false;
            _isChanged = false;
            _okBy = okBy;
            _okDate = okDate;
            _isOk = isOk;
        }

        /// <summary>
        /// Same as the shorter loading constructor, plus the extra rounding and factor figures.
        /// Those go through auto-properties that never touch the changed flag.
        /// </summary>
        public DagligResultatTabellCargo(Int64 ansattNr, DateTime dato, Int64 jobbNr,
                                    int kategoriNr, double dagligResultatInn, double dagligResultatResultat,
                                    double dagligResultatKorreksjon, double dagligResultatUt, int dagligResultatMin,
                                    double dagligResultatDager, int dagligResultatGodkjent, int dagligResultatOverfort,
                                    double korrigertResultat, double korrigertResultatMin,
                                    double korrigertResultatDager, double dagligResultatDagerInn,
                                    double dagligResultatDagerUt, int korrTypeNr, int dagligResultatKommerFra, string fakturatekst,
                                    bool isLocked, double faktor, int avspas, int reellTid, int avrundIkkeMultiplisert,
                                    int overfortFraPeriodeavrunding, int kategoriDager, string okBy, DateTime? okDate, bool isOk)
        {
            // The field assignments match the shorter loading constructor one for one, up to the
            // point where the flags are cleared.
            _ansattNr = ansattNr;
            _dato = dato;
            _jobbNr = jobbNr;
            _kategoriNr = kategoriNr;
            _dagligResultatUt = dagligResultatUt;
            _dagligResultatResultat = dagligResultatResultat;
            _dagligResultatInn = dagligResultatInn;
            _dagligResultatKorreksjon = dagligResultatKorreksjon;
            _dagligResultatMin = dagligResultatMin;
            _dagligResultatDager = dagligResultatDager;
            _dagligResultatGodkjent = dagligResultatGodkjent;
            _dagligResultatOverfort = dagligResultatOverfort;
            _korrigertResultat = korrigertResultat;
            _korrigertResultatMin = korrigertResultatMin;
            _korrigertResultatDager = korrigertResultatDager;
            _dagligResultatDagerUt = dagligResultatDagerUt;
            _dagligResultatDagerInn = dagligResultatDagerInn;
            _korrTypeNr = korrTypeNr;
            _dagligResultatKommerFra = dagligResultatKommerFra;
            _fakturaTekst = fakturatekst;
            _isLocked = isLocked;
            _bypassLock = false;
            IsNew = false;
            _isChanged = false;
            // Assigned after _isChanged is cleared; this is harmless only because these
            // auto-properties do not mark the object changed.
            Faktor = faktor;
            Avspas = avspas;
            ReellTid = reellTid;
            AvrundIkkeMultiplisert = avrundIkkeMultiplisert;
            OverfortFraPeriodeavrunding = overfortFraPeriodeavrunding;
            KategoriDager = kategoriDager;
            // Written through the fields, so the changed flag cleared above stays false.
            _okBy = okBy;
            _okDate = okDate;
            _isOk = isOk;
        }

        #region Properties and Methods


        /// <summary>
        /// JobbNr and KategoriNr are key parts but remain settable, and changing either marks the
        /// row changed like any data field.
        /// </summary>
        public Int64 JobbNr
        {
            get { return _jobbNr; }
            set
            {
                // Plain != for integer fields: setting the same number again leaves the changed
                // flag as it was, so a false flag stays false.
                if (value != _jobbNr)
                {
                    _jobbNr = value;
                    _isChanged = true;
                }
            }
        }

        public int KategoriNr
        {
            get { return _kategoriNr; }
            set
            {
                if (value != _kategoriNr)
                {
                    _kategoriNr = value;
                    _isChanged = true;
                }
            }
        }

        public Double DagligResultatUt
        {
            get { return _dagligResultatUt; }
            set
            {
                // A new value that the tolerance check treats as equal is ignored entirely, so the
                // old value is kept and the flag is not raised.
                if (!_dagligResultatUt.IsEqualToWithinTolerance(value))
                {
                    _dagligResultatUt = value;
                    _isChanged = true;
                }
            }
        }

        public Double DagligResultatResultat
        {
            get { return _dagligResultatResultat; }
            set
            {
                // Same tolerance rule as DagligResultatUt; every double-backed setter below
                // follows it too.
                if (!_dagligResultatResultat.IsEqualToWithinTolerance(value))
                {
                    _dagligResultatResultat = value;
                    _isChanged = true;
                }
            }
        }

        public Double DagligResultatInn
        {
            get { return _dagligResultatInn; }
            set
            {
                if (!_dagligResultatInn.IsEqualToWithinTolerance(value))
                {
                    _dagligResultatInn = value;
                    _isChanged = true;
                }
            }
        }

        public Double DagligResultatKorreksjon
        {
            get { return _dagligResultatKorreksjon; }
            set
            {
                if (!_dagligResultatKorreksjon.IsEqualToWithinTolerance(value))
                {
                    _dagligResultatKorreksjon = value;
                    _isChanged = true;
                }
            }
        }


        /// <summary>
        /// Property name differs from its field: DagligResultatResultatMin is backed by
        /// _dagligResultatMin, and MinValue means unset.
        /// </summary>
        public int DagligResultatResultatMin
        {
            get { return _dagligResultatMin; }
            set
            {
                if (value != _dagligResultatMin)
                {
                    _dagligResultatMin = value;
                    _isChanged = true;
                }
            }
        }

        public Double DagligResultatDager
        {
            get { return _dagligResultatDager; }
            set
            {
                if (!_dagligResultatDager.IsEqualToWithinTolerance(value))
                {
                    _dagligResultatDager = value;
                    _isChanged = true;
                }
            }
        }

        public int DagligResultatGodkjent
        {
            get { return _dagligResultatGodkjent; }
            set
            {
                if (value != _dagligResultatGodkjent)
                {
                    _dagligResultatGodkjent = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Read-only cast of the stored approval number; a number with no matching enum member is
        /// still returned as that raw value.
        /// </summary>
        public ApprovalStatusEnum ApprovalLevel
        {
            // Reads through the DagligResultatGodkjent property, so it always mirrors the current
            // code; approval changes therefore go through that setter and are tracked there.
            get { return (ApprovalStatusEnum)this.DagligResultatGodkjent; }
        }

        public int DagligResultatOverfort
        {
            get { return _dagligResultatOverfort; }
            set
            {
                if (value != _dagligResultatOverfort)
                {
                    _dagligResultatOverfort = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// The word order differs from the field: DagligResultatUtDager is backed by
        /// _dagligResultatDagerUt, and DagligResultatInnDager below is backed by
        /// _dagligResultatDagerInn.
        /// </summary>
        public Double DagligResultatUtDager
        {
            get { return _dagligResultatDagerUt; }
            set
            {
                if (!_dagligResultatDagerUt.IsEqualToWithinTolerance(value))
                {
                    _dagligResultatDagerUt = value;
                    _isChanged = true;
                }
            }
        }

        public Double DagligResultatInnDager
        {
            get { return _dagligResultatDagerInn; }
            set
            {
                if (!_dagligResultatDagerInn.IsEqualToWithinTolerance(value))
                {
                    _dagligResultatDagerInn = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Origin code is Int32.MinValue for calculated rows; assigning any other value marks the
        /// row changed.
        /// </summary>
        public int DagligResultatKommerFra
        {
            get { return _dagligResultatKommerFra; }
            set
            {
                if (value != _dagligResultatKommerFra)
                {
                    _dagligResultatKommerFra = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Unlike DagligResultatResultatMin, this minutes figure is a double and is compared within
        /// tolerance.
        /// </summary>
        public Double KorrigertResultatMin
        {
            get { return _korrigertResultatMin; }
            set
            {
                if (!_korrigertResultatMin.IsEqualToWithinTolerance(value))
                {
                    _korrigertResultatMin = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Correction type uses Int32.MinValue as its unset value, as the calculated-row
        /// constructor passes it.
        /// </summary>
        public int KorrTypeNr
        {
            get { return _korrTypeNr; }
            set
            {
                if (value != _korrTypeNr)
                {
                    _korrTypeNr = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// From here the setters raise the flag through IsChanged rather than the field, with the
        /// same effect.
        /// </summary>
        public string FakturaTekst
        {
            get { return _fakturaTekst; }
            set
            {
                // String != compares contents, so assigning an equal string leaves the flag alone,
                // while null and an empty string count as different.
                if (value != _fakturaTekst)
                {
                    _fakturaTekst = value;
                    IsChanged = true;
                }
            }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (value != _isLocked)
                {
                    _isLocked = value;
                    IsChanged = true;
                }
            }
        }
        /// <summary>
        /// Set only to let a balance transfer write past IsLocked; it counts as a change like any
        /// other field.
        /// </summary>
        public bool BypassLock
        {
            get { return _bypassLock; }
            set
            {
                if (value != _bypassLock)
                {
                    _bypassLock = value;
                    IsChanged = true;
                }
            }
        }

        public bool IsOk
        {
            get { return _isOk; }
            set
            {
                if (value != _isOk)
                {
                    _isOk = value;
                    IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Nullable comparison: setting null over a date, or a date over null, counts as a change.
        /// </summary>
        public DateTime? OkDate
        {
            get { return _okDate; }
            set
            {
                if (value != _okDate)
                {
                    _okDate = value;
                    IsChanged = true;
                }
            }
        }

        public string OkBy
        {
            get { return _okBy; }
            set
            {
                // Same string comparison as FakturaTekst: null versus empty counts as a change.
                if (value != _okBy)
                {
                    _okBy = value;
                    IsChanged = true;
                }
            }
        }

        /// <summary>
        /// These auto-properties never set the changed flag, so edits to them alone will not make
        /// IsChanged true.
        /// </summary>
        public int Avspas { get; set; }
        /// <summary>
        /// These share Avspas's rule; only the longer loading constructor fills them, and every
        /// other constructor leaves them at 0.
        /// </summary>
        public int ReellTid { get; set; }
        public int AvrundIkkeMultiplisert { get; set; }
        public int OverfortFraPeriodeavrunding { get; set; }
        public Double Faktor { get; set; }
        public int KategoriDager { get; set; }

        #endregion

        /// <summary>
        /// Format is "JobbNr: KategoriNr: result", for example "12: 3: 7.5".
        /// </summary>
        public override string ToString()
        {
            // Reads through the property getters, so a default row with unset keys prints as
            // "-9223372036854775808: -2147483648: 0".
            return string.Format("{0}: {1}: {2}", this.JobbNr, this.KategoriNr, this.DagligResultatResultat);
        }
    }
}
