/*
 * Work order whose command joins the fixed word, the employee number, the timestamp down to the
 * minute, and the job number; all properties are settable, so the text reflects their values when
 * GetCommand is called.
 */
using System;

namespace Calmeria.Cargo.Beregning
{
    [Serializable]
    public class MpsOnlineWorkOrder:WorkOrder
    {
        private const string Command = "MPSONLINE";
        public long AnsattNr { get; set; }

        public DateTime DateTime { get; set; }

        public long JobbNr { get; set; }

        public MpsOnlineWorkOrder(long ansattNr, DateTime dateTime, long jobbNr)
        {         
          AnsattNr=ansattNr;
          DateTime=dateTime;
          JobbNr=jobbNr;
        }


        public override string GetCommand()
        {
            // Unlike the date-only work orders, this format keeps the 24-hour hour and the
            // minutes, giving twelve digits; seconds are dropped.
            return String.Format("{0} {1} {2} {3}",Command, AnsattNr, DateTime.ToString("ddMMyyyyHHmm"), JobbNr);
        }


    }
}
