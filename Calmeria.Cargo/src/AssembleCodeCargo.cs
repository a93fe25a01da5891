/*
 * Holds one assembled absence code: a code number, a category, the absence code and a second
 * absence code used from the next day onward, and records whether any of the three parts has been
 * replaced. Each setter ORs a != comparison into _isChanged, so the flag stays set until a caller
 * clears it through IsChanged. CopyAbsenceCodeSettingsToTomorrowCodeSettings pushes the settings
 * of AbsenceCode onto AbsenceTomorrowCode.
 */
using System;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Cargoklasse for Fravaerskode
	/// </summary>
	[Serializable]
	public class AssembleCodeCargo : IPersistable
	{
		#region Private variables
		/// <summary>
		/// The copy method writes this into FremtidigFravaerskode of the tomorrow code instead of
		/// taking a value from AbsenceCode.
		/// </summary>
		private const int AbsenceFromTomorrow = 1;

		private bool _isChanged = false;
		private KategoriCargo _category = null;
		private FravaerskodeCargo _absenceCode = null;
		private FravaerskodeCargo _absenceTomorrowCode = null;
		/// <summary>
		/// Readonly and set only by the constructor with arguments; -1 is the marker IsNew tests
		/// for, so the default constructor always yields a new object.
		/// </summary>
		private readonly int _code_nr = -1;

		#endregion //Private variables

		#region Construstors

		/// <summary>
		/// Creates empty parts so the copy method has non-null objects to read and write.
		/// </summary>
		public AssembleCodeCargo()
		{
			_category = new KategoriCargo();
			_absenceCode = new FravaerskodeCargo();
			_absenceTomorrowCode = new FravaerskodeCargo();
		}

		/// <summary>
		/// Konstruktér og returnér et fraværskodeobjekt.
		/// </summary>
		/// <param name="codeNr"></param>
		/// <param name="absenceCode"></param>
		/// <param name="category"></param>
		/// <param name="absenceTomorrowCode"></param>
		public AssembleCodeCargo(int codeNr, FravaerskodeCargo absenceCode, KategoriCargo category, FravaerskodeCargo absenceTomorrowCode)
		{
			// Arguments are stored as given, so a null absence code or tomorrow code makes the
			// copy method throw NullReferenceException.
			_code_nr = codeNr;

			_absenceCode = absenceCode;
			_absenceTomorrowCode = absenceTomorrowCode;
			_category = category;
			_isChanged = false;
		}

		#endregion Construtors

		#region IPersisitance Contract Properties

		public int CodeNr { get { return _code_nr; } }
		/// <summary>
		/// Assigning a value that compares equal leaves the flag as it was, and editing properties
		/// inside the held code does not set it.
		/// </summary>
		public FravaerskodeCargo AbsenceCode { get { return _absenceCode; } set { _isChanged |= (_absenceCode != value); _absenceCode = value; } }
		public FravaerskodeCargo AbsenceTomorrowCode { get { return _absenceTomorrowCode; } set { _isChanged |= (_absenceTomorrowCode != value); _absenceTomorrowCode = value; } }
		public KategoriCargo Category { get { return _category; } set { _isChanged |= (_category != value); _category = value; } }
		public bool IsChanged { get { return _isChanged; } set { _isChanged = value; } }
		public bool IsNew { get { return _code_nr == -1; } }

		#endregion IPersisitance Contract Properties

		#region update methods

		/// <summary>
		/// Changes only the contents of AbsenceTomorrowCode, not the reference, so this object's
		/// _isChanged is not set by the copy.
		/// </summary>
		public void CopyAbsenceCodeSettingsToTomorrowCodeSettings()
		{
			AbsenceTomorrowCode.KategoriNr = AbsenceCode.KategoriNr;
			AbsenceTomorrowCode.OppdaterFleks = AbsenceCode.OppdaterFleks;
			AbsenceTomorrowCode.OppdaterFleksUtenGrense = AbsenceCode.OppdaterFleksUtenGrense;
			AbsenceTomorrowCode.OppdaterNormaltid = AbsenceCode.OppdaterNormaltid;
			AbsenceTomorrowCode.OppdaterTillegg = AbsenceCode.OppdaterTillegg;
			AbsenceTomorrowCode.OppdaterOvertid = AbsenceCode.OppdaterOvertid;
			AbsenceTomorrowCode.BegrensetFravaer = AbsenceCode.BegrensetFravaer;
			AbsenceTomorrowCode.Bilde = AbsenceCode.Bilde;
			AbsenceTomorrowCode.TessKode = AbsenceCode.TessKode;
			AbsenceTomorrowCode.KategoriNr = AbsenceCode.KategoriNr;
			AbsenceTomorrowCode.TrekkKategoriNr = AbsenceCode.TrekkKategoriNr;
			AbsenceTomorrowCode.FremtidigFravaerskode = AbsenceFromTomorrow;
			AbsenceTomorrowCode.OppdaterProd = AbsenceCode.OppdaterProd;
			AbsenceTomorrowCode.FravaerskodeHalvFravdag = AbsenceCode.FravaerskodeHalvFravdag;
			AbsenceTomorrowCode.FravaerskodeHelFravdag = AbsenceCode.FravaerskodeHelFravdag;
			AbsenceTomorrowCode.FravaerskodeSentInn = AbsenceCode.FravaerskodeSentInn;
			AbsenceTomorrowCode.OppdaterSumtid = AbsenceCode.OppdaterSumtid;
			AbsenceTomorrowCode.OverstyrHellig = AbsenceCode.OverstyrHellig;
			AbsenceTomorrowCode.BegrensTilDag = AbsenceCode.BegrensTilDag;
			AbsenceTomorrowCode.ErstattTillegg = AbsenceCode.ErstattTillegg;
			AbsenceTomorrowCode.KunIKtid = AbsenceCode.KunIKtid;
			AbsenceTomorrowCode.UtenPause = AbsenceCode.UtenPause;
			AbsenceTomorrowCode.ReasonTextMandatory = AbsenceCode.ReasonTextMandatory;
            AbsenceTomorrowCode.PrivateAppointment = AbsenceCode.PrivateAppointment;
        }

        #endregion update methods
    }
}
