/*
 * Holds a MinMaks record with change tracking. It has a number and a name, two int lengths, paired
 * minimum and maximum DateTime values for the norm and four OT levels, and several int settings.
 * Each data setter raises _isChanged only when the new value differs, and only the IsChanged
 * setter lowers it again. Whether the record counts as new is decided at construction by whether
 * its number equals int.MinValue. Through IDisplayItem it exposes the number and the name as a
 * read-only value and text pair.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Grunndata
{
   [Serializable]
   public class MinMaksCargo : IPersistable, IDisplayItem
   {
      /// <summary>
      /// Starts at the shared unset marker. The constructors decide IsNew by comparing the number
      /// with int.MinValue, not with this marker.
      /// </summary>
      private int _min_maks_nr = PublicConstants.INT_MINVALUE_FOR_WINTID;
      private string _min_maks_navn = string.Empty;
      /// <summary>
      /// These two lengths, and the two int fields _for_arbtid and _etter_arbtid, have no
      /// initializer and start at 0.
      /// </summary>
      private int _min_bruk_arb_lengde;
      private int _maks_bruk_arb_lengde;
      /// <summary>
      /// Each of the eleven DateTime fields calls DATETIME_MINVALUE_FOR_WINTID on its own, so all
      /// of them start at the value that method returns.
      /// </summary>
      private DateTime _min_norm = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      private DateTime _maks_norm = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      private DateTime _min_ot1 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      private DateTime _maks_ot1 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      private DateTime _min_ot2 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      private DateTime _maks_ot2 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      private DateTime _min_ot3 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      private DateTime _maks_ot3 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      private DateTime _min_ot4 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      private DateTime _maks_ot4 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      private DateTime _min_ot_grense = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      private int _min_ot_til_kat = PublicConstants.INT_MINVALUE_FOR_WINTID;
      private int _for_arbtid;
      private int _etter_arbtid;

      private int _norm_over_til = 11; //0 - Kun Min, 1 - Kun maks og 11 - BEGGE

      private bool _isChanged;
      private bool _isNew;

      #region Constructor/ Destructor - Not implemented

      /// <summary>
      /// IsNew is taken from the number's initializer: it is true only when that value equals
      /// int.MinValue.
      /// </summary>
      public MinMaksCargo()
      {
         _isNew = _min_maks_nr == int.MinValue;
      }

      /// <summary>
      /// Assigns every field directly, so no assignment raises the dirty flag, and the default of
      /// 11 for _norm_over_til is replaced by the argument. IsNew follows the number passed in:
      /// int.MinValue gives a new record, and any other number gives an existing one.
      /// </summary>
      public MinMaksCargo(int min_maks_nr, string min_maks_navn, int min_bruk_arb_lengde, int maks_bruk_arb_lengde,
          DateTime min_norm, DateTime maks_norm, DateTime min_ot1, DateTime maks_ot1,
          DateTime min_ot2, DateTime maks_ot2, DateTime min_ot3,
          DateTime maks_ot3, DateTime min_ot4, DateTime maks_ot4, DateTime min_ot_grense, int min_ot_til_kat, int for_arbtid,
          int etter_arbtid, int norm_over_til)
      {
         _min_maks_nr = min_maks_nr;
         _min_maks_navn = min_maks_navn; //Min_Maks_navn = 1-80 tegn.
         _min_bruk_arb_lengde = min_bruk_arb_lengde;
         _maks_bruk_arb_lengde = maks_bruk_arb_lengde;
         _min_norm = min_norm;
         _maks_norm = maks_norm;
         _min_ot1 = min_ot1;
         _maks_ot1 = maks_ot1;
         _min_ot2 = min_ot2;
         _maks_ot2 = maks_ot2;
         _min_ot3 = min_ot3;
         _maks_ot3 = maks_ot3;
         _min_ot4 = min_ot4;
         _maks_ot4 = maks_ot4;
         _min_ot_grense = min_ot_grense;
         _min_ot_til_kat = min_ot_til_kat;
         _for_arbtid = for_arbtid;
         _etter_arbtid = etter_arbtid;
         _norm_over_til = norm_over_til;

         _isNew = _min_maks_nr == int.MinValue;
         _isChanged = false;
      }
      #endregion

      public int MinMaksNr
      {
         get
         {
            return _min_maks_nr;
         }
         set
         {
            // MinMaksNr is kept separate from the new flag. Changing the number marks the record
            // changed, but IsNew keeps the value it got at construction.
            if (_min_maks_nr != value) _isChanged = true;
            _min_maks_nr = value;
         }
      }

      /// <summary>
      /// The 1 to 80 length rule is checked only when validation runs. DisplayText returns this
      /// same field.
      /// </summary>
      [StringLengthValidator(1, 80, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
      public string MinMaksNavn
      {
         get
         {
            return _min_maks_navn;
         }
         set
         {
            if (_min_maks_navn != value) _isChanged = true;
            _min_maks_navn = value;
         }
      }

      public int MinBrukArbLengde
      {
         get
         {
            return _min_bruk_arb_lengde;
         }
         set
         {
            if (_min_bruk_arb_lengde != value) _isChanged = true;
            _min_bruk_arb_lengde = value;
         }
      }

      public int MaksBrukArbLengde
      {
         get
         {
            return _maks_bruk_arb_lengde;
         }
         set
         {
            if (_maks_bruk_arb_lengde != value) _isChanged = true;
            _maks_bruk_arb_lengde = value;
         }
      }

      public DateTime MinNorm
      {
         get
         {
            return _min_norm;
         }
         set
         {
            // DateTime equality compares ticks only and ignores Kind, so assigning the same
            // instant with a different Kind does not mark the record changed.
            if (_min_norm != value) _isChanged = true;
            _min_norm = value;
         }
      }

      public DateTime MaksNorm
      {
         get
         {
            return _maks_norm;
         }
         set
         {
            if (_maks_norm != value) _isChanged = true;
            _maks_norm = value;
         }
      }

      public DateTime MinOt1
      {
         get
         {
            return _min_ot1;
         }
         set
         {
            if (_min_ot1 != value) _isChanged = true;
            _min_ot1 = value;
         }
      }

      public DateTime MaksOt1
      {
         get
         {
            return _maks_ot1;
         }
         set
         {
            if (_maks_ot1 != value) _isChanged = true;
            _maks_ot1 = value;
         }
      }

      public DateTime MinOt2
      {
         get
         {
            return _min_ot2;
         }
         set
         {
            if (_min_ot2 != value) _isChanged = true;
            _min_ot2 = value;
         }
      }

      public DateTime MaksOt2
      {
         get
         {
            return _maks_ot2;
         }
         set
         {
            if (_maks_ot2 != value) _isChanged = true;
            _maks_ot2 = value;
         }
      }

      public DateTime MinOt3
      {
         get
         {
            return _min_ot3;
         }
         set
         {
            if (_min_ot3 != value) _isChanged = true;
            _min_ot3 = value;
         }
      }

      public DateTime MaksOt3
      {
         get
         {
            return _maks_ot3;
         }
         set
         {
            if (_maks_ot3 != value) _isChanged = true;
            _maks_ot3 = value;
         }
      }

      public DateTime MinOt4
      {
         get
         {
            return _min_ot4;
         }
         set
         {
            if (_min_ot4 != value) _isChanged = true;
            _min_ot4 = value;
         }
      }

      public DateTime MaksOt4
      {
         get
         {
            return _maks_ot4;
         }
         set
         {
            if (_maks_ot4 != value) _isChanged = true;
            _maks_ot4 = value;
         }
      }

      public DateTime MinOtGrense
      {
         get
         {
            return _min_ot_grense;
         }
         set
         {
            if (_min_ot_grense != value) _isChanged = true;
            _min_ot_grense = value;
         }
      }

      public int MinOtTilKat
      {
         get
         {
            return _min_ot_til_kat;
         }
         set
         {
            if (_min_ot_til_kat != value) _isChanged = true;
            _min_ot_til_kat = value;
         }
      }

      public int ForArbtid
      {
         get
         {
            return _for_arbtid;
         }
         set
         {
            if (_for_arbtid != value) _isChanged = true;
            _for_arbtid = value;
         }
      }

      public int EtterArbtid
      {
         get
         {
            return _etter_arbtid;
         }
         set
         {
            if (_etter_arbtid != value) _isChanged = true;
            _etter_arbtid = value;
         }
      }

      public int NormOverTil
      {
         get
         {
            return _norm_over_til;
         }
         set
         {
            // Accepts any int and marks the record changed when it differs from the current code,
            // including from the default 11.
            if (_norm_over_til != value) _isChanged = true;
            _norm_over_til = value;
         }
      }

      #region IPersistable Members

      /// <summary>
      /// Only this setter lowers the dirty flag; assigning here alters no data field.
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
      /// Settable by callers. Nothing in the class works it out again from MinMaksNr after
      /// construction.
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

      #region IDisplayItem Members

      /// <summary>
      /// A read-only view of the number for IDisplayItem. It has no setter, so reading it through
      /// the display interface never marks the record changed.
      /// </summary>
      public int Value
      {
         get
         {
            return _min_maks_nr;
         }
      }

      /// <summary>
      /// Returns the name field as it is, which can be empty or null if it was set that way.
      /// </summary>
      public string DisplayText
      {
         get
         {
            return _min_maks_navn;
         }
      }

      #endregion
   }
}
