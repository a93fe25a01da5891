/*
 * Reads rows from an IDataReader and exposes DelNr and DelNavn as strings, two category integers,
 * four flags converted by DataHelper.Int2bool and a help text. Column slots come from
 * DataReaderWrapper's indexArray, addressed by fixed positions 0 to 8 that match DelerReaderEnum.
 */
namespace Calmeria.DataAccess.Grunndata
{
	using log4net;
	using SupportLibrary.Data;

	using System.Data;

	///<summary>
	/// Summary description for DelerReader.
	///</summary>
	public class DelerReader: DataReaderWrapper
	{
		/// <summary>
		/// Declaration order is the contract: the getters below index indexArray with literal
		/// numbers equal to each member's position, so help_text must stay ninth.
		/// </summary>
		enum DelerReaderEnum
		{
			del_nr,
			del_navn,
			del_tildelt_kategori,
			oppdater_kategori,
			type_reisetid,
			reason_text_mandatory,
			use_country_code,
			country_code_mandatory,
			help_text
		}

		public DelerReader(IDataReader reader)
			: base(reader, typeof(DelerReaderEnum))
		{}

		public string DelNr
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[0]]); }
		}

		public string DelNavn
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[1]]); }
		}

		public int DelTildeltKategori
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[2]]); }
		}

		public int OppdaterKategori
		{
			get{ return DataHelper.Null2IntMin(dataReader[indexArray[3]]); }
		}

		public bool TypeReisetid
		{
			get{ return DataHelper.Int2bool(dataReader[indexArray[4]]); }
		}
		public bool ReasonTextMandatory
		{
			get{ return DataHelper.Int2bool(dataReader[indexArray[5]]); }
		}
		public bool UseCountryCode
		{
			get{ return DataHelper.Int2bool(dataReader[indexArray[6]]); }
		}
		public bool CountryCodeMandatory
		{
			get{ return DataHelper.Int2bool(dataReader[indexArray[7]]); }
		}
		public string HelpText
		{
			get{ return DataHelper.Null2EmptyString(dataReader[indexArray[8]]); }
		}
	}
}
