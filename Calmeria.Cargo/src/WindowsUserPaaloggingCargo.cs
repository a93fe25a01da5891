/*
 * Login cargo holding only a username. Identitet returns it, Bevis always returns null, and Type
 * returns a constant string equal to the class name.
 */
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class WindowsUserPaaloggingCargo : IPaaloggingCargo
	{
		private readonly string _brukerNavn;

		public WindowsUserPaaloggingCargo(string brukerNavn)
		{
			_brukerNavn = brukerNavn;
		}

		public string BrukerNavn
		{
			get { return _brukerNavn; }
		}

		public string Type
		{
			get { return "WindowsUserPaaloggingCargo"; }
		}

		public object Identitet
		{
			get { return _brukerNavn; }
		}

		public object Bevis
		{
			// This variant carries no proof value; only the username is supplied.
			get { return null; }
		}
	}
}
