namespace Calmeria.Service {
    /// <summary>
    /// Common members every service exposes, so callers can identify the host and check it answers.
    /// </summary>
    public interface IAbstractService {
        /// <summary>
        /// Name of the server (machine)
        /// </summary>
        string MaskinNavn { get; }
        bool Ping();
    }
}
