using System;

namespace Calmeria.Cargo
{
	/// <summary>
	/// Konstanter for grunndata (varen).
	/// </summary>
	[Serializable]
	public class GrunndataKonstanter
	{
		/// <summary>
		/// Registration type value 1.
		/// </summary>
		public const int REG_TYPE_IWEB = 1;
	}
}
