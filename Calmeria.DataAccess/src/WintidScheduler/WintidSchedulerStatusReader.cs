/*
 * Reads scheduler service status rows through DataReaderWrapper and turns each column of the
 * current row into a typed value. The private enum type is passed to the base, and its ordinals
 * give each getter its indexArray slot. The two date getters and LastAction route values through
 * DataHelper, while ServerName and Status convert the raw value directly.
 */
using System;
using System.Data;
using Calmeria.Cargo.DataCollection;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.WintidScheduler
{
	public class WintidSchedulerStatusReader : DataReaderWrapper
	{
		private enum WintidSchedulerReaderEnum
		{
			ServerName,
			Status,
			StatusChanged,
			CalculationLastCompleted,
			LastAction
		}

		public WintidSchedulerStatusReader(IDataReader reader) : base(reader, typeof(WintidSchedulerReaderEnum)) { }

		/// <summary>
		/// ServerName
		/// </summary>
		public string ServerName
		{
			get { return (string)dataReader[indexArray[(int)WintidSchedulerReaderEnum.ServerName]]; }
		}

		/// <summary>
		/// Status
		/// </summary>
		public ServiceStatusEnum Status
		{
			// Convert.ToInt32 accepts any numeric column type, so a stored byte or long 3 becomes
			// int 3 before the cast to ServiceStatusEnum.
			get { return (ServiceStatusEnum)Convert.ToInt32(dataReader[indexArray[(int)WintidSchedulerReaderEnum.Status]]); }
		}

		/// <summary>
		/// Last Status Change
		/// </summary>
		public DateTime LastStatusChange
		{
			get { return DataHelper.Null2EmptyDateTime1900(dataReader[indexArray[(int)WintidSchedulerReaderEnum.StatusChanged]]); }
		}

		/// <summary>
		/// CalculationLastCompleted
		/// </summary>
		public DateTime CalculationLastCompleted
		{
			get { return DataHelper.Null2EmptyDateTime1900(dataReader[indexArray[(int)WintidSchedulerReaderEnum.CalculationLastCompleted]]); }
		}

		/// <summary>
		/// LastAction
		/// </summary>
		public string LastAction
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)WintidSchedulerReaderEnum.LastAction]]); }
		}
	}
}
