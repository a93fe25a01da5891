/*
 * Reads one row linking an absence code to a handling point as four ints: the row id, the
 * handling-point id, the absence-code number and a day count. Each getter indexes dataReader at
 * indexArray[ordinal] of the private enum handed to DataReaderWrapper, then converts with
 * DataHelper.Null2IntMin.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess
{
	public class SykeFravaerkodeBehandlingspunktReader : DataReaderWrapper
	{
		public SykeFravaerkodeBehandlingspunktReader(IDataReader reader) : base(reader, typeof(SykeFravaerkodeBehandlingspunktReaderEnum))
		{
		}

		public int SykeFravaerkodeBehandlingspunktId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SykeFravaerkodeBehandlingspunktReaderEnum.SykeFravaerkodeBehandlingspunktId]]);
			}
		}

		public int BehandlingspunktId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SykeFravaerkodeBehandlingspunktReaderEnum.BehandlingspunktId]]);
			}
		}

		public int FravaerskodeNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SykeFravaerkodeBehandlingspunktReaderEnum.fravaerskode_nr]]);
			}
		}

		public int AntallDager
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SykeFravaerkodeBehandlingspunktReaderEnum.antall_dager]]);
			}
		}

		/// <summary>
		/// Ordinals 0 to 3 in declaration order, so FravaerskodeNr reads dataReader[indexArray[2]]
		/// and AntallDager reads slot 3.
		/// </summary>
		private enum SykeFravaerkodeBehandlingspunktReaderEnum
		{
			SykeFravaerkodeBehandlingspunktId,
			BehandlingspunktId,
			fravaerskode_nr,
			antall_dager
		}
	}
}
