/*
 * Pairs the text built for a deadline message with a validity flag; the two-argument constructor
 * leaves MessageType at its default value.
 */
using System;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class DeadlineMessageResult
    {
        public DeadlineMessageResult(string textResult, bool valid)
        {
            this.TextResult = textResult;
            this.Valid = valid;
        }

        public string TextResult { get; set; }
        public bool Valid { get; set; }

        public DeadlineMessageType MessageType { get; set; }

        public DeadlineMessageResult() { }
    }
}
