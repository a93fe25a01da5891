/*
 * Pairs a menu entry id with its numeric sort position.
 */
using System;

namespace Calmeria.Cargo.Menu
{
    [Serializable]

    public class OrderingInfo
    {
        public WebHovedMenyEnum Id { get; set; }
        public int Order { get; set; }
    }
}
