/*
 * Principal that pairs a fixed role array with an identity. Identity exposes the stored identity,
 * and IsInRole searches the role array for an exact match.
 */
using System;

namespace Calmeria.Cargo
{
	[Serializable]
	public class WintidPrincipal : MarshalByRefObject, IWintidPrincipal, System.Security.Principal.IPrincipal
	{
		private readonly string[] _roller;
		private readonly IWintidIdentity _identity;

		public WintidPrincipal(string[] roller, IWintidIdentity identity)
		{
			_roller = roller;
			_identity = identity;
		}

		#region Implementation of IWintidPrincipal

		public string[] Roller
		{
			get { return _roller; }
		}

		#endregion

		#region Implementation of IPrincipal

		public System.Security.Principal.IIdentity Identity
		{
			get { return _identity; }
		}

		public bool IsInRole(string role)
		{
			bool returverdi = false;
			// Runs a linear scan that stops at the first match. String equality is case-sensitive,
			// so "Admin" does not match "admin". A null role array throws here.
			foreach(string r in _roller)
			{
				if(r == role)
				{
					returverdi = true;
					break;
				}
			}
			return returverdi;
		}
		#endregion
	}
}
