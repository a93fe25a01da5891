/*
 * Returns the SsrsReport items that the given user id is allowed to use.
 */
using System.Collections.Generic;

namespace Calmeria.Service.Ssrs {

    public interface ISsrsStorage {
        IEnumerable<SsrsReport> GetAllowedReportsForUser(string userId);
    }
}
