/*
 * Gives typed access to the current row of a password-rules result. The enum and the reader go to
 * DataReaderWrapper, and each property looks up its column through indexArray at the enum ordinal,
 * then converts the value with a DataHelper function. PasswordRulesSqlDB wraps its reader in one
 * of these and reads every property for each row.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Sikkerhet
{
	public class PasswordRulesReader : DataReaderWrapper
	{
		/// <summary>
		/// Each of the 16 members is read by exactly one property below, and the getters depend
		/// only on each member's ordinal.
		/// </summary>
		enum PasswordRulesReaderEnum
		{
			OppsettId,
			Navn,
			MinLengde,
			MaksForsok,
			IkkeSkandinaviskeTegn,
			StoreBokstaver,
			SmaaBokstaver,
			Siffer,
			KontrolTegn,
			MaxFravaerendeReglerForInnhold,
			AntallDagersGyldighet,
			AntallDagerSperretForBytte,
			Varsling,
			RegelTekst,
			SistEndretAv,
			SistEndret
		}

		public PasswordRulesReader(IDataReader reader)
			: base(reader, typeof(PasswordRulesReaderEnum))
		{}

		/// <summary>
		/// Numeric settings use Null2IntMin: OppsettId, the length and attempt limits,
		/// OmitRequirements and the three day counts.
		/// </summary>
		public int OppsettId { get{ return DataHelper.Null2IntMin(dataReader[indexArray[(int)PasswordRulesReaderEnum.OppsettId]]); } }
		public string Name { get{ return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PasswordRulesReaderEnum.Navn]]); } }
		public int MinimumPasswordLength { get{ return DataHelper.Null2IntMin(dataReader[indexArray[(int)PasswordRulesReaderEnum.MinLengde]]); } }
		public int UnsuccessfullAttemptsLimit { get{ return DataHelper.Null2IntMin(dataReader[indexArray[(int)PasswordRulesReaderEnum.MaksForsok]]); } }
		/// <summary>
		/// The four character-class settings become bools through Int2bool.
		/// </summary>
		public bool BlockScandinavianLetters { get{ return DataHelper.Int2bool(dataReader[indexArray[(int)PasswordRulesReaderEnum.IkkeSkandinaviskeTegn]]); } }
		public bool OneCapitalLetter { get{ return DataHelper.Int2bool(dataReader[indexArray[(int)PasswordRulesReaderEnum.StoreBokstaver]]); } }
		public bool OneSmallLetter { get{ return DataHelper.Int2bool(dataReader[indexArray[(int)PasswordRulesReaderEnum.SmaaBokstaver]]); } }
		public bool OneNumber { get{ return DataHelper.Int2bool(dataReader[indexArray[(int)PasswordRulesReaderEnum.Siffer]]); } }
		/// <summary>
		/// SpecialCharacters is text, not a flag, and is read with Null2EmptyString like Name,
		/// HelpText and LastChangedBy.
		/// </summary>
		public string SpecialCharacters { get{ return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PasswordRulesReaderEnum.KontrolTegn]]); } }
		public int OmitRequirements { get{ return DataHelper.Null2IntMin(dataReader[indexArray[(int)PasswordRulesReaderEnum.MaxFravaerendeReglerForInnhold]]); } }
		public int DaysToChangePassword { get{ return DataHelper.Null2IntMin(dataReader[indexArray[(int)PasswordRulesReaderEnum.AntallDagersGyldighet]]); } }
		public int DaysNotToChangePasswordSinceLastChange { get{ return DataHelper.Null2IntMin(dataReader[indexArray[(int)PasswordRulesReaderEnum.AntallDagerSperretForBytte]]); } }
		public int DaysAlertToChangePassword { get{ return DataHelper.Null2IntMin(dataReader[indexArray[(int)PasswordRulesReaderEnum.Varsling]]); } }
		public string HelpText { get{ return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PasswordRulesReaderEnum.RegelTekst]]); } }
		public string LastChangedBy { get{ return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PasswordRulesReaderEnum.SistEndretAv]]); } }
		/// <summary>
		/// LastChanged is the only date here and is converted with Null2EmptyDateTime.
		/// </summary>
		public System.DateTime LastChanged { get{ return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)PasswordRulesReaderEnum.SistEndret]]); } }
	}
}
