/*
 * Declares a serializable dictionary of AnsattDatoJobbCargo keyed by int, adding nothing to
 * AbstractIdAndCargoDictionary.
 */
using System;
using System.Xml.Serialization;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Registrering
{
	[Serializable]
	public class AnsattDatoJobbListe : AbstractIdAndCargoDictionary<int, AnsattDatoJobbCargo>
	{

	}
}
