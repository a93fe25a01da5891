/*
 * Wraps an ExpandoObject through its dictionary interface so callers can test whether a dynamic
 * record carries a named property.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace Calmeria.Service.Integration.Import
{
	public partial class ImportService : IntegrationBase
	{
	}

	internal class ExpandoHelper
	{
		private readonly IDictionary<string, object> _expando;
		public ExpandoHelper(ExpandoObject expando)
		{
			_expando = expando;
		}
		public bool Has(string propertyName)
		{
			return _expando.ContainsKey(propertyName);
		}
	}
}
