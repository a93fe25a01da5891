/*
 * Import manager stages from NotStarted through Finishing, then Failed or one of two completed
 * outcomes.
 */
namespace Calmeria.Service.Integration.Import {
    public enum ImportManagerStatusEnum {
        NotStarted, Parsing, Processing, Finishing, Failed, CompletedWithErrors, CompletedOk
    }
}
