using System;

namespace Calmeria.Cargo.DataCollection;

/// <summary>
/// A data collection stream and its counters (a row of STREAMS); Number is the last two digits of
/// the stream name.
/// </summary>
[Serializable]
public class StreamCargo
{
    public StreamCargo(int number, bool isRunning, DateTime lastStatusChange, int registrationCount, double registrationAverageProcessingtime, double registrationMaxProcessingTime)
    {
        Number = number;
        IsRunning = isRunning;
        LastStatusChange = lastStatusChange;
        RegistrationCount = registrationCount;
        RegistrationAverageProcessingtime = registrationAverageProcessingtime;
        RegistrationMaxProcessingTime = registrationMaxProcessingTime;
    }

    public int Number { get; private set; }

    public bool IsRunning { get; set; }

    public DateTime LastStatusChange { get; set; }

    public int RegistrationCount { get; set; }

    /// <summary>
    /// Milliseconds.
    /// </summary>
    public double RegistrationAverageProcessingtime { get; set; }

    /// <summary>
    /// Milliseconds.
    /// </summary>
    public double RegistrationMaxProcessingTime { get; set; }
}
