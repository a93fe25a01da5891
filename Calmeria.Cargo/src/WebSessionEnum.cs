/*
 * Session keys numbered from 1, so a default 0 names none; AnsattIdentity to
 * UserIdForPasswordReset take 1 to 18.
 */
namespace Calmeria.Cargo
{
    public enum WebSessionEnum
    {
        AnsattIdentity = 1,
        ValgProsjektDato,
        VisVelkomstmelding,
        OppsettCargo,
        ObjektCargo,
        AnsattCargo,
        LisensCargo,
        ProsjectIdGuidCollection,
        SumKategori95List,
        SumKategori96List,
        SumKategori98List,
        SumKategori99List,
        ProjectSetup,
        ProsjektfordelingFinnes,
        SpraakKode,
        ManagedEmployeeIdentity,
        ViewState,
        UserIdForPasswordReset,
        /// <summary>
        /// Jumps to 30, leaving 19 to 29 unused; the members after it take 31 to 34.
        /// </summary>
        PasswordChangeRequired = 30,
        TwoFactorAuthRequired,
        TwoFactorAuthCodeEntered,
        TwoFactorAuthCodeEnteredForOtherRole,
        UserIdentity
    }
}
