namespace Calmeria.Cargo.Korreksjon
{
    public enum KorreksjonReturAarsakEnum
    {
        /// <summary>
        /// Reasons a correction is returned; the first three cover registration order errors.
        /// </summary>
        UgyldigRegistreringRekkefoelgeForrige,
        UgyldigRegistreringRekkefoelgeNeste,
        UgyldigRegistreringRekkefoelgeTomDag,
        UgyldigFravaersregistrering,
        AbsenceRegistrationWithMessage
        // Solution: temporary solution to keep the absence registration warning type along with returned message
    }

}
