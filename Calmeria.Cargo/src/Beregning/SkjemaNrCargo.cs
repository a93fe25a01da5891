/*
 * Serializable pair of schema numbers, MSkjemaNr and PSkjemaNr, with no behaviour.
 */
namespace Calmeria.Cargo.Beregning
{
    using System;

    [Serializable]
    public class SkjemaNrCargo
    {
        public int MSkjemaNr { get; set; }

        public int PSkjemaNr { get; set; }
    }
}
