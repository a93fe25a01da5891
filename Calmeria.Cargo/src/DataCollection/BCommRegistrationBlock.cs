using System;

namespace Calmeria.Cargo.DataCollection;

/// <summary>
/// One fixed-width field of a terminal registration record. Start is the 1-based position of the
/// first character; FillChar pads the value to Length on the side away from Alignment.
/// </summary>
[Serializable]
public class BCommRegistrationBlock
{
    public BCommRegistrationBlock(string type, RegistrationBlockDataTypeEnum blockType, RegistrationBlockAlignmentEnum alignment, short start, short length, string fillChar)
    {
        Type = type;
        BlockType = blockType;
        Alignment = alignment;
        Start = start;
        Length = length;
        FillChar = fillChar;
    }

    /// <summary>
    /// The block name, e.g. "adresse", "type" or "kort".
    /// </summary>
    public string Type { get; private set; }

    public RegistrationBlockDataTypeEnum BlockType { get; private set; }

    public RegistrationBlockAlignmentEnum Alignment { get; private set; }

    public short Start { get; private set; }

    public short Length { get; private set; }

    public string FillChar { get; private set; }

    /// <summary>
    /// The block's part of a record; the part that lies within the record when the record ends
    /// early, and empty when it ends before the block.
    /// </summary>
    internal string ReadFrom(string registrationString)
    {
        var index = Start - 1;
        if (index >= registrationString.Length)
        {
            return string.Empty;
        }

        return registrationString.Substring(index, Math.Min(Length, registrationString.Length - index));
    }

    public override string ToString()
    {
        return string.Format("{0}({1},{2})", Type, Start, Length);
    }
}
