using System;

namespace Calmeria.Cargo.Korreksjon
{
    /// <summary>
    /// Klassen er for applikasjonslaget Korreksjon.
    /// </summary>
    /// <remarks>
    /// Cargo-objekt benyttet av Korreksjon.
    /// </remarks>
    [Serializable]
    public class KorreksjonReturCargo
    {
        /// <summary>
        /// Only one of the two check results is set, depending on which constructor was used; the
        /// other stays null.
        /// </summary>
        private readonly KorreksjonReturAarsakEnum _aarsak;
        private readonly ReturCargoFravaerSjekk _rcfs;
        private readonly Calmeria.Cargo.AbsenceCheck.AbsenceCheckResultsCargo _absenceCheckResultCargo;

        /// <summary>
        /// Konstruktører
        /// </summary>
        /// <param name="aarsak">Hva som oppstod av exception</param>
        /// <param name="fravaerSjekkResultat">Resultatet(evt unntakene) fra Fraværsjekk</param>
        public KorreksjonReturCargo(KorreksjonReturAarsakEnum aarsak, ReturCargoFravaerSjekk fravaerSjekkResultat)
        {
            _aarsak = aarsak;
            _rcfs = fravaerSjekkResultat;
        }

        /// <summary>
        /// Konstruktører
        /// </summary>
        /// <param name="aarsak">Hva som oppstod av exception</param>
        /// <param name="absenceCheckResultCargo">Resultatet(evt unntakene) fra absence checker</param>
        public KorreksjonReturCargo(KorreksjonReturAarsakEnum aarsak, Calmeria.Cargo.AbsenceCheck.AbsenceCheckResultsCargo absenceCheckResultCargo)
        {
            _aarsak = aarsak;
            _absenceCheckResultCargo = absenceCheckResultCargo;
        }

        /// <summary>
        /// Konstruktører
        /// </summary>
        /// <param name="aarsak">Hva som oppstod av exception</param>
        public KorreksjonReturCargo(KorreksjonReturAarsakEnum aarsak)
        {
            _aarsak = aarsak;
            // No absence check result comes with this constructor, so both Fravaer and
            // AbsenceCheckResultCargo are null.
            _rcfs = null;
        }

        /// <value>
        /// Aarsak
        /// </value>
        public KorreksjonReturAarsakEnum Aarsak => _aarsak;

        /// <value>
        /// ReturCargoFravaerSjekk
        /// </value>
        public ReturCargoFravaerSjekk Fravaer => _rcfs;

        /// <value>
        /// Absence Check Cargo
        /// </value>
        public Calmeria.Cargo.AbsenceCheck.AbsenceCheckResultsCargo AbsenceCheckResultCargo => _absenceCheckResultCargo;
    }
}
