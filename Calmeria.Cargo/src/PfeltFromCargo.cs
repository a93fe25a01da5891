/*
 * Five string fields behind IPfeltFromCargo, with a ToString that labels them Pfield1 to Pfield5.
 */
using System.Xml.Serialization;

namespace Calmeria.Cargo
{
	public class PfeltFromCargo : IPfeltFromCargo
	{
		#region Props
		public string Pfelt1 { get; set; }
		public string Pfelt2 { get; set; }
		public string Pfelt3 { get; set; }
		public string Pfelt4 { get; set; }
		public string Pfelt5 { get; set; }
		#endregion

		#region ToString
		/// <summary>
		/// Null fields show as empty text, since string concatenation treats null as an empty
		/// string.
		/// </summary>
		public override string ToString()
		{
			return
				"Pfield1: " + Pfelt1 +
				", Pfield2: " + Pfelt2 +
				", Pfield3: " + Pfelt3 +
				", Pfield4: " + Pfelt4 +
				", Pfield5: " + Pfelt5 + ")";
		}
		#endregion
	}
}
