/*
 * Turns rows from an IDataReader into typed properties; each reader declares a private enum and
 * reads every column through the indexArray slot at that enum member's ordinal. One reader covers
 * registration types and their block layouts, turning one-letter codes into block data type and
 * alignment values and throwing NotSupportedException on any code it does not know. The other
 * reader exposes rows of received commands, with NULL text turned into empty strings.
 */
using Calmeria.Cargo.DataCollection;
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess.DataCollection
{


	#region BCommRegistrationTypeReader

	internal class BCommRegistrationTypeReader : DataReaderWrapper
	{
		/// <summary>
		/// The member order fixes the indexArray slot each property reads, so reordering or
		/// inserting members changes which column every later property returns.
		/// </summary>
		private enum ReaderEnum
		{
			stempling_type,
			stempling_type_navn,
			st_blokker_navn,
			st_blokker_fra_pos,
			st_blokker_lengde,
			st_blokker_type,
			st_blokker_fyll,
			st_blokker_justering
		};
		
		public BCommRegistrationTypeReader(IDataReader reader) : base(reader, typeof(ReaderEnum)) {}

		/// <summary>
		/// Enum.Parse ignores case here; a DBNull value fails the string cast, and a name not in
		/// the enum makes Enum.Parse throw ArgumentException.
		/// </summary>
		public BCommRegistrationTypeEnum RegistrationType => (BCommRegistrationTypeEnum)Enum.Parse(typeof(BCommRegistrationTypeEnum), (string)dataReader[indexArray[(int)ReaderEnum.stempling_type]], true);
		public string RegistrationTypeName => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.stempling_type_navn]]);
		public string BlockName => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.st_blokker_navn]]);
		/// <summary>
		/// Convert.ToInt16 throws on DBNull, and on values outside -32768 to 32767.
		/// </summary>
		public Int16 Start => Convert.ToInt16(dataReader[indexArray[(int)ReaderEnum.st_blokker_fra_pos]]);
		public Int16 Length => Convert.ToInt16(dataReader[indexArray[(int)ReaderEnum.st_blokker_lengde]]);
		public RegistrationBlockDataTypeEnum BlockDataType
		{
			get
			{
				// A NULL type becomes "" before the switch, so it reaches the default branch and
				// throws.
				switch(DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.st_blokker_type]]))
				{
					case "A":
						return RegistrationBlockDataTypeEnum.Alphanumeric;
					case "D":
						return RegistrationBlockDataTypeEnum.Date;
					case "N":
						return RegistrationBlockDataTypeEnum.Number;
					case "T":
						return RegistrationBlockDataTypeEnum.Time;
					default:
						throw new NotSupportedException("An unexpected Blocktype in st_blokker.st_blokker.type: " + DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.st_blokker_type]]));
				}
			}
		}
		public string FillChar
		{
			get
			{
				// Unlike the other text columns, a NULL fill is returned as null rather than "",
				// so callers can tell a missing fill from an empty one.
				if (dataReader[indexArray[(int)ReaderEnum.st_blokker_fyll]] == null || dataReader[indexArray[(int)ReaderEnum.st_blokker_fyll]] == DBNull.Value) return null;
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.st_blokker_fyll]]);
			}
		}
		public RegistrationBlockAlignmentEnum Alignment
		{
			get
			{
				switch(DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.st_blokker_justering]]))
				{
					case "V":
						return RegistrationBlockAlignmentEnum.Left;
					// NULL is turned into "" before the switch, so a missing alignment falls into
					// the right-aligned case together with "A" and "H".
					case "":
					case "A":	//null -> default -> center
					case "H":
						return RegistrationBlockAlignmentEnum.Right;
					default:
						throw new NotSupportedException("Unexpected Alignmentype in the DB - " + DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.st_blokker_justering]]));
				}
			}
		}
	}
	#endregion BCommRegistrationTypeReader


	#region DataCollectionCommandReader

	internal class DataCollectionCommandReader : DataReaderWrapper
	{
		private enum ReaderEnum
		{
			Received,
			Username,
			Hostname,
			Command
		};

		public DataCollectionCommandReader(IDataReader reader) : base(reader, typeof(ReaderEnum)) { }

		public DateTime Received => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ReaderEnum.Received]]);
		public string UserName => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.Username]]);
		public string HostName => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.Hostname]]);
		public string CommandLine => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.Command]]);
	}
	#endregion DataCollectionCommandReader
}
