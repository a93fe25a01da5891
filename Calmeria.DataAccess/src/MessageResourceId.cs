using Calmeria.Resources;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Names of the WinTid resource strings that data access exceptions carry in ResourceName.
    /// </summary>
    public static class MessageResourceId
    {
        public const string WinTidFM_Generell_KlarteIkkeViseData = nameof(WinTid.WinTidFM_Generell_KlarteIkkeViseData);
        public const string WinTidFM_Generell_KlarteIkkeLagreData = nameof(WinTid.WinTidFM_Generell_KlarteIkkeLagreData);
        public const string WinTidFM_Generell_KlarteIkkeSletteData = nameof(WinTid.WinTidFM_Generell_KlarteIkkeSletteData);
        public const string WinTidFM_MinTid_Fravaer_KlarteIkkeLagrePlanlagtFravaer = nameof(WinTid.WinTidFM_MinTid_Fravaer_KlarteIkkeLagrePlanlagtFravaer);
    }
}
