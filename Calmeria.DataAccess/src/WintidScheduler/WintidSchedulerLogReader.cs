/*
 * Exposes the current row of a scheduler log result set as typed properties. The constructor
 * passes the reader and the column enum type to DataReaderWrapper, and each getter reads the
 * column found at indexArray for its enum member.
 */
using System;
using System.Data;
using Calmeria.Cargo.WintidScheduler;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.WintidScheduler
{
	internal class WintidSchedulerLogReader : DataReaderWrapper
	{
		/// <summary>
		/// Member order matters: getters index indexArray by ordinal, so Servername uses slot 0 and
		/// LastAction uses slot 4.
		/// </summary>
		public enum WintidSchedulerLogEnum
		{
			Servername,
			Status,
			ProgramNumber,
			TimeOfAction,
			LastAction
		}

		public WintidSchedulerLogReader(IDataReader reader) : base(reader, typeof(WintidSchedulerLogEnum)) { }

		/// <summary>
		/// ServerName
		/// </summary>
		public string ServerName
		{
			get { return (string)dataReader[indexArray[(int)WintidSchedulerLogEnum.Servername]]; }
		}

		/// <summary>
		/// Status
		/// </summary>
		public LogStatusEnum Status
		{
			// The raw value goes through Null2IntMin before the int is cast to LogStatusEnum.
			get { return (LogStatusEnum)DataHelper.Null2IntMin(dataReader[indexArray[(int)WintidSchedulerLogEnum.Status]]); }
		}

		/// <summary>
		/// Program Number
		/// </summary>
		public int ProgramNumber
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)WintidSchedulerLogEnum.ProgramNumber]]); }
		}

		/// <summary>
		/// TimeOfAction
		/// </summary>
		public DateTime TimeOfAction
		{
			// Direct cast, so the column must hold a non-null date.
			get { return (DateTime)dataReader[indexArray[(int)WintidSchedulerLogEnum.TimeOfAction]]; }
		}

		/// <summary>
		/// LastAction
		/// </summary>
		public string LastAction
		{
			get { return (string)dataReader[indexArray[(int)WintidSchedulerLogEnum.LastAction]]; }
		}
	}
}
