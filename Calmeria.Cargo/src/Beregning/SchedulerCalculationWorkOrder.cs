namespace Calmeria.Cargo.Beregning
{
    using System;

    /// <summary>
    /// Work order that runs a calculation program, either for one employee or, in batch mode, for a
    /// range of employee numbers.
    /// </summary>
    [Serializable]
    public class SchedulerCalculationWorkOrder : WorkOrder
    {
        private readonly bool _workOrderIsBatch;
        private const string ProgramBeregning = "BEREGNPROG";
        private const string ProgramFravSjekk = "FRAVSJEKKPROG";
        private const string ProgramFravBeregn = "BEREGNFRAVPROG";

        /// <summary>
        /// Constructor to use when just one employee should be calculates (single calc)
        /// </summary>
        /// <param name="ansattNr">Employee number to calculate</param>
        /// <param name="calculationType">The type/program to run for this calculation</param>
        public SchedulerCalculationWorkOrder(long ansattNr, CalculationTypeEnum calculationType)
        {
            EmployeeNumber = ansattNr;
            CalculationType = calculationType;
        }

        /// <summary>
        /// Constructor to use when we want to set up a batch calc
        /// </summary>
        /// <param name="ansattNrFra">Start employee number</param>
        /// <param name="ansattNrTil">End employee number</param>
        /// <param name="id">Id for calc</param>
        /// <param name="avsenderSystem">System number</param>
        /// <param name="calculationType"></param>
        /// <param name="calculationLocale"></param>
        public SchedulerCalculationWorkOrder(long ansattNrFra, long ansattNrTil, Guid id, string avsenderSystem, CalculationTypeEnum calculationType,
                                             string calculationLocale = "false")
        {
            AnsattNrFra = ansattNrFra;
            AnsattNrTil = ansattNrTil;
            Id = id;
            AvsenderSystem = avsenderSystem;
            CalculationType = calculationType;
            CalculationLocale = calculationLocale;
            // This flag decides both the command format and whether the result counters can be
            // read.
            _workOrderIsBatch = true;
        }

        /// <summary>
        /// Number of employee number this calculation applies to, if we have a single calc and not a batch
        /// </summary>
        public long EmployeeNumber { get; private set; }

        /// <summary>
        /// Start emploayee number for calc
        /// </summary>
        public long AnsattNrFra { get; private set; }

        /// <summary>
        /// End employyee number for calc
        /// </summary>
        public long AnsattNrTil { get; private set; }

        /// <summary>
        /// Id for calc
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// System number
        /// </summary>
        public string AvsenderSystem { get; private set; }


        public string CalculationLocale { get; set; }

        /// <summary>
        /// How to calculatet this - by calc program or a forcalc program
        /// </summary>
        public CalculationTypeEnum CalculationType { get; private set; }

        public int OkCount
        {
            get
            {
                if(!_workOrderIsBatch)
                    throw new NotSupportedException("OkCount is only meaningful when a batch calculation is performed.");

                // When the worker reports a negative ReturnCode, both counters return 0 instead of
                // parsing ReturnMessage.
                if(HasErrors())
                    return 0;

                return ExtractOkCount();
            }
        }

        public int ErrorCount
        {
            get
            {
                if(!_workOrderIsBatch)
                    throw new NotSupportedException("ErrorCount is only meaningful when a batch calculation is performed.");

                if(HasErrors())
                    return 0;

                return ExtractErrorCount();
            }
        }

        private int ExtractOkCount()
        {
            if(!_workOrderIsBatch)
                throw new NotSupportedException("ExtractOkCount can only be used when a batch calculation is performed.");

            if(string.IsNullOrEmpty(ReturnMessage))
                return 0;

            if(!ReturnMessage.StartsWith("OK"))
                return 0;

            // Expects ReturnMessage to look like "OK:<n>;...". For example, "OK:12;FEIL:3;" gives
            // 12. Throws if the message has no ';' or the text between is not an integer.
            return int.Parse(ReturnMessage.Substring(3, ReturnMessage.IndexOf(';') - 3));
        }

        private int ExtractErrorCount()
        {
            if(!_workOrderIsBatch)
                throw new NotSupportedException("ExtractErrorCount can only be used when a batch calculation is performed.");

            if(string.IsNullOrEmpty(ReturnMessage))
                return 0;

            // FEIL: is only added to the string if there where any calculation errors
            if(!ReturnMessage.Contains(";FEIL:"))
                return 0;

            // The +5 skips the five characters of "FEIL:". For "OK:12;FEIL:3;" this reads "3". A
            // trailing ';' must follow the number, or Substring throws.
            var curPos = ReturnMessage.IndexOf("FEIL:") + 5;
            return int.Parse(ReturnMessage.Substring(curPos, ReturnMessage.IndexOf(';', curPos) - curPos));
        }

        public override string GetCommand()
        {
            string program;
            switch(CalculationType)
            {
                case CalculationTypeEnum.FravaerSjekk:
                    program = ProgramFravSjekk;
                    // The absence check takes no employee or batch arguments, whichever
                    // constructor was used.
                    return program;
                case CalculationTypeEnum.Beregning:
                    program = ProgramBeregning;
                    if(_workOrderIsBatch)
                        return $"{program} {AnsattNrFra} {AnsattNrTil} {Id} {AvsenderSystem}";

                    return $"{program} {EmployeeNumber}";
                case CalculationTypeEnum.FravaersBeregning:
                    program = ProgramFravBeregn;
                    if(_workOrderIsBatch)
                        return $"{program} {AnsattNrFra} {AnsattNrTil} {Id} {AvsenderSystem}";

                    return $"{program} {EmployeeNumber}";
                default:
                    throw new NotSupportedException("The specified calculation type is not supported: " + CalculationType.ToString());
            }
        }
    }
}
