namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// Constants of the calculation form.
    /// </summary>
    public static class Factory
    {
        public static class Constant
        {
            /// <summary>
            /// Time type numbers (TimeTypeNr) of the times of a calculation form.
            /// </summary>
            public enum BERTIDSTYPER
            {
                CORE_START = 110,
                CORE_END = 111,
                BREAK = 120,
                BREAK_END = 121,
                AUTOMATIC_IN = 123,
                AUTOMATIC_OUT = 125,
                APPRECIATION_TIME = 130,
                OVERTIME = 140,
                LIMITED_ABSENCE_START = 150,
                LIMITED_ABSENCE_END = 151,
                BREAK_DEDUCTION = 160
            }
        }
    }
}
