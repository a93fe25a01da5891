/*
 * Static catalogue of the two deadline kinds. Each kind is built from a color in PublicConstants,
 * a name from the WinTid resources and its DeadlineType value.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using SupportLibrary.SupportLib;
using Calmeria.Resources;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public static class DeadlineTypes
    {
        public static DeadlineTypeModel EmployeeDeadline
        {
            // Each read builds a new model. A change to one returned instance, such as
            // IsSetUpInScheduler, never reaches later reads.
            get
            {
                return new DeadlineTypeModel { Color = PublicConstants.GanttApprovedEmployeeColor, Name = WinTid.EmployeeApproval, Type = DeadlineType.EmployeeApproval};
            }
        }
        public static DeadlineTypeModel ManagerDeadline
        {
            get
            {
                return new DeadlineTypeModel { Color = PublicConstants.GanttApprovedManagerColor, Name = WinTid.ManagerApproval, Type = DeadlineType.ManagerApproval};
            }
        }
        public static List<DeadlineTypeModel> AllTypes
        {
            get
            {
                // Returns a new list of two new models on every call, employee first and manager
                // second.
                return new List<DeadlineTypeModel> { EmployeeDeadline, ManagerDeadline};
            }
        }
        
    }

    [Serializable]
    public class DeadlineTypeModel
    {
        public string Color { get; set; }
        public DeadlineType Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Always false in the models built above; any other value must be set by the caller.
        /// </summary>
        public bool IsSetUpInScheduler { get; set; }
    }

}
