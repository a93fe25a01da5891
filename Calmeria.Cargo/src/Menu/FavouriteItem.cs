/*
 * A favourite owner plus a menu entry and optional position; ToUser copies only the three identity
 * fields into a plain FavouriteUser.
 */
using System;
using Calmeria.Cargo.Menu;

namespace Calmeria.Cargo.Menu
{

    [Serializable]
    public class FavouriteItem : FavouriteUser
    {
        public int? Order { get; set; }
        /// <summary>
        /// Null, zero or negative Order all count as unordered.
        /// </summary>
        public bool HasOrder => Order != null && Order > 0;
        public WebHovedMenyEnum MenuId { get; set; }

        public FavouriteUser ToUser()
        {
            return new FavouriteUser
            {
                EmployeeId = EmployeeId,
                ManagerId = ManagerId,
                SetupId = SetupId
            };
        }
    }
}
