namespace Calmeria.Cargo
{
	/// <summary>
	/// Plain holiday type without change tracking or validation.
	/// </summary>
	public class HolidayType
	{
		#region Properties

		/// <summary>	Gets or sets the hell typer nr. </summary>
		///
		/// <value>	The hell typer nr. </value>
		public int HolidayTypeId { get; set; }

		/// <summary>	Gets or sets the hell typer navn. </summary>
		///
		/// <value>	The hell typer navn. </value>
		public string HolidayTypeName { get; set; }
		#endregion
	}
}
