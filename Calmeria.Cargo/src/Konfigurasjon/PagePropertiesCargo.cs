using System;

namespace Calmeria.Cargo.Konfigurasjon
{
    /// <summary>
    /// Identifiserer egenskaper om web-siden nevnt med MenyID.
    /// </summary>
    [Serializable]
    public class PagePropertiesCargo
    {
        /// <summary>
        /// Sti til sideobjektet.
        /// </summary>
        public WebHovedMenyEnum MenuId { get; set; }

        /// <summary>
        /// Definerer hvilken tilgangsrettighet brukeren må ha for å få lov å se siden.
        /// </summary>
        public PageAccesses Accesses { get; set; }

        /// <summary>
        /// ID-ene til TilgangsRettighetene til brukeren.
        /// </summary>
        public TilgangsRettigheter[] PermissionIds { get; set; }

        /// <summary>
        /// Når sant er det nødvendig å ha samtlige tilgangsrettigheter definert i <see cref="PermissionIds"/>.
        /// Hvis usant trenger brukeren bare en av dem.
        /// </summary>
        public bool RequiresAllPermissions { get; set; }

        /// <summary>
        /// Parameterless constructor for serialization.
        /// </summary>
        public PagePropertiesCargo()
        {
        }

        /// <summary>
        /// Oppretter et nytt PagePropertiesCargo objekt.
        /// </summary>
        /// <param name="id">Feltet <see cref="MenuId"/>.</param>
        /// <param name="accesses">Feltet <see cref="Accesses"/>.</param>
        /// <param name="permissionIds">Feltet <see cref="PermissionIds"/>.</param>
        /// <param name="requiresAllPermissions">Feltet <see cref="RequiresAllPermissions"/>.</param>
        public PagePropertiesCargo(WebHovedMenyEnum id, PageAccesses accesses,
            TilgangsRettigheter[] permissionIds = null, bool requiresAllPermissions = true)
        {
            MenuId = id;
            Accesses = accesses;
            PermissionIds = permissionIds;
            RequiresAllPermissions = requiresAllPermissions;
        }

        /// <summary>
        /// The menu node this page sits under in the menu tree.
        /// </summary>
        public WebHovedMenyEnum? ParentId { get; set; }

        /// <summary>
        /// The page's own display text, where it differs from the menu item's.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// A page placed under a parent node, open to employees and managers alike, with an optional
        /// display text.
        /// </summary>
        public PagePropertiesCargo(WebHovedMenyEnum parentId, string text = null)
        {
            Accesses = PageAccesses.All;
            RequiresAllPermissions = true;
            ParentId = parentId;
            Text = text;
        }

        /// <summary>
        /// A page placed under a parent node that needs the given access right.
        /// </summary>
        public PagePropertiesCargo(WebHovedMenyEnum parentId, TilgangsRettigheter permission, string text)
            : this(parentId, text)
        {
            PermissionIds = new[] { permission };
        }
    }
}
