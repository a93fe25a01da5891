/*
 * Reads one check-point row as three ints: the check-point id, the absence-code number and a day
 * count. Each getter indexes dataReader at indexArray[ordinal] of the private enum and converts
 * with DataHelper.Null2IntMin.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess
{
	public class SykeFravaerkodeSjekkpunktReader : DataReaderWrapper
	{
		public SykeFravaerkodeSjekkpunktReader(IDataReader reader) : base(reader, typeof(SykeFravaerkodeSjekkpunktReaderEnum))
		{
		}

		public int SjekkpunktId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SykeFravaerkodeSjekkpunktReaderEnum.SjekkpunktId]]);
			}
		}

		public int FravaerskodeNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SykeFravaerkodeSjekkpunktReaderEnum.fravaerskode_nr]]);
			}
		}

		public int AntallDager
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SykeFravaerkodeSjekkpunktReaderEnum.antall_dager]]);
			}
		}

		/// <summary>
		/// SjekkpunktId is 0, fravaerskode_nr is 1 and antall_dager is 2.
		/// </summary>
		private enum SykeFravaerkodeSjekkpunktReaderEnum
		{
			SjekkpunktId,
			fravaerskode_nr,
			antall_dager
		}
	}
}
