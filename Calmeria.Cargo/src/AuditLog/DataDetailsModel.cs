/*
 * Holds text describing what changed plus the before and after values as text, set through the
 * constructor but still publicly settable.
 */
namespace Calmeria.Cargo.AuditLog
{
    public class DataDetailsModel
    {
        public string WhatChanged { get; set; }
        public string DataBeforeChange { get; set; }
        public string DataAfterChange { get; set; }

        public DataDetailsModel(string whatChanged, string dataBeforeChange, string dataAfterChange)
        {
            WhatChanged = whatChanged;
            DataBeforeChange = dataBeforeChange;
            DataAfterChange = dataAfterChange;
        }
    }
}
