using System;

namespace SupportLibrary.Tools
{
	/// <summary>
	/// Helper class providing interface querying.
	/// </summary>
	public static class InterfaceTool
	{

		/// <summary>
		/// Determine if the specified class implements the specified interface.
		/// </summary>
		public static bool ImplementsInterface(this Type classType, Type interfaceType)
		{
			// Matches by full name string from ToString, so an interface from another assembly
			// with the same name also matches; generic names need care.
			return ( classType.GetInterface(interfaceType.ToString()) != null );
		}
	}
}
