/*
 * Reads one deadline row of a sick case: its own id, the case id, a check-point id, a deadline
 * date, a handled date and who handled it. Each getter indexes dataReader at indexArray[ordinal]
 * of the private enum and converts with the DataHelper method for its type.
 */
using SupportLibrary.Data;
using System.Data;
using System;
namespace Calmeria.DataAccess
{
	public class SyketilfelleFristerReader : DataReaderWrapper
	{
		public SyketilfelleFristerReader(IDataReader reader) : base(reader, typeof(SyketilfelleFristerReaderEnum))
		{
		}

		public int SyketilfelleFristerId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SyketilfelleFristerReaderEnum.syketilfelleFristerId]]);
			}
		}
		public int SyketilfelleId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SyketilfelleFristerReaderEnum.syketilfelleId]]);
			}
		}

		public int Sjekkpunktid
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SyketilfelleFristerReaderEnum.sjekkpunktid]]);
			}
		}
		public DateTime FristDato
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SyketilfelleFristerReaderEnum.fristDato]]);
			}
		}

        /// <summary>
        /// handtertDato is ordinal 4; it uses the same date conversion as FristDato.
        /// </summary>
        public DateTime HandtertDato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SyketilfelleFristerReaderEnum.handtertDato]]);
            }
        }

        /// <summary>
        /// Reads the last ordinal, 5, as a string.
        /// </summary>
        public string HandtertAv
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)SyketilfelleFristerReaderEnum.handtertAv]]);
            }
        }


		/// <summary>
		/// Six members, ordinals 0 to 5, in the same order as the properties.
		/// </summary>
		private enum SyketilfelleFristerReaderEnum
		{
			syketilfelleFristerId,
			syketilfelleId,
			sjekkpunktid, 
			fristDato,
            handtertDato,
            handtertAv
		}
	}
}
