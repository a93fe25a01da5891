/*
 * Carries paging, ordering and filtering settings for loading a list in portions: how many items
 * to skip and take, the sort field and direction, and a filter string.
 */
namespace Calmeria.Cargo.Shared
{
    public class LazyLoadingOptions
    {
        /// <summary>
        /// Leaves both counts at 0, OrderBy and Filter null and OrderAscending false until the
        /// properties are set.
        /// </summary>
        public LazyLoadingOptions() { }

        public LazyLoadingOptions(
          int nrOfItemsToTake,
          int nrOfItemsToSkip,
          string orderBy,
          string filter,
          bool orderAscending)
        {
            NrOfItemsToTake = nrOfItemsToTake;
            NrOfItemsToSkip = nrOfItemsToSkip;
            OrderBy = orderBy;
            Filter = filter;
            OrderAscending = orderAscending;
        }

        public int NrOfItemsToTake { get; set; }
        public int NrOfItemsToSkip { get; set; }
        public string OrderBy { get; set; }
        public string Filter { get; set; }
        public bool OrderAscending { get; set; }
    }
}
