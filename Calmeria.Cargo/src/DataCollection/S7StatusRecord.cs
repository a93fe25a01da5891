/*
 * Parses three status flags from an S7 registration string at character offsets worked out from
 * the length of the S7 layout's tid block, which Parse reads from
 * BCommRegistrationStringCargo.RegistrationTypes. The constructor is private, so instances come
 * only from Parse.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Calmeria.Cargo.DataCollection;

[Serializable]
[SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Convention is to have static members first in class.")]
public class S7StatusRecord
{
    public bool BookingsBlocked { get; private set; }

    public BufferMemoryStatusEnum BufferMemoryStatus { get; private set; }

    public OperatingModeEnum OperatingMode { get; private set; }

    private S7StatusRecord(bool boockingsBlocked, BufferMemoryStatusEnum bufferStatus, OperatingModeEnum operatingMode)
    {
        BookingsBlocked = boockingsBlocked;
        BufferMemoryStatus = bufferStatus;
        OperatingMode = operatingMode;
    }

    public static S7StatusRecord Parse(string registrationString)
    {
        const int TID_START_INDEX = 12;

        // All three offsets follow the tid block, so changing its length in the S7 layout moves
        // all of them. Example: with a tid length of 4 the characters read are at 17, 19 and 23.
        var tidLength = BCommRegistrationStringCargo.RegistrationTypes[BCommRegistrationTypeEnum.S7]["tid"].Length;

        var bookingBlockOffset = TID_START_INDEX + tidLength + 1;
        var bufferMemoryStatusOffset = TID_START_INDEX + tidLength + 3;
        var operatingModeOffset = TID_START_INDEX + tidLength + 7;

        bool bookingsBlocked;
        // Only '0' means bookings are open. '1', '2' and any other character count as blocked, so
        // this switch never throws.
        switch (registrationString[bookingBlockOffset])
        {
            case '0':
                bookingsBlocked = false;
                break;
            case '1':
                bookingsBlocked = true;
                break;
            case '2':
                bookingsBlocked = true;
                break;
            default:
                bookingsBlocked = true;
                break;
        }

        BufferMemoryStatusEnum bufferMemoryStatus;
        // Unlike the booking flag, an unknown character here or in the operating mode throws
        // ArgumentException. A string too short for an offset throws IndexOutOfRangeException from
        // the indexer.
        switch (registrationString[bufferMemoryStatusOffset])
        {
            case '0':
                bufferMemoryStatus = BufferMemoryStatusEnum.BufferEmpty;
                break;
            case '1':
                bufferMemoryStatus = BufferMemoryStatusEnum.BufferNotEmpty;
                break;
            case '2':
                bufferMemoryStatus = BufferMemoryStatusEnum.BufferFull;
                break;
            default:
                throw new ArgumentException(string.Format("Unknown bugffermemory status in status 2 at offset {0}. Expected 0, 1 or 2 but got '{1}'. Regstring: " + registrationString, bufferMemoryStatusOffset, registrationString[bufferMemoryStatusOffset]));
        }

        OperatingModeEnum operatingMode;
        switch (registrationString[operatingModeOffset])
        {
            case '0':
                operatingMode = OperatingModeEnum.Online;
                break;
            case '1':
                operatingMode = OperatingModeEnum.Offline;
                break;
            case '2':
                operatingMode = OperatingModeEnum.Autonomous;
                break;
            default:
                throw new ArgumentException(string.Format("Unknown operatingmode status in status 2 at offset {0}. Expected 0, 1 or 2 but got '{1}'. Regstring: " + registrationString, operatingModeOffset, registrationString[operatingModeOffset]));
        }

        return new S7StatusRecord(bookingsBlocked, bufferMemoryStatus, operatingMode);
    }
}
