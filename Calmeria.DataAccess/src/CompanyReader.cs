/*
 * Reads company rows from an IDataReader as typed properties on top of DataReaderWrapper, using
 * the nested enum to locate each column through indexArray. Identity and address fields come back
 * as strings through Null2EmptyString. Numeric settings go through Null2IntMin or Null2doubleMin,
 * and the self-declared rule date goes through Null2EmptyDateTime. Each get reads the reader's
 * current row afresh, so the reader must first be positioned with Read.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
	public class CompanyReader : DataReaderWrapper
	{

		public CompanyReader(IDataReader reader)
			: base(reader, typeof(CompanyReaderEnum))
		{
		}


		public int CompanyId
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CompanyReaderEnum.firma_nr]]); }
		}

		public string Name
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CompanyReaderEnum.firma_navn]]); }
		}

		/// <summary>
		/// This is the only double here; it uses Null2doubleMin, unlike the Null2doubleZero used
		/// for NumberOfDays in BeregningsskjemaReader.
		/// </summary>
		public double SickChildMaxHours
		{
			get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)CompanyReaderEnum.syktb_maks_timer]]); }
		}

		public int SickChildMaxDays
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CompanyReaderEnum.syktb_maks]]); }
		}

		public int SickChildType
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CompanyReaderEnum.syktb_sjekktype]]); }
		}

		public string RegistrationNumber
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CompanyReaderEnum.firma_foretaks_nr]]); }
		}

		public string VisitingAddress
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CompanyReaderEnum.firma_besok_adresse]]); }
		}

		public string MailAddress
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CompanyReaderEnum.firma_post_adresse]]); }
		}

		public string ZipCode
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CompanyReaderEnum.firma_post_nr]]); }
		}

		public string Location
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CompanyReaderEnum.firma_post_sted]]); }
		}

		public string PhoneNumber
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CompanyReaderEnum.firma_telefon_nr]]); }
		}

		public string FaxNumber
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CompanyReaderEnum.firma_telefax_nr]]); }
		}

		public string BankAccountNumber
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CompanyReaderEnum.firma_bankkonto_nr]]); }
		}

		public string PostgiroNr
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CompanyReaderEnum.firma_postgiro_nr]]); }
		}

		public int CostCenterSetupId
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CompanyReaderEnum.ks_oppsett_nr]]); }
		}

		/// <summary>
		/// Returns the bruk_aarsak column as an int through Null2IntMin, not as text.
		/// </summary>
		public int ReasonText
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CompanyReaderEnum.bruk_aarsak]]); }
		}

		public int ExtraDefault
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CompanyReaderEnum.var_default]]); }
		}

		public int SelfDeclaredSickAgreement
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CompanyReaderEnum.egn_regel]]); }
		}

		public DateTime SelfDeclaredAgreementFromDate
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CompanyReaderEnum.egn_regel_fradato]]); }
		}

		/// <summary>
		/// This is the only nullable property in this reader: the value goes through
		/// Object2NullableLong and is returned as long? rather than being replaced by a sentinel.
		/// </summary>
		public long? GuestWorkerId
		{
			get { return DataHelper.Object2NullableLong(dataReader[indexArray[(int)CompanyReaderEnum.guest_worker_id]]); }
		}

		/// <summary>
		/// The values run from 0 to 19 without gaps but do not follow the property declaration
		/// order. For example, SickChildMaxHours is declared third yet reads slot 17
		/// (syktb_maks_timer), and SickChildType reads slot 16. Each getter is tied to its slot
		/// only through this numbering.
		/// </summary>
		enum CompanyReaderEnum
		{
			firma_nr = 0,
			firma_navn = 1,
			firma_foretaks_nr = 2,
			firma_besok_adresse = 3,
			firma_post_adresse = 4,
			firma_post_nr = 5,
			firma_post_sted = 6,
			firma_telefon_nr = 7,
			firma_telefax_nr = 8,
			firma_bankkonto_nr = 9,
			firma_postgiro_nr = 10,
			ks_oppsett_nr = 11,
			bruk_aarsak = 12,
			var_default = 13,
			egn_regel = 14,
			egn_regel_fradato = 15,
			syktb_sjekktype = 16,
			syktb_maks_timer = 17,
			syktb_maks = 18,
			guest_worker_id=19,
		}
	}
}
