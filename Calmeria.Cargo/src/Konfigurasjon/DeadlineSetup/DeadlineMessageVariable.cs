/*
 * Describes one variable a deadline message can contain: its enum kind, the name shown to users
 * and a description. The constructor's name argument is stored as DisplayName.
 */
using System;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class DeadlineMessageVariable
    {
        public DeadlineMessageVariable(DeadlineMessageVariableEnum variableType, string name, string description)
        {
            this.VariableType = variableType;
            this.DisplayName = name;
            this.Description = description;
        }

        public DeadlineMessageVariableEnum VariableType { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }


}
