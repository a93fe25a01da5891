/*
 * Serializable int-keyed dictionary of AnsattStatusCargo that inherits the
 * AbstractStatusChangingIdAndCargoDictionary behaviour unchanged.
 */
using System;
using System.Xml.Serialization;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Registrering
{
	[Serializable]
	public class AnsattStatusListe : AbstractStatusChangingIdAndCargoDictionary<int, AnsattStatusCargo>
	{
		public AnsattStatusListe()
			: base()
		{
		}
	}
}
