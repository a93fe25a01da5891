/*
 * Maps the current row of a setup result set to typed properties. OppsettId, Navn, BrukerId,
 * SistEndret and SistEndretAv are plain values, and three flags (KostnadstedSomDefault,
 * KanBrukesAvAndre and HideApprovePeriod) are read through DataHelper.Int2bool. Each getter casts
 * a private enum member to its ordinal, takes that slot of the inherited indexArray and reads
 * dataReader at the resulting position. The enum type itself is given to DataReaderWrapper in the
 * constructor.
 */
#region Using
using System;

using System.Data;

using SupportLibrary.Data;
#endregion

namespace Calmeria.DataAccess
{
    public class GodkjenningOppsettReader : DataReaderWrapper
    {
        #region Constructor
        public GodkjenningOppsettReader(IDataReader reader)
            : base(reader, typeof(GodkjenningOppsettReaderEnum))
        { }
        #endregion

        #region Public methods/properties
        public int OppsettId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)GodkjenningOppsettReaderEnum.OppsettId]]); }
        }
        public String Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)GodkjenningOppsettReaderEnum.Navn]]); }
        }
        public String BrukerId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)GodkjenningOppsettReaderEnum.BrukerId]]); }
        }
        public bool KostnadstedSomDefault
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)GodkjenningOppsettReaderEnum.KostnadstedSomDefault]]); }
        }
        public DateTime SistEndret
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)GodkjenningOppsettReaderEnum.SistEndret]]); }
        }
        /// <summary>
        /// Here KanBrukesAvAndre goes through Int2bool, whereas FravaerOppsettReader converts its
        /// property of the same name with Convert.ToBoolean.
        /// </summary>
        public bool KanBrukesAvAndre
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)GodkjenningOppsettReaderEnum.KanBrukesAvAndre]]); }
        }
        public String SistEndretAv
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)GodkjenningOppsettReaderEnum.SistEndretAv]]); }
        }
        public bool HideApprovePeriod
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)GodkjenningOppsettReaderEnum.HideApprovePeriod]]); }
        }
        #endregion
        #region Enums
		/// <summary>
		/// Enum order differs from property order: KanBrukesAvAndre is 4 and SistEndret is 5,
		/// though the properties list SistEndret first. Only the enum order decides which slot each
		/// getter reads, and HideApprovePeriod is last at 7.
		/// </summary>
		private enum GodkjenningOppsettReaderEnum
		{
            OppsettId,
            Navn,
            BrukerId,
            KostnadstedSomDefault,
            KanBrukesAvAndre,
            SistEndret,
            SistEndretAv,
            HideApprovePeriod
		}
        #endregion
    }
}
