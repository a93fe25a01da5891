/*
 * Light summary of a deadline setup: id, name and whether it is in use.
 */
using System;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class DeadlineSetupCargoMini
    {
        public int SetupId { get; set; }
        public string SetupName { get; set; }
        public bool IsInUse { get; set; }

        public DeadlineSetupCargoMini() { }
    }
}
