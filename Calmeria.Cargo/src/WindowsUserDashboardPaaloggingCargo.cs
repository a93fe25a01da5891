/*
 * Login cargo that carries only a username. Identitet returns that name, Bevis is always null and
 * Type returns a fixed name.
 */
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class WindowsUserDashboardPaaloggingCargo : IPaaloggingCargo
	{
		private readonly string _brukerNavn;

		public WindowsUserDashboardPaaloggingCargo(string brukerNavn)
		{
			_brukerNavn = brukerNavn;
		}

		public string BrukerNavn
		{
			get { return _brukerNavn; }
		}

		public string Type
		{
			get { return "WindowsUserDashboardPaaloggingCargo"; }
		}

		public object Identitet
		{
			get { return _brukerNavn; }
		}

		public object Bevis
		{
			// No credential is carried, so the proof is always null.
			get { return null; }
		}
	}
}
