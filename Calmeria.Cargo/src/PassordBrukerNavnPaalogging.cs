/*
 * Immutable login cargo holding a username and a password. Through IPaaloggingCargo, Identitet
 * returns the username, Bevis returns the password and Type returns a fixed name.
 */
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class PassordBrukerNavnPaalogging : IPaaloggingCargo
	{
		private readonly string _brukerNavn;
		private readonly string _passord;

		public PassordBrukerNavnPaalogging(string brukerNavn, string passord)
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
			// A fixed string equal to the class name, so every instance reports the same Type.
			get { return "PassordBrukerNavnPaalogging"; }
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
