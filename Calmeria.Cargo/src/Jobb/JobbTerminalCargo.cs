using System;

namespace Calmeria.Cargo.Jobb
{
    [Serializable]
    /// <summary>
    /// Denne klassen har ingen egen klient eller server. Der JobbTerminalCargo blir brukt så må den importere den felles dll og legge til Calmeria.Cargo.Jobb som klient for nye typer av JobbTerminalXCargo
    /// </summary>
    public class JobbTerminalCargo
    {
        /// <summary>
        /// Public fields, not properties, so the data is carried as plain fields.
        /// </summary>
        public string TerminalAddress;
        public string WorkCenter;
    }
}
