namespace Calmeria.Cargo
{
    /// <summary>
    /// Implicit values 0 to 5; append new members to keep numbers stable.
    /// </summary>
    public enum AbsenceTableEnum
    {
        AbsenceCheckLeave,
        SelfDeclared,
        SickByDoctor,
        SickChild,
        Vacation,
        VacationWithoutPay,
        AllowedAbsenceCheckReasons = 6,
        FRAVCODE = 7,
        IgnoreSelfDeclaredSicknessAbsenceCheck = 8,
        IgnoreSickleaveAbsenceCheck = 9,
        Sick = 10,
        SyURedAvvikEtterfolger = 11,
        SyURedAvvikFravaer = 12,
        SyURedAvvikFravaerMedDok = 13,
    }
}
