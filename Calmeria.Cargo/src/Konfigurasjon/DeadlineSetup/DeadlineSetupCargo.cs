/*
 * Holds a deadline setup's id, name and type list. An id of -1 marks a setup not yet stored and
 * IsNew reports it; the parameterless constructor leaves SetupId at 0, so IsNew is false until the
 * id is set to -1.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class DeadlineSetupCargo
    {
        public int SetupId { get; set; }
        public string SetupName { get; set; }
        public bool IsNew
        {
            get { return this.SetupId == -1; }
        }

        public List<DeadlineSetupTypeCargo> Types { get; set; }

        public DeadlineSetupCargo() { }

        public DeadlineSetupCargo(int id, string name, List<DeadlineSetupTypeCargo> types)
        {
            SetupId = id;
            SetupName = name;
            Types = types;
        }
    }
}
