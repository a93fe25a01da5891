/*
 * Non-generic GetEnumerator contract, usable in foreach by pattern without extending IEnumerable.
 */
using System.Collections;

namespace Calmeria.Service.Integration.Export {
    public interface IEnumerableTree {
        IEnumerator GetEnumerator();
    }
}
