/*
 * Wraps a data reader over scheduled-program rows and exposes each column of the current row as a
 * typed property. The constructor hands the reader and the private column enum to the base
 * wrapper. Each getter casts an enum member to int, uses that as an index into the inherited
 * indexArray to get the reader column, and then converts the raw value with a DataHelper method
 * chosen by the property's type. Getters read only the wrapped reader's current row, so the caller
 * must advance the reader before reading properties.
 */
namespace Calmeria.DataAccess.WintidScheduler
{
	internal class ProgramSchedulerReader : SupportLibrary.Data.DataReaderWrapper
	{
		/// <summary>
		/// Passing typeof(ReaderEnum) ties this wrapper to the enum below, so the wrapper and its
		/// getters both depend on that one list of columns.
		/// </summary>
		public ProgramSchedulerReader(System.Data.IDataReader reader) : base(reader, typeof(ReaderEnum))
		{
		}

		/// <summary>
		/// Each member's ordinal is the position its getter reads in indexArray. A new column needs
		/// a new member here and a getter that casts that member. Removing or reordering members
		/// changes which slot existing getters read.
		/// </summary>
		private enum ReaderEnum
		{
			prog_nr, 
			pc_navn, 
			kjor_en_gang, 
			kjor_dato, 
			kjor_tid, 
			kjor_dag, 
			kjor_mandag, 
			kjor_tirsdag, 
			kjor_onsdag, 
			kjor_torsdag, 
			kjor_fredag, 
			kjor_lordag, 
			kjor_sondag, 
			prog_navn, 
			prog_type, 
			prog_param_1, 
			prog_param_2, 
			prog_param_3, 
			prog_param_4, 
			prog_param_5, 
			prog_param_6, 
			prog_param_7, 
			prog_param_8, 
			prog_param_9, 
			prog_sist_kjort,
			disabled,
			interval_minutes,
		}

		public int ProgramNumber
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[indexArray[(int)ReaderEnum.prog_nr]]); 
			}
		}

		public string PcName
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.pc_navn]]); 
			}
		}

		/// <summary>
		/// Unlike the other getters, this one has no null conversion. A DBNull becomes an empty
		/// string through ToString, and int.Parse then throws FormatException. Any parsed integer
		/// is cast to the enum, even one that matches no defined member.
		/// </summary>
		public Calmeria.Cargo.WintidScheduler.ProgramRunOnceEnum RunOnce
		{
			get
			{ 
				return (Calmeria.Cargo.WintidScheduler.ProgramRunOnceEnum)int.Parse(dataReader[indexArray[(int)ReaderEnum.kjor_en_gang]].ToString()); 
			}
		}

		public System.DateTime RunDate
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2EmptyDateTime1900(dataReader[indexArray[(int)ReaderEnum.kjor_dato]]); 
			}
		}

		public System.DateTime RunTime
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2EmptyDateTime1900(dataReader[indexArray[(int)ReaderEnum.kjor_tid]]); 
			}
		}

		public int RunDay
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[indexArray[(int)ReaderEnum.kjor_dag]]); 
			}
		}

		/// <summary>
		/// The seven weekday flags each go through Int2bool on their own column, so a program can
		/// be flagged for any combination of days.
		/// </summary>
		public bool RunMonday
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Int2bool(dataReader[indexArray[(int)ReaderEnum.kjor_mandag]]); 
			}
		}

		public bool RunThuesday
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Int2bool(dataReader[indexArray[(int)ReaderEnum.kjor_tirsdag]]); 
			}
		}

		public bool RunWednesday
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Int2bool(dataReader[indexArray[(int)ReaderEnum.kjor_onsdag]]); 
			}
		}

		public bool RunThursday
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Int2bool(dataReader[indexArray[(int)ReaderEnum.kjor_torsdag]]); 
			}
		}

		public bool RunFriday
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Int2bool(dataReader[indexArray[(int)ReaderEnum.kjor_fredag]]); 
			}
		}

		public bool RunSaturday
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Int2bool(dataReader[indexArray[(int)ReaderEnum.kjor_lordag]]); 
			}
		}

		public bool RunSunday
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Int2bool(dataReader[indexArray[(int)ReaderEnum.kjor_sondag]]); 
			}
		}

		public string ProgramName
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.prog_navn]]); 
			}
		}

		public string ProgramType
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.prog_type]]); 
			}
		}

		/// <summary>
		/// The nine parameter columns are not all the same kind: they are read as int, DateTime,
		/// long or string. Changing a column's type means switching to the DataHelper method that
		/// matches it.
		/// </summary>
		public int ProgramParameter1
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[indexArray[(int)ReaderEnum.prog_param_1]]); 
			}
		}

		public System.DateTime ProgramParameter2
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2EmptyDateTime1900(dataReader[indexArray[(int)ReaderEnum.prog_param_2]]); 
			}
		}

		public System.DateTime ProgramParameter3
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2EmptyDateTime1900(dataReader[indexArray[(int)ReaderEnum.prog_param_3]]); 
			}
		}

		public long ProgramParameter4
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[indexArray[(int)ReaderEnum.prog_param_4]]); 
			}
		}

		public long ProgramParameter5
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[indexArray[(int)ReaderEnum.prog_param_5]]); 
			}
		}

		public int ProgramParameter6
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[indexArray[(int)ReaderEnum.prog_param_6]]); 
			}
		}

		public string ProgramParameter7
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.prog_param_7]]); 
			}
		}

		public string ProgramParameter8
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.prog_param_8]]);
			}
		}

		public string ProgramParameter9
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.prog_param_9]]); 
			}
		}

		public System.DateTime LastRun
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Null2EmptyDateTime1900(dataReader[indexArray[(int)ReaderEnum.prog_sist_kjort]]); 
			}
		}

		public bool Disabled
		{
			get
			{ 
				return SupportLibrary.Data.DataHelper.Int2bool(dataReader[indexArray[(int)ReaderEnum.disabled]]); 
			}
		}

		/// <summary>
		/// This is the only getter that returns a nullable type, through Null2NullableInt. A
		/// missing interval can therefore reach callers as null instead of a substituted number.
		/// </summary>
		public int? IntervalMinutes
		{
			get
			{
				return SupportLibrary.Data.DataHelper.Null2NullableInt(dataReader[indexArray[(int)ReaderEnum.interval_minutes]]);
			}
		}
	}
}
