namespace Calmeria.Service.Integration.Import {
    /// <summary>
    /// The eventargs used in cases where import events are to pass data around (if some day we need it).
    /// </summary>
    public class ImportEventArgs {
    }
}
