/*
 * Pairs two AnsattAvvikCargo instances, Original and Updated, in one serializable object.
 */
using System;

namespace Calmeria.Cargo
{
    [Serializable]
    public class PositionSickLeaveUpdateModel
    {
        public AnsattAvvikCargo Original { get; set; }
        public AnsattAvvikCargo Updated { get; set; }
    }
}
