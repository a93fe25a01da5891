/*
 * Serializable grid row for one project and category over a week. It holds one string value per
 * day from Mandag to Sondag, a second per-day set of strings prefixed Faktura, one lock flag per
 * day from Monday to Sunday, and a flag for hiding finished projects. All values are plain get/set
 * properties, with no checks between them.
 */
using System;

namespace Calmeria.Cargo.Prosjekt
{
    [Serializable]
    public class ProjectCategoryViewCargo
    {
        public string GuiId { get; set; }
        public long ProsjektId { get; set; }
        public string ProsjektNavn { get; set; }
        public int KategoriId { get; set; }
        public string Mandag { get; set; }
        public string Tirsdag { get; set; }
        public string Onsdag { get; set; }
        public string Torsdag { get; set; }
        public string Fredag { get; set; }
        public string Lordag { get; set; }
        public string Sondag { get; set; }
        public string FakturaMandag { get; set; }
        public string FakturaTirsdag { get; set; }
        public string FakturaOnsdag { get; set; }
        public string FakturaTorsdag { get; set; }
        public string FakturaFredag { get; set; }
        public string FakturaLordag { get; set; }
        public string FakturaSondag { get; set; }
        public bool MondayLocked { get; set; }
        public bool TuesdayLocked { get; set; }
        public bool WednesdayLocked { get; set; }
        public bool ThursdayLocked { get; set; }
        public bool FridayLocked { get; set; }
        public bool SaturdayLocked { get; set; }
        public bool SundayLocked { get; set; }
        public bool HideFinishedProject { get; set; }
    }
}
