/*
 * Typed view of rows holding two int ids, a title and a text as strings, a creation DateTime and
 * the creator as a string. Each property reads its field of the current row from indexArray at the
 * ordinal of its enum member. It converts the field with the DataHelper method that matches the
 * property's type.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Fravaer
{
    public class SyketilfelleHistorikkReader : DataReaderWrapper
    {
        public SyketilfelleHistorikkReader(IDataReader reader)
			: base(reader, typeof(SyketilfelleHistorikkReaderEnum))
		{

		}
		
		public int SyketilfelleHistorikkId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SyketilfelleHistorikkReaderEnum.syketilfellehistorikkid]]);
			}
		}

		public int SyketilfelleFristId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SyketilfelleHistorikkReaderEnum.syketilfellefristid]]);
			}
		}

		public string Tittel
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int) SyketilfelleHistorikkReaderEnum.tittel]]);
			}
		}
		
		public string Tekst
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int) SyketilfelleHistorikkReaderEnum.tekst]]);
			}
		}
		
		public DateTime Opprettet
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) SyketilfelleHistorikkReaderEnum.opprettet]]);
			}
		}
		
		public string OpprettetAv
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int) SyketilfelleHistorikkReaderEnum.opprettetav]]);
			}
		}

		/// <summary>
		/// Six members whose order fixes the indexArray slot behind each property; reordering them
		/// would make each property read a different slot.
		/// </summary>
		private enum SyketilfelleHistorikkReaderEnum
		{
			syketilfellehistorikkid,
			syketilfellefristid,
			tittel,
			tekst,
			opprettet,
			opprettetav
        }
    }
}
