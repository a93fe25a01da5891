/*
 * Reasons a registration order check can fail, numbered 0 to 15 without gaps; NoError at 0 makes
 * an unset value read as no error. Sequence problems take 1 to 9, and failed code, number and
 * lookup checks follow from 10.
 */
namespace Calmeria.Cargo
{
    public enum RegistrationOrderValidationFailureReasonEnum
    {
        NoError = 0,
        CurrentHasLaterDateThanPreviousRegistration = 1,
        InWhileNotOut = 2,
        OutWhileNotIn = 3,
        OutWithNoPriorRegistration = 4,
        OvertimeWhileNotIn = 5,
        OvertimeWithNoPriorRegistration = 6,
        JobChangeWhileNotIn = 7,
        JobChangeWhileNoPriorRegistration = 8,
        NotInWhenShRegistration = 9,
        AbsenceCodeNotValid = 10,
        NotValidSkjemaNr = 11,
        NotValidKalenderNr = 12,
        CouldNotFindFixedJob = 13,
        CouldNotFindLastRegistredJob = 14,
        CouldNotFindCalendar = 15,
    }
}
