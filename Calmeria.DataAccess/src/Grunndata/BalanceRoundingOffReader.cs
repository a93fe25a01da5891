/*
 * Reads one row at a time of the Periode_avrunding columns from a wrapped IDataReader and exposes
 * them as typed properties. BalanceRoundingOffSqlDB builds one instance over its reader and then
 * reads these properties once per row, after each reader.Read(). Nothing is cached: every getter
 * goes back to the reader's current row, so its value changes when the reader advances. The
 * columns come in seven groups, daily, weekly, monthly, yearly, periode, per_avv and jobb_daglig,
 * and each group has a flag with a min and a max value.
 */
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo.Grunndata;
namespace Calmeria.DataAccess.Grunndata
{
	public class BalanceRoundingOffReader : DataReaderWrapper
	{
		/// <summary>
		/// The 24 members are named as the columns in the SQL of BalanceRoundingOffSqlDB. Each
		/// getter turns a member's ordinal into a reader position through indexArray, so a new
		/// column needs both a member here and a property below.
		/// </summary>
		enum BalanceRoundingOffReaderEnum
		{
			lonnsgruppe_nr,
			kategori_nr,
			overskytende_kategori_nr,
			per_avr_daglig_avr,
			per_avr_daglig_min,
			per_avr_daglig_max,
			per_avr_ukentlig_avr,
			per_avr_ukentlig_min,
			per_avr_ukentlig_max,
			per_avr_mnd_avr,
			per_avr_mnd_min,
			per_avr_mnd_max,
			per_avr_aar_avr,
			per_avr_aar_min,
			per_avr_aar_max,
			per_avr_periode_avr,
			per_avr_periode_min,
			per_avr_periode_max,
			per_avr_per_avv_avr,
			per_avr_per_avv_min,
			per_avr_per_avv_max ,
			per_avr_jobb_daglig_avr ,
            per_avr_jobb_daglig_min,
            per_avr_jobb_daglig_max
		};
		/// <summary>
		/// The enum type goes to the base class together with the reader. The index lookups below
		/// depend on what the base sets up there, so the properties must be read only through an
		/// instance built this way.
		/// </summary>
		public BalanceRoundingOffReader(IDataReader reader) : base(reader, typeof(BalanceRoundingOffReaderEnum))
		{
		}
		/// <summary>
		/// Goes through the same Null2IntMin conversion as the two category numbers below, so any
		/// null handling in that helper applies to all three.
		/// </summary>
		public int LonnsgruppeNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.lonnsgruppe_nr]]);
			}
		}
		public int KategoriNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.kategori_nr]]);
			}
		}
		/// <summary>
		/// Reads overskytende_kategori_nr. BalanceRoundingOffSqlDB writes this value back through
		/// IntMin2inull, and its filter query compares the column with 0.
		/// </summary>
		public int ExcessKategoriNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.overskytende_kategori_nr]]);
			}
		}
		/// <summary>
		/// The *_avr column is read as a flag through Int2bool. The filter query in
		/// BalanceRoundingOffSqlDB treats per_avr_daglig_avr = 1 as the case where the daily
		/// rounding is on.
		/// </summary>
		public bool DailyRoundingOff
		{
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_daglig_avr]]);
			}
		}
		public double DailyMin
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_daglig_min]]);
            }
        }
        /// <summary>
        /// Every Min and Max property, Max included, goes through Null2doubleMin.
        /// BalanceRoundingOffSqlDB writes them back through DoubleMinToDBNull.
        /// </summary>
        public double DailyMax
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_daglig_max]]);
            }
        }
        public bool WeeklyRoundingOff
		{
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_ukentlig_avr]]);
			}
		}
		public double WeeklyMin
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_ukentlig_min]]);
            }
        }
        public double WeeklyMax
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_ukentlig_max]]);
            }
        }
        public bool MonthlyRoundingOff
		{
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_mnd_avr]]);
			}
		}
		public double MonthlyMin
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_mnd_min]]);
            }
        }
        public double MonthlyMax
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_mnd_max]]);
            }
        }
        public bool YearlyRoundingOff
		{
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_aar_avr]]);
			}
		}
		public double YearlyMin
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_aar_min]]);
            }
        }
        public double YearlyMax
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_aar_max]]);
            }
        }
        public bool PeriodicalRoundingOff
		{
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_periode_avr]]);
			}
		}
		public double PeriodicalMin
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_periode_min]]);
            }
        }
        public double PeriodicalMax
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_periode_max]]);
            }
        }
        public bool DivergentRoundingOff
		{
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_per_avv_avr]]);
			}
		}
		public double DivergentMin
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_per_avv_min]]);
            }
        }
        public double DivergentMax
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_per_avv_max]]);
            }
        }
        /// <summary>
        /// BalanceRoundingOffSqlDB does not pass the three jobb_daglig values into
        /// BalanceRoundingOffCargo. Only callers that use this reader directly can see them.
        /// </summary>
        public bool JobDailyRoundingOff
        {
            get
            {
                return DataHelper.Int2bool(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_jobb_daglig_avr]]);
            }
        }
        public double JobDailyMin
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_jobb_daglig_min]]);
            }
        }
        public double JobDailyMax
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BalanceRoundingOffReaderEnum.per_avr_jobb_daglig_max]]);
            }
        }
    }
}
