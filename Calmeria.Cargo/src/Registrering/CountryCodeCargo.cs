/*
 * Serializable holder for an Id, a Code and a Name, set through the three-argument constructor or
 * the auto-properties, with no validation or change tracking.
 */
using System;
using System.Xml.Serialization;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Registrering
{
	[Serializable]
	public class CountryCodeCargo
	{
		/// <summary>
		/// Konstruktør
		/// </summary>
		public CountryCodeCargo()
		{
		}

		public CountryCodeCargo(int id, string code, string name)
		{
			Id = id;
			Code = code;
			Name = name;
		}

		public int Id { get; set; }
		public string Code { get; set; }
		public string Name { get; set; }
	}
}
