/*
 * Immutable snapshot of one schema: its number, name, short name, work length, absence-zone start
 * and end, and core-time start and end. All fields are set once in the constructor and exposed as
 * read-only properties, so a copy can be passed around without being altered.
 */
namespace Calmeria.Cargo.Beregning
{
    using System;

    [Serializable]
    public class SkjemaInfoCargo
    {
        private readonly DateTime _fravaerSoneEnd;
        private readonly DateTime _fravaerSoneStart;
        private readonly DateTime _KjerneTidEnd;
        private readonly DateTime _KjerneTidStart;
        private readonly string _kortnavn;
        private readonly double _skjemaArbLengde;
        private readonly string _skjemaNavn;
        private readonly int _skjemaNr;

        /// <summary>
        /// No checks are made here. A start later than its end, or null names, are stored as given.
        /// </summary>
        public SkjemaInfoCargo(int skjemaNr, string skjemaNavn, string kortnavn, double skjemaArbeidsLengde, DateTime fravaerSoneStart, DateTime fravaerSoneEnd, DateTime kjernetidStart,
                               DateTime kjernetidEnd)
        {
            _skjemaNr = skjemaNr;
            _skjemaNavn = skjemaNavn;
            _kortnavn = kortnavn;
            _skjemaArbLengde = skjemaArbeidsLengde;
            _fravaerSoneStart = fravaerSoneStart;
            _fravaerSoneEnd = fravaerSoneEnd;
            _KjerneTidStart = kjernetidStart;
            _KjerneTidEnd = kjernetidEnd;
        }

        public int SkjemaNr => _skjemaNr;

        public string SkjemaNavn => _skjemaNavn;

        public string KortNavn => _kortnavn;

        public double SkjemaArbeidsLengde => _skjemaArbLengde;

        /// <summary>
        /// Absence zone and core time each come as a start/end pair of DateTime values; any range
        /// meaning is left to the callers.
        /// </summary>
        public DateTime FraverSoneStart => _fravaerSoneStart;

        public DateTime FraversoneEnd => _fravaerSoneEnd;

        public DateTime KjerneTidStart => _KjerneTidStart;

        public DateTime KjerneTidEnd => _KjerneTidEnd;
    }
}
