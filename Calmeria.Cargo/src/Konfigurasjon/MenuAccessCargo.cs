#pragma warning disable 1587

using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// Cargo that keeps track of some access variables.
	/// </summary>
	[Serializable]
	public class MenuAccessCargo
	{
		/// <summary>
		/// Dictionary of WebHovedMenyEnum as target.
		/// Use provided methods to check available access.
		/// </summary>
		public Dictionary<WebHovedMenyEnum, PagePropertiesCargo> Pages { get; private set; }

		/// <summary>
		/// Permissions the current user holds; every permission check below compares against this
		/// array with ==.
		/// </summary>
		public TilgangsRettigheter[] AvailableFunctions { get; set; }

		/// <summary>
		/// Menu ids the user holds in the current environment; a null array means no employee
		/// access to any page.
		/// </summary>
		public int[] AvailableMenuIds { get; set; }

		/// <summary>
		/// Constructor for serializer
		/// </summary>
		public MenuAccessCargo()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="pages"></param>
		public MenuAccessCargo(Dictionary<WebHovedMenyEnum, PagePropertiesCargo> pages)
		{
			// Pages is never null when built through this constructor, so the access checks can
			// call TryGetValue directly.
			Pages = pages ?? throw new ArgumentNullException("pages");
			// Starts empty so permission checks return false instead of failing before the real
			// permissions are assigned.
			AvailableFunctions = new TilgangsRettigheter[] { };
		}

		/// <summary>
		/// Kan inneholde begge <see cref="TilgangsRettigheter"/>
		/// </summary>
		public bool HasLimitedAccessToPersonalia()
		{
			// Full access takes precedence, so a user holding both permissions counts as full and
			// not limited.
			if (HasFullAccessToPersonalia()) { return false; }

			return HasAnyPermission(TilgangsRettigheter.PersonellAlleSomRegistrererEgenTidAnsatte);
		}

		/// <summary>
		/// Kan inneholde begge <see cref="TilgangsRettigheter"/>
		/// </summary>
		public bool HasFullAccessToPersonalia()
		{
			return HasAnyPermission(TilgangsRettigheter.PersonellAlleSomRegistrererEgenTid);
		}

		/// <summary>
		/// Kan inneholde begge <see cref="TilgangsRettigheter"/>
		/// </summary>
		public bool HasReadOnlyAccessToPersonalia()
		{
			// Read-only is true only when neither full nor limited access applies, so the three
			// results are mutually exclusive.
			if (HasFullAccessToPersonalia()) { return false; }
			if (HasLimitedAccessToPersonalia()) { return false; }

			if (HasAnyPermission(TilgangsRettigheter.PersonellAlleSomRegistrererEgenTidLes))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Tilgangsmetode for meny-tilgang via tilgangsnivå og menyId
		/// </summary>
		/// <param name="requiredPermissions"></param>
		/// <returns></returns>
		public bool HasAllPermissions(params TilgangsRettigheter[] requiredPermissions)
		{
			// A null or empty requirement counts as satisfied, so a page listing no permission ids
			// grants manager access.
			return requiredPermissions == null || requiredPermissions.Length == 0 || requiredPermissions.All(x => AvailableFunctions.Any(y => x == y));
		}

		/// <summary>
		/// Tilgangsmetode for meny-tilgang via tilgangsnivå og menyId
		/// </summary>
		/// <param name="requiredPermissions"></param>
		/// <returns></returns>
		public bool HasAnyPermission(params TilgangsRettigheter[] requiredPermissions)
		{
			// A null or empty requirement also returns true here, not false as "any of none" might
			// suggest.
			return requiredPermissions == null || requiredPermissions.Length == 0 || requiredPermissions.Any(x => AvailableFunctions.Any(y => x == y));
		}

		/// <summary>
		/// Tilgangsmetode for meny-tilgang via tilgangsnivå og menyId
		/// </summary>
		/// <param name="permission"></param>
		/// <returns></returns>
		public bool HasPermission(TilgangsRettigheter permission)
		{
			return HasAnyPermission(permission);
		}

		/// <summary>
		/// Tilgangsmetode
		/// </summary>
		/// <param name="accessAs">
		/// <list type="table">
		/// <item><term>Employee</term><description>Sjekkes mot MenuId av bruker i aktuelt miljø</description></item>
		/// <item><term>Manager</term><description>Sjekkes mot aktuell <see cref="TilgangsRettigheter"/></description></item>
		/// </list>
		/// </param>
		/// <param name="page"></param>
		/// <returns></returns>
		public bool HasAccessToPageAnyAs(PageAccesses accessAs, WebHovedMenyEnum page)
		{
			var access = false;

			// accessAs is a flag set; with both Employee and Manager set, either route is enough
			// to grant access.
			if ((accessAs & PageAccesses.Employee) != 0)
			{
				access = HasAccessToPageAsEmployee(page);
			}
			if ((accessAs & PageAccesses.Manager) != 0)
			{
				access = access || HasAccessToPageAsManager(page);
			}

			return access;
		}

		private bool HasAccessToPageAsEmployee(WebHovedMenyEnum page)
		{
			if (!Pages.TryGetValue(page, out PagePropertiesCargo pageProps))
			{
				return false;
			}

			if ((pageProps.Accesses & PageAccesses.Employee) != 0)
			{
				// The page enum value is compared as an int against the user's menu ids, so enum
				// values must match the menu ids.
				return AvailableMenuIds?.Any(x => x == (int)page) ?? false;
			}

			return false;
		}

		private bool HasAccessToPageAsManager(WebHovedMenyEnum page)
		{
			if (!Pages.TryGetValue(page, out PagePropertiesCargo pageProps))
			{
				return false;
			}

			// ArgumentNullException, for example from AvailableFunctions being null in LINQ, is
			// turned into denied access.
			try
			{
				// The page must allow manager access and then require all or any of its permission
				// ids, depending on RequiresAllPermissions.
				return ((pageProps.Accesses & PageAccesses.Manager) != 0)
					&& ((pageProps.RequiresAllPermissions) ? HasAllPermissions(pageProps.PermissionIds) : HasAnyPermission(pageProps.PermissionIds));
			}
			catch (ArgumentNullException)
			{
				return false;
			}
		}
	}
}
