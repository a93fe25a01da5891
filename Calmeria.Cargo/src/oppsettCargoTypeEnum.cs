/*
 * Setup cargo kinds with explicit values 0 to 9, ApplicationSettingsWithRelations being the
 * default value.
 */
namespace Calmeria.Cargo
{
    public enum oppsettCargoTypeEnum
    {
        ApplicationSettingsWithRelations = 0,

        Godkjenning = 1,

        Oppfolging = 2,

        Prosjekt = 3,

        AML = 4,

        DagligOppfoelging = 5,

        Fravaer = 6,

        ResultatRapport = 7,

        Application = 8,

        AbsencePercentReport = 9,

    }
}
