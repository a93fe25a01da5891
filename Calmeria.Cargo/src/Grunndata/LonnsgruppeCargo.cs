/*
 * Holds one wage group's settings as a serializable, cloneable record whose property setters track
 * unsaved edits. Each data setter raises the shared _isChanged flag only when the new value
 * differs from the stored one, and none of them ever lowers it again. The parameterless
 * constructor marks the record as new, while the full constructor marks it as neither new nor
 * changed. FactorForOt1 to FactorForOt4 show the first four stored overtime percentages as
 * multipliers for validation and editing. Copy rebuilds a separate record through the full
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Grunndata
{
   [Serializable]
   public class LonnsgruppeCargo : IPersistable, ICloneable
   {
      /// <summary>
      /// Starts at -1 until assigned, rather than at the shared INT_MINVALUE_FOR_WINTID marker that
      /// several other fields use.
      /// </summary>
      private int _lonnsgruppe_nr = -1;
      private int _periode_type_nr = PublicConstants.INT_MINVALUE_FOR_WINTID;
      /// <summary>
      /// Both absence code numbers have no initializer, so a new record holds 0 in them, not the
      /// unset marker.
      /// </summary>
      private int _fravaerskode_nr_helligdag;
      private int _fravaerskode_nr_skoft;
      private string _lonnsgruppe_navn = string.Empty;
      /// <summary>
      /// These two flags are stored as ints that start at 1, and their setters accept any int
      /// value.
      /// </summary>
      private int _lonnsgruppe_ot_tast_tillatt = 1;
      private int _lonnsgruppe_frav_tast_tillatt = 1;
      /// <summary>
      /// 25 and 75 are only the starting values of a new record; the full constructor replaces them
      /// with the caller's values.
      /// </summary>
      private double _lonnsgruppe_halv_fravdag = 25;
      private double _lonnsgruppe_hel_fravdag = 75;
      /// <summary>
      /// Stored as whole-number percentages, so 150 means a factor of 1.5 when read through
      /// FactorForOt1. The unset marker is kept as it is and shows up as double.MinValue through
      /// the factor properties.
      /// </summary>
      private long _prosentsats_for_ot1 = PublicConstants.LONG_MINVALUE_FOR_WINTID;
      private long _prosentsats_for_ot2 = PublicConstants.LONG_MINVALUE_FOR_WINTID;
      private long _prosentsats_for_ot3 = PublicConstants.LONG_MINVALUE_FOR_WINTID;
      private long _prosentsats_for_ot4 = PublicConstants.LONG_MINVALUE_FOR_WINTID;
      private long _prosentsats_for_ot5 = PublicConstants.LONG_MINVALUE_FOR_WINTID;
      private int _kategori_saldo_1 = PublicConstants.INT_MINVALUE_FOR_WINTID;
      private int _kategori_saldo_2 = PublicConstants.INT_MINVALUE_FOR_WINTID;
      private int _kategori_saldo_3 = PublicConstants.INT_MINVALUE_FOR_WINTID;
      private int _kategori_saldo_4 = PublicConstants.INT_MINVALUE_FOR_WINTID;
      private int _saldo_visning = 1; //default true
      private int _lonnsgruppe_frav_utvidet = 1; //default true
      private int _overtid_for_etter = PublicConstants.INT_MINVALUE_FOR_WINTID;
      private int _sykeavtale_nr = PublicConstants.INT_MINVALUE_FOR_WINTID;
      private int _ot_regeloppsett_nr = PublicConstants.INT_MINVALUE_FOR_WINTID;
      private int _godkjenn_egne_dager = PublicConstants.INT_MINVALUE_FOR_WINTID;
      /// <summary>
      /// Starts as an empty list, so Copy can rebuild it on a new record. The full constructor
      /// replaces it with the caller's list reference.
      /// </summary>
      private List<int> _deadlineSetupList = new List<int>();

      /// <summary>
      /// Dirty flag shared by all data property setters, including the factor setters, which write
      /// through the percentage properties.
      /// </summary>
      private bool _isChanged;
      /// <summary>
      /// True for records built with the parameterless constructor until a caller changes it
      /// through IsNew.
      /// </summary>
      private bool _isNew;

      #region Constructor/ Destructor - Not implemented

      /// <summary>
      /// Leaves every field at its initializer and _isChanged at false, so a fresh record reads as
      /// new and unedited.
      /// </summary>
      public LonnsgruppeCargo()
      {
         _isNew = true;
      }

      /// <summary>
      /// Assigns the fields directly, so none of these assignments raises the dirty flag, and then
      /// marks the record as not new and unchanged. The list argument is stored by reference, so
      /// later edits to that same list show through DeadlineSetups without touching _isChanged.
      /// </summary>
      public LonnsgruppeCargo(int lonnsgruppe_nr, int periode_type_nr,
          int fravaerskode_nr_helligdag, int fravaerskode_nr_skoft,
          string lonnsgruppe_navn,
          int lonnsgruppe_ot_tast_tillatt, int lonnsgruppe_frav_tast_tillatt,
          double lonnsgruppe_halv_fravdag, double lonnsgruppe_hel_fravdag,
          long prosentsats_for_ot1, long prosentsats_for_ot2,
          long prosentsats_for_ot3, long prosentsats_for_ot4, long prosentsats_for_ot5,
          int kategori_saldo_1, int kategori_saldo_2, int kategori_saldo_3, int kategori_saldo_4,
          int saldo_visning, int lonnsgruppe_frav_utvidet, int overtid_for_etter
          , int sykeavtale_nr, int ot_regeloppsett_nr, int godkjenn_egne_dager, List<int> deadlineSetups)
      {
         _lonnsgruppe_nr = lonnsgruppe_nr;
         _periode_type_nr = periode_type_nr;
         _fravaerskode_nr_helligdag = fravaerskode_nr_helligdag;
         _fravaerskode_nr_skoft = fravaerskode_nr_skoft;
         _lonnsgruppe_navn = lonnsgruppe_navn; //Lonnsgruppenavn = 1-80 tegn.
         _lonnsgruppe_ot_tast_tillatt = lonnsgruppe_ot_tast_tillatt;
         _lonnsgruppe_frav_tast_tillatt = lonnsgruppe_frav_tast_tillatt;
         _lonnsgruppe_halv_fravdag = lonnsgruppe_halv_fravdag;
         _lonnsgruppe_hel_fravdag = lonnsgruppe_hel_fravdag;
         _saldo_visning = saldo_visning;
         _prosentsats_for_ot1 = prosentsats_for_ot1;
         _prosentsats_for_ot2 = prosentsats_for_ot2;
         _prosentsats_for_ot3 = prosentsats_for_ot3;
         _prosentsats_for_ot4 = prosentsats_for_ot4;
         _prosentsats_for_ot5 = prosentsats_for_ot5;
         _kategori_saldo_1 = kategori_saldo_1;
         _kategori_saldo_2 = kategori_saldo_2;
         _kategori_saldo_3 = kategori_saldo_3;
         _kategori_saldo_4 = kategori_saldo_4;
         _lonnsgruppe_frav_utvidet = lonnsgruppe_frav_utvidet;
         _overtid_for_etter = overtid_for_etter;
         _sykeavtale_nr = sykeavtale_nr;
         _ot_regeloppsett_nr = ot_regeloppsett_nr;
         _godkjenn_egne_dager = godkjenn_egne_dager;
         _deadlineSetupList = deadlineSetups;

         _isChanged = false;
         _isNew = false;
      }
      #endregion

      public int LonnsgruppeNr
      {
         get
         {
            return _lonnsgruppe_nr;
         }
         // The same compare-then-store pattern is used by every data property below: assigning the
         // value already held leaves the record clean.
         set
         {
            if (_lonnsgruppe_nr != value) _isChanged = true;
            _lonnsgruppe_nr = value;
         }
      }

      /// <summary>
      /// When validation runs, it accepts 0 through int.MaxValue inclusive. The setter itself
      /// stores any int, so an out-of-range value is only reported once a caller validates the
      /// record.
      /// </summary>
      [RangeValidator(0, RangeBoundaryType.Inclusive, 2147483647, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
      public int PeriodeTypeNr
      {
         get
         {
            return _periode_type_nr;
         }
         set
         {
            if (_periode_type_nr != value) _isChanged = true;
            _periode_type_nr = value;
         }
      }

      public int FravaerskodeNrHelligdag
      {
         get
         {
            return _fravaerskode_nr_helligdag;
         }
         set
         {
            if (_fravaerskode_nr_helligdag != value) _isChanged = true;
            _fravaerskode_nr_helligdag = value;
         }
      }

      public int FravaerskodeNrSkoft
      {
         get
         {
            return _fravaerskode_nr_skoft;
         }
         set
         {
            if (_fravaerskode_nr_skoft != value) _isChanged = true;
            _fravaerskode_nr_skoft = value;
         }
      }

      /// <summary>
      /// The length rule applies only when validation runs; the setter stores any string, null
      /// included. It compares by string value, so assigning an equal string does not mark the
      /// record changed.
      /// </summary>
      [StringLengthValidator(1, 80, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
      public string LonnsgruppeNavn
      {
         get
         {
            return _lonnsgruppe_navn;
         }
         set
         {
            if (_lonnsgruppe_navn != value) _isChanged = true;
            _lonnsgruppe_navn = value;
         }
      }

      /// <summary>
      /// The getter hands out the live list, not a copy.
      /// </summary>
      public List<int> DeadlineSetups
      {
         get
         {
            return _deadlineSetupList;
         }
         set
         {
            // Compares references, not contents. Adding to or removing from the returned list
            // leaves _isChanged false, and assigning a different list object marks the record
            // changed even when it holds the same numbers.
            if (_deadlineSetupList != value) _isChanged = true;
            _deadlineSetupList = value;
         }
      }

      public int LonnsgruppeOtTastTillatt
      {
         get
         {
            return _lonnsgruppe_ot_tast_tillatt;
         }
         set
         {
            if (_lonnsgruppe_ot_tast_tillatt != value) _isChanged = true;
            _lonnsgruppe_ot_tast_tillatt = value;
         }
      }

      public int LonnsgruppeFravTastTillatt
      {
         get
         {
            return _lonnsgruppe_frav_tast_tillatt;
         }
         set
         {
            if (_lonnsgruppe_frav_tast_tillatt != value) _isChanged = true;
            _lonnsgruppe_frav_tast_tillatt = value;
         }
      }

      public double LonnsgruppeHalvFravdag
      {
         get
         {
            return _lonnsgruppe_halv_fravdag;
         }
         set
         {
            // An exact double comparison, so a value that differs only by a tiny rounding
            // remainder still marks the record changed.
            if (_lonnsgruppe_halv_fravdag != value) _isChanged = true;
            _lonnsgruppe_halv_fravdag = value;
         }
      }

      public double LonnsgruppeHelFravdag
      {
         get
         {
            return _lonnsgruppe_hel_fravdag;
         }
         set
         {
            if (_lonnsgruppe_hel_fravdag != value) _isChanged = true;
            _lonnsgruppe_hel_fravdag = value;
         }
      }

      public long ProsentsatsForOt1
      {
         get
         {
            return _prosentsats_for_ot1;
         }
         set
         {
            if (_prosentsats_for_ot1 != value) _isChanged = true;
            _prosentsats_for_ot1 = value;
         }
      }

      public long ProsentsatsForOt2
      {
         get
         {
            return _prosentsats_for_ot2;
         }
         set
         {
            if (_prosentsats_for_ot2 != value) _isChanged = true;
            _prosentsats_for_ot2 = value;
         }
      }

      public long ProsentsatsForOt3
      {
         get
         {
            return _prosentsats_for_ot3;
         }
         set
         {
            if (_prosentsats_for_ot3 != value) _isChanged = true;
            _prosentsats_for_ot3 = value;
         }
      }

      public long ProsentsatsForOt4
      {
         get
         {
            return _prosentsats_for_ot4;
         }
         set
         {
            if (_prosentsats_for_ot4 != value) _isChanged = true;
            _prosentsats_for_ot4 = value;
         }
      }

      public long ProsentsatsForOt5
      {
         get
         {
            return _prosentsats_for_ot5;
         }
         set
         {
            if (_prosentsats_for_ot5 != value) _isChanged = true;
            _prosentsats_for_ot5 = value;
         }
      }

      public int KategoriSaldo1
      {
         get
         {
            return _kategori_saldo_1;
         }
         set
         {
            if (_kategori_saldo_1 != value) _isChanged = true;
            _kategori_saldo_1 = value;
         }
      }

      public int KategoriSaldo2
      {
         get
         {
            return _kategori_saldo_2;
         }
         set
         {
            if (_kategori_saldo_2 != value) _isChanged = true;
            _kategori_saldo_2 = value;
         }
      }

      public int KategoriSaldo3
      {
         get
         {
            return _kategori_saldo_3;
         }
         set
         {
            if (_kategori_saldo_3 != value) _isChanged = true;
            _kategori_saldo_3 = value;
         }
      }

      public int KategoriSaldo4
      {
         get
         {
            return _kategori_saldo_4;
         }
         set
         {
            if (_kategori_saldo_4 != value) _isChanged = true;
            _kategori_saldo_4 = value;
         }
      }

      public int SaldoVisning
      {
         get
         {
            return _saldo_visning;
         }
         set
         {
            if (_saldo_visning != value) _isChanged = true;
            _saldo_visning = value;
         }
      }

      public int LonnsgruppeFravUtvidet
      {
         get
         {
            return _lonnsgruppe_frav_utvidet;
         }
         set
         {
            if (_lonnsgruppe_frav_utvidet != value) _isChanged = true;
            _lonnsgruppe_frav_utvidet = value;
         }
      }

      public int OvertidForEtter
      {
         get
         {
            return _overtid_for_etter;
         }
         set
         {
            if (_overtid_for_etter != value) _isChanged = true;
            _overtid_for_etter = value;
         }
      }

      public int SykeavtaleNr
      {
         get
         {
            return _sykeavtale_nr;
         }
         set
         {
            if (_sykeavtale_nr != value) _isChanged = true;
            _sykeavtale_nr = value;
         }
      }

      public int OtRegeloppsettNr
      {
         get
         {
            return _ot_regeloppsett_nr;
         }
         set
         {
            if (_ot_regeloppsett_nr != value) _isChanged = true;
            _ot_regeloppsett_nr = value;
         }
      }

      public int GodkjennEgneDager
      {
         get
         {
            return _godkjenn_egne_dager;
         }
         set
         {
            if (_godkjenn_egne_dager != value) _isChanged = true;
            _godkjenn_egne_dager = value;
         }
      }

      #region IPersistable Members

      /// <summary>
      /// Assigning here touches no data field, so a caller can mark a record clean or force it
      /// dirty.
      /// </summary>
      public bool IsChanged
      {
         get
         {
            return _isChanged;
         }
         set
         {
            _isChanged = value;
         }
      }
      /// <summary>
      /// Set freely by callers; after construction nothing in the class changes it.
      /// </summary>
      public bool IsNew
      {
         get
         {
            return _isNew;
         }
         set
         {
            _isNew = value;
         }
      }

      #endregion
      #region clean up double OT4 api expose
      /// <summary>
      /// The Or composition passes a value that lies in either range: 0 to 10 inclusive for a real
      /// factor, or double.MinValue up to the unset marker. The second range lets the unset value
      /// double.MinValue through, so an unset factor validates. For example, 2.5 passes the first
      /// range and double.MinValue passes the second.
      /// </summary>
      [ValidatorComposition(CompositionType.Or, MessageTemplateResourceName = "ValidationMustBeBetween0And10", MessageTemplateResourceType = typeof(WinTid))]
      [RangeValidator(0d, RangeBoundaryType.Inclusive, 10d, RangeBoundaryType.Inclusive)]
      [RangeValidator(double.MinValue, RangeBoundaryType.Inclusive, PublicConstants.LONG_MINVALUE_FOR_WINTID, RangeBoundaryType.Inclusive)]
      public double FactorForOt1
      {
         // Divides by 100.0 so that the integer percentage becomes a fractional factor; for
         // example, 250 reads as 2.5. The unset marker is not divided and reads as double.MinValue
         // instead.
         get { return ProsentsatsForOt1 != PublicConstants.LONG_MINVALUE_FOR_WINTID ? ProsentsatsForOt1 / 100.0 : double.MinValue; }
         // The product is rounded to the nearest whole number before the cast to long, so 1.15
         // becomes 115.
         // double.MinValue maps back to the unset marker, so the value survives a read and write
         // unchanged.
         set { if (value != double.MinValue) ProsentsatsForOt1 = (long)Math.Round(value *100.0); else ProsentsatsForOt1 = PublicConstants.LONG_MINVALUE_FOR_WINTID;}
      }
      /// <summary>
      /// The same mapping and validation as FactorForOt1, applied to the second percentage.
      /// </summary>
      [ValidatorComposition(CompositionType.Or, MessageTemplateResourceName = "ValidationMustBeBetween0And10", MessageTemplateResourceType = typeof(WinTid))]
      [RangeValidator(0d, RangeBoundaryType.Inclusive, 10d, RangeBoundaryType.Inclusive)]
      [RangeValidator(double.MinValue, RangeBoundaryType.Inclusive, PublicConstants.LONG_MINVALUE_FOR_WINTID, RangeBoundaryType.Inclusive)]
      public double FactorForOt2
      {
         get { return ProsentsatsForOt2 != PublicConstants.LONG_MINVALUE_FOR_WINTID ? ProsentsatsForOt2 / 100.0 : double.MinValue; }
         // Writes through ProsentsatsForOt2, so the dirty flag depends on the rounded percentage.
         // Setting 1.504 when 1.5 is stored gives 150.4, which rounds to 150 again and leaves the
         // record unchanged.
         set { if (value != double.MinValue) ProsentsatsForOt2 = (long)Math.Round(value * 100.0); else ProsentsatsForOt2 = PublicConstants.LONG_MINVALUE_FOR_WINTID; }
      }

      [ValidatorComposition(CompositionType.Or, MessageTemplateResourceName = "ValidationMustBeBetween0And10", MessageTemplateResourceType = typeof(WinTid))]
      [RangeValidator(0d, RangeBoundaryType.Inclusive, 10d, RangeBoundaryType.Inclusive)]
      [RangeValidator(double.MinValue, RangeBoundaryType.Inclusive, PublicConstants.LONG_MINVALUE_FOR_WINTID, RangeBoundaryType.Inclusive)]
      public double FactorForOt3
      {
         get { return ProsentsatsForOt3 != PublicConstants.LONG_MINVALUE_FOR_WINTID ? ProsentsatsForOt3 / 100.0 : double.MinValue; }
         // Math.Round rounds to even by default, so a product that lies exactly halfway, such as
         // 0.125 * 100 = 12.5, becomes 12, not 13.
         set { if (value != double.MinValue) ProsentsatsForOt3 = (long)Math.Round(value * 100.0); else ProsentsatsForOt3 = PublicConstants.LONG_MINVALUE_FOR_WINTID; }
      }

      [ValidatorComposition(CompositionType.Or, MessageTemplateResourceName = "ValidationMustBeBetween0And10", MessageTemplateResourceType = typeof(WinTid))]
      [RangeValidator(0d, RangeBoundaryType.Inclusive, 10d, RangeBoundaryType.Inclusive)]
      [RangeValidator(double.MinValue, RangeBoundaryType.Inclusive, PublicConstants.LONG_MINVALUE_FOR_WINTID, RangeBoundaryType.Inclusive)]
      public double FactorForOt4
      {
         get { return ProsentsatsForOt4 != PublicConstants.LONG_MINVALUE_FOR_WINTID ? ProsentsatsForOt4 / 100.0 : double.MinValue; }
         // The fifth percentage has no factor property, so ProsentsatsForOt5 is read and written
         // only in whole percent.
         set { if (value != double.MinValue) ProsentsatsForOt4 = (long)Math.Round(value * 100.0); else ProsentsatsForOt4 = PublicConstants.LONG_MINVALUE_FOR_WINTID; }
      }
      #endregion

      #region Public methods

      /// <summary>
      /// Goes through the full constructor, so the copy always starts as not new and unchanged,
      /// whatever this record's flags are. The deadline list is rebuilt with Select and ToList, so
      /// changes to the copy's list do not reach this record's list. DeadlineSetups must not be
      /// null here, because Select throws on a null source.
      /// </summary>
      public LonnsgruppeCargo Copy()
      {
         return new LonnsgruppeCargo(LonnsgruppeNr, PeriodeTypeNr,
                                                    FravaerskodeNrHelligdag, FravaerskodeNrSkoft,
                                                    LonnsgruppeNavn,
                                                    LonnsgruppeOtTastTillatt, LonnsgruppeFravTastTillatt,
                                                    LonnsgruppeHalvFravdag, LonnsgruppeHelFravdag,
                                                    ProsentsatsForOt1, ProsentsatsForOt2, ProsentsatsForOt3,
                                                    ProsentsatsForOt4, ProsentsatsForOt5, KategoriSaldo1,
                                                    KategoriSaldo2, KategoriSaldo3, KategoriSaldo4, SaldoVisning,
                                                    LonnsgruppeFravUtvidet, OvertidForEtter, SykeavtaleNr,
                                                    OtRegeloppsettNr, GodkjennEgneDager, DeadlineSetups.Select(x => x).ToList());
      }

      /// <summary>
      /// Satisfies ICloneable by returning the result of Copy typed as object, so callers must cast
      /// it back to LonnsgruppeCargo.
      /// </summary>
      public object Clone()
      {
         return Copy();
      }

      #endregion
   }
}
