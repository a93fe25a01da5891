using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.DataCollection;

/// <summary>
/// A terminal in a data collection stream, keyed by its two-character address. The address
/// encodes the group and device id as the characters '@' + id, so group 0 device 1 is "@A".
/// </summary>
[Serializable]
public class TerminalCargo : IPersistable
{
    private const char AddressBase = '@';

    public TerminalCargo(string address)
    {
        Address = address;
        StreamNumber = int.MinValue;
        IsNew = true;
    }

    public TerminalCargo(string address, string position, string type, int streamNumber, bool active, bool offlineForRepairs, bool isCompatibleMode)
    {
        Address = address;
        Position = position;
        Type = type;
        StreamNumber = streamNumber;
        Active = active;
        OfflineForRepairs = offlineForRepairs;
        IsCompatibleMode = isCompatibleMode;
    }

    public string Address { get; private set; }

    /// <summary>
    /// Where the terminal stands (its description).
    /// </summary>
    public string Position { get; set; }

    public string Type { get; set; }

    /// <summary>
    /// int.MinValue when the terminal is in no stream.
    /// </summary>
    public int StreamNumber { get; set; }

    public bool Active { get; set; }

    public bool OfflineForRepairs { get; set; }

    public bool IsCompatibleMode { get; set; }

    public OperatingModeEnum OperatingMode { get; set; }

    public bool IsNew { get; set; }

    public bool IsChanged { get; set; }

    public static string GetAddress(short groupId, short deviceId)
    {
        return new string(new[] { (char)(AddressBase + groupId), (char)(AddressBase + deviceId) });
    }

    /// <summary>
    /// The group and device id from the address at the start of a record or reply, e.g. "@A T4"
    /// gives group 0, device 1.
    /// </summary>
    public static (int gid, int did) GetGidDidFromData(string data)
    {
        return (data[0] - AddressBase, data[1] - AddressBase);
    }

    public override string ToString()
    {
        return string.Format("{0} {1} stream:{2} active:{3}", Address, Position, StreamNumber, Active);
    }
}
