/*
 * Gives typed, read-only access to the current row of an IDataReader holding position deviation
 * data. A private enum gives each of the twelve expected columns a slot and a column name, and its
 * type is handed to DataReaderWrapper. Each property reads its column through indexArray and turns
 * the raw value into a .NET type. NULL becomes a fallback value: a min value, an empty string,
 * date or Guid, or zero.
 */
using System;
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess
{
	public class PositionSickLeaveReader : DataReaderWrapper
	{
		/// <summary>
		/// Each member's numeric value is cast to int and used as an index into indexArray, so the
		/// values must stay in step with the order the base class builds from this enum. Adding a
		/// column means adding a member with the next number and its PostgresName.
		/// </summary>
		private enum PositionDeviationReaderEnum
		{
			[PostgresName("ansatt_nr")] ansatt_nr = 0,
			[PostgresName("avviks_nr")] avviks_nr = 1,
			[PostgresName("avvik_fradato")] avvik_fradato = 2,
			[PostgresName("avvik_tildato")] avvik_tildato = 3,
			[PostgresName("avviks_type")] avviks_type = 4,
			[PostgresName("avvik_verdi")] avvik_verdi = 5,
			[PostgresName("avvik_flagg")] avvik_flagg = 6,
			[PostgresName("overfort")] overfort = 7,
			[PostgresName("fast_tilstedetid")] fast_tilstedetid = 8,
			[PostgresName("external_id")] external_id = 9,
			[PostgresName("grouping_id")] grouping_id = 10,
			[PostgresName("date_type")] date_type = 11
		}

		/// <summary>
		/// The reader is not advanced here. The caller moves it to a row before reading properties,
		/// and every property reads the current row.
		/// </summary>
		public PositionSickLeaveReader(System.Data.IDataReader reader) : base(reader, typeof(PositionDeviationReaderEnum))
		{
		}

		/// <summary>
		/// Reads the ansatt_nr column; NULL becomes the value Null2LongMin returns.
		/// </summary>
		public long PositionId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)PositionDeviationReaderEnum.ansatt_nr]]);
			}
		}

		public DateTime FromDate
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)PositionDeviationReaderEnum.avvik_fradato]]);
			}
		}

		public DateTime ToDate
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)PositionDeviationReaderEnum.avvik_tildato]]);
			}
		}

		/// <summary>
		/// The avvik_flagg column holds an integer that Int2bool turns into a bool.
		/// </summary>
		public bool DeviationFlag
		{
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)PositionDeviationReaderEnum.avvik_flagg]]);
			}
		}

		public bool Transferred
		{
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)PositionDeviationReaderEnum.overfort]]);
			}
		}

		public double DeviationValue
		{
			get
			{
				return DataHelper.Null2doubleMin(dataReader[indexArray[(int)PositionDeviationReaderEnum.avvik_verdi]]);
			}
		}

		public int DeviationId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)PositionDeviationReaderEnum.avviks_nr]]);
			}
		}

		public string DeviationType
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PositionDeviationReaderEnum.avviks_type]]);
			}
		}

		/// <summary>
		/// Reads the fast_tilstedetid column as a bool.
		/// </summary>
		public bool UseHourlyWageRule
		{
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)PositionDeviationReaderEnum.fast_tilstedetid]]);
			}
		}

		public string ExternalId
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PositionDeviationReaderEnum.external_id]]);
			}
		}

		public Guid GroupingGuid
		{
			get
			{
				return DataHelper.Null2EmptyGuid(dataReader[indexArray[(int)PositionDeviationReaderEnum.grouping_id]]);
			}
		}

		/// <summary>
		/// NULL becomes 0 through Null2intZero, which is then cast to AbsenceDateType. For example,
		/// a NULL date_type gives (AbsenceDateType)0.
		/// </summary>
		public AbsenceDateType DateType
		{
			get
			{
				return (AbsenceDateType)DataHelper.Null2intZero(dataReader[indexArray[(int)PositionDeviationReaderEnum.date_type]]);
			}
		}

	}
}
