/*
 * Reads position chain rows from a data reader, exposing the current row's position id, employee
 * id, correlation id and start date.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Beregning
{
	internal class PositionChainReader : DataReaderWrapper
	{
		private enum PositionChainEnum
		{
			 position_id,
			 employee_id,
			 position_correlation_id,
			 position_start_date,
		}

		public PositionChainReader(IDataReader reader) : base(reader, typeof(PositionChainEnum))
		{
		}

		/// <summary>
		/// The literal indices follow the enum's member order, so reordering the enum changes which
		/// column each property reads.
		/// </summary>
		public DateTime StartDate => DataHelper.Null2EmptyDateTime(dataReader[indexArray[3]]);
		public int EmployeeId => DataHelper.Null2IntMin(dataReader[indexArray[1]]);
		public long PositionId => DataHelper.Null2LongMin(dataReader[indexArray[0]]);
		public string CorrelationId => DataHelper.Null2EmptyString(dataReader[indexArray[2]]);
	}
}
