using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.DataCollection;

/// <summary>
/// A record received from a terminal, split into its blocks by the layout of its registration
/// type. The type code is read from the "type" block of the common layout. RegistrationTypes holds
/// one layout per type; it starts with the common blocks (and the editable types' optional blocks
/// at zero length) and is replaced from the configuration by whoever loads it.
/// Status records (St, S7) are of kind Status, the check record (B8) is a Query and all other
/// types are Bookings.
/// </summary>
[Serializable]
public class BCommRegistrationStringCargo
{
    private const string TypeBlockName = "type";

    public static Dictionary<BCommRegistrationTypeEnum, BCommRegistrationType> RegistrationTypes { get; set; } = CreateDefaultRegistrationTypes();

    private BCommRegistrationStringCargo(string registrationString, BCommRegistrationTypeEnum registrationType, BCommRegistrationStringCargoType type, Dictionary<string, string> blokker)
    {
        RegistrationString = registrationString;
        RegistrationType = registrationType;
        Type = type;
        Blokker = blokker;
    }

    /// <summary>
    /// The record as received.
    /// </summary>
    public string RegistrationString { get; private set; }

    public BCommRegistrationTypeEnum RegistrationType { get; private set; }

    public BCommRegistrationStringCargoType Type { get; private set; }

    /// <summary>
    /// The value of each block of the layout, by block name, as it stands in the record (fill
    /// characters included).
    /// </summary>
    public Dictionary<string, string> Blokker { get; private set; }

    /// <summary>
    /// Throws FormatException for an empty record or one whose type code is not a known
    /// registration type.
    /// </summary>
    public static BCommRegistrationStringCargo Parse(string registrationString)
    {
        BCommRegistrationStringCargo result;
        if (!TryParse(registrationString, out result))
        {
            throw new FormatException("Unknown or invalid registration string: '" + registrationString + "'");
        }

        return result;
    }

    public static bool TryParse(string registrationString, out BCommRegistrationStringCargo result)
    {
        result = null;
        if (string.IsNullOrEmpty(registrationString))
        {
            return false;
        }

        var typeCode = RegistrationTypes[BCommRegistrationTypeEnum.B1][TypeBlockName].ReadFrom(registrationString);
        BCommRegistrationTypeEnum registrationType;
        // The code must be a member name exactly ("St", not "ST"); numeric text is not a code.
        if (typeCode.Length == 0 || char.IsDigit(typeCode[0]) || !Enum.TryParse(typeCode, false, out registrationType)
            || !RegistrationTypes.ContainsKey(registrationType))
        {
            return false;
        }

        var blokker = new Dictionary<string, string>();
        foreach (var block in RegistrationTypes[registrationType])
        {
            blokker[block.Type] = block.ReadFrom(registrationString);
        }

        result = new BCommRegistrationStringCargo(registrationString, registrationType, GetCargoType(registrationType), blokker);
        return true;
    }

    private static BCommRegistrationStringCargoType GetCargoType(BCommRegistrationTypeEnum registrationType)
    {
        switch (registrationType)
        {
            case BCommRegistrationTypeEnum.St:
            case BCommRegistrationTypeEnum.S7:
                return BCommRegistrationStringCargoType.Status;
            case BCommRegistrationTypeEnum.B8:
                return BCommRegistrationStringCargoType.Query;
            default:
                return BCommRegistrationStringCargoType.Booking;
        }
    }

    /// <summary>
    /// The editable types get their layout from an empty definition; every other type gets the
    /// common blocks alone, taken from B1's layout.
    /// </summary>
    private static Dictionary<BCommRegistrationTypeEnum, BCommRegistrationType> CreateDefaultRegistrationTypes()
    {
        var result = new Dictionary<BCommRegistrationTypeEnum, BCommRegistrationType>();
        foreach (var registrationType in BCommRegistrationType.CreateRegistrationTypes(new BcommRegistrationTypesDefinitionCargo()))
        {
            result[registrationType.Type] = registrationType;
        }

        var common = result[BCommRegistrationTypeEnum.B1];
        foreach (BCommRegistrationTypeEnum type in Enum.GetValues(typeof(BCommRegistrationTypeEnum)))
        {
            if (!result.ContainsKey(type))
            {
                var registrationType = new BCommRegistrationType(type);
                foreach (var block in common)
                {
                    registrationType[block.Type] = block;
                }

                result[type] = registrationType;
            }
        }

        return result;
    }

    public override string ToString()
    {
        return RegistrationType + ": " + RegistrationString;
    }
}
