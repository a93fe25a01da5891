using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Konfigurasjon
{
	/// <summary>
	/// En klasse som leser varslingsoppsett-dataen.
	/// </summary>
	public class ApplikasjonOppsettNotifReader : DataReaderWrapper
	{
		/// <summary>
		/// Members are named exactly like the database columns; renaming one breaks the column
		/// lookup done by the base class.
		/// </summary>
		private enum ApplikasjonOppsettNotifReaderEnum { id, setup_id, notification_type, enabled }
		
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ApplikasjonOppsettNotifReader"/> class.
		/// Konstruktør.
		/// </summary>
		/// <param name="reader">IDataReader </param>
		public ApplikasjonOppsettNotifReader(IDataReader reader) : base(reader, typeof(ApplikasjonOppsettNotifReaderEnum))
		{}

		#region Properties
		/// <summary>
		/// Id.
		/// </summary>
		public int Id
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettNotifReaderEnum.id]]); }
		}

		/// <summary>
		/// SetupId.
		/// </summary>
		public int SetupId
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonOppsettNotifReaderEnum.setup_id]]); }
		}

		/// <summary>
		/// NotificationType.
		/// </summary>
		public short NotificationType
		{
			// A NULL type reads as the minimum short value, not zero, so zero stays a distinct
			// notification type.
			get { return DataHelper.Null2ShortMin(dataReader[indexArray[(int)ApplikasjonOppsettNotifReaderEnum.notification_type]]); }
		}

		/// <summary>
		/// Enabled.
		/// </summary>
		public bool Enabled
		{
			// The column is read through Int2bool, so the query is expected to return a number
			// here rather than a bit.
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)ApplikasjonOppsettNotifReaderEnum.enabled]]); }
		}
        #endregion
    }
}
