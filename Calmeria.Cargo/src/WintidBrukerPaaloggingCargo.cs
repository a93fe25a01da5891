/*
 * Immutable login cargo for a username and password. Identitet yields the username and Bevis
 * yields the password, while Type returns a fixed string that differs from the class name.
 */
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class WintidBrukerPaaloggingCargo : IPaaloggingCargo
	{
		private readonly string _brukerNavn;
		private readonly string _passord;

		public WintidBrukerPaaloggingCargo(string brukerNavn, string passord)
		{
			_brukerNavn = brukerNavn;
			_passord = passord;
        }

		public string BrukerNavn
		{
			get { return _brukerNavn; }
		}

		public string Passord
		{
			get { return _passord; }
		}

		public string Type
		{
			// Note that this Type string lacks the "Cargo" suffix that the class name has.
			get { return "WintidBrukerPaalogging"; }
		}

		public object Identitet
		{
			get { return _brukerNavn; }
		}

		public object Bevis
		{
			get { return _passord; }
		}
	}
}
