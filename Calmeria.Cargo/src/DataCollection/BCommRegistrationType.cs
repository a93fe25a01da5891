/*
 * Describes the fixed-width layout of one registration record type as a set of named blocks, each
 * with a data type, alignment, start position, length and fill character. CreateRegistrationTypes
 * builds one layout for each type in EditableRegistrationTypes. It starts from the eight shared
 * blocks of CreateBasicRegistrationType, then calls AddBlock for the type-specific fields read
 * from a BcommRegistrationTypesDefinitionCargo. AddBlock places each new block right after the
 * furthest-reaching block already present, so the order of the AddBlock calls fixes every
 * position. The blocks live in a dictionary keyed by name, which the indexer and the enumerator
 * expose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.DataCollection;

[Serializable]
public class BCommRegistrationType : IEnumerable<BCommRegistrationBlock>
{
    /// <summary>
    /// Set only by the constructor.
    /// </summary>
    public BCommRegistrationTypeEnum Type { get; private set; }
    /// <summary>
    /// Holds at most one block per name. AddBlock reads the start and length of every entry here to
    /// place the next block.
    /// </summary>
    private readonly Dictionary<string, BCommRegistrationBlock> _blocks =
        new Dictionary<string, BCommRegistrationBlock>();

    public BCommRegistrationType(BCommRegistrationTypeEnum type)
    {
        Type = type;
    }

    /// <summary>
    /// Reading an unknown name throws KeyNotFoundException from the dictionary. Setting replaces
    /// any block already stored under the name, and the object initializer in
    /// CreateBasicRegistrationType goes through this setter.
    /// </summary>
    public BCommRegistrationBlock this[string blockType]
    {
        get { return _blocks[blockType]; }
        set
        {
            // Removing first lets Add succeed for a name that is already present; Add alone would
            // throw on the duplicate key.
            if (_blocks.ContainsKey(blockType))
            {
                _blocks.Remove(blockType);
            }

            _blocks.Add(blockType, value);
        }
    }

    /// <summary>
    /// Copies the block values into a new list and enumerates that list, so adding or replacing
    /// blocks while a caller iterates does not disturb the iteration.
    /// </summary>
    public IEnumerator<BCommRegistrationBlock> GetEnumerator()
    {
        var blockList = new List<BCommRegistrationBlock>();
        foreach (var block in _blocks)
        {
            blockList.Add(block.Value);
        }

        return blockList.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Arguments are, in order, name, data type, alignment, start, length and fill character, the
    /// same order AddBlock passes them. Of these eight blocks kort reaches furthest (start 18 plus
    /// length 13 = 31), so the first type-specific block added by AddBlock starts at 31.
    /// </summary>
    private static BCommRegistrationType CreateBasicRegistrationType(BCommRegistrationTypeEnum type)
    {
        return new BCommRegistrationType(type)
        {
            ["adresse"] = new BCommRegistrationBlock("adresse", RegistrationBlockDataTypeEnum.Alphanumeric, RegistrationBlockAlignmentEnum.Left, 1, 2, string.Empty),
            ["alarm-id"] = new BCommRegistrationBlock("alarm-id", RegistrationBlockDataTypeEnum.Alphanumeric, RegistrationBlockAlignmentEnum.Left, 17, 1, "0"),
            ["bpa-ci"] = new BCommRegistrationBlock("bpa-ci", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, 6, 1, string.Empty),
            ["bpa-mode"] = new BCommRegistrationBlock("bpa-mode", RegistrationBlockDataTypeEnum.Alphanumeric, RegistrationBlockAlignmentEnum.Left, 3, 1, string.Empty),
            ["dato"] = new BCommRegistrationBlock("dato", RegistrationBlockDataTypeEnum.Date, RegistrationBlockAlignmentEnum.Right, 7, 6, string.Empty),
            ["type"] = new BCommRegistrationBlock("type", RegistrationBlockDataTypeEnum.Alphanumeric, RegistrationBlockAlignmentEnum.Right, 4, 2, string.Empty),
            ["tid"] = new BCommRegistrationBlock("tid", RegistrationBlockDataTypeEnum.Time, RegistrationBlockAlignmentEnum.Right, 13, 4, string.Empty),
            ["kort"] = new BCommRegistrationBlock("kort", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, 18, 13, "0")
        };
    }

    /// <summary>
    /// Builds a new list on every read, so a caller that changes it does not affect later reads.
    /// CreateRegistrationTypes produces one layout for each of these twelve types, in this order.
    /// </summary>
    public static List<BCommRegistrationTypeEnum> EditableRegistrationTypes
    {
        get
        {
            return new List<BCommRegistrationTypeEnum>
            {
                BCommRegistrationTypeEnum.B1,
                BCommRegistrationTypeEnum.B3,
                BCommRegistrationTypeEnum.B4,
                BCommRegistrationTypeEnum.B5,
                BCommRegistrationTypeEnum.B6,
                BCommRegistrationTypeEnum.CA,
                BCommRegistrationTypeEnum.CB,
                BCommRegistrationTypeEnum.FA,
                BCommRegistrationTypeEnum.FE,
                BCommRegistrationTypeEnum.FG,
                BCommRegistrationTypeEnum.FH,
                BCommRegistrationTypeEnum.KS,
            };
        }
    }

    /// <summary>
    /// Appends a block after the existing layout. A name that is already present throws
    /// InvalidOperationException, so each field can be added only once per type; the indexer is the
    /// way to replace a block.
    /// </summary>
    public void AddBlock(string blockName, RegistrationBlockDataTypeEnum dataType, RegistrationBlockAlignmentEnum alignment, short length, string fillchar)
    {
        if (_blocks.ContainsKey(blockName))
        {
            throw new InvalidOperationException("A block with the name " + blockName + " already exists in thie BCommRegistrationType. You can only add blocks that are not in the list.");
        }

        // start ends up as the largest Start + Length among the existing blocks, whatever the
        // dictionary order. Example: on a basic layout the largest end is 31 from kort, so a block
        // of length 3 is placed at 31 and the next one at 34. With no blocks, start stays 0.
        short start = 0;
        foreach (var block in _blocks.Select(block => block.Value))
        {
            var blockEnd = (short)(block.Start + block.Length);
            if (blockEnd >= start)
            {
                start = blockEnd;
            }
        }

        // Goes through the indexer setter; the duplicate check above has already ruled out a
        // replacement.
        this[blockName] = new BCommRegistrationBlock(blockName, dataType, alignment, start, length, fillchar);
    }

    /// <summary>
    /// Within each case the AddBlock calls run in the order written, and that order decides where
    /// each field sits in the record. Reordering them shifts every later field.
    /// </summary>
    public static List<BCommRegistrationType> CreateRegistrationTypes(BcommRegistrationTypesDefinitionCargo typedefinition)
    {
        var result = new List<BCommRegistrationType>();

        foreach (var regtype in EditableRegistrationTypes)
        {
            var bcommRegistrationType = CreateBasicRegistrationType(regtype);

            switch (regtype)
            {
                case BCommRegistrationTypeEnum.B1:
                    // kalender takes precedence: when both lengths are positive only kalender is
                    // added, and when neither is positive B1 keeps only the basic blocks.
                    if (typedefinition.KalenderLengde > 0)
                    {
                        bcommRegistrationType.AddBlock("kalender", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.KalenderLengde, "0");
                    }
                    else if (typedefinition.SkjemaLengde > 0)
                    {
                        bcommRegistrationType.AddBlock("skjema", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.SkjemaLengde, "0");
                    }

                    break;
                case BCommRegistrationTypeEnum.B3:
                case BCommRegistrationTypeEnum.B4:
                case BCommRegistrationTypeEnum.B5:
                    // Added without a length check, so a FravaerskodeLengde of zero still adds a
                    // frvkode block of length zero that takes no positions.
                    bcommRegistrationType.AddBlock("frvkode", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.FravaerskodeLengde, string.Empty);
                    break;
                case BCommRegistrationTypeEnum.B6:
                    bcommRegistrationType.AddBlock("otkode", RegistrationBlockDataTypeEnum.Alphanumeric, RegistrationBlockAlignmentEnum.Right, typedefinition.OvertidskodeLengde, string.Empty);
                    break;
                // A positive JobbnummerLengde puts a single jobbnr block in place of the p-fields.
                // delnr and delantall follow in either case, after whichever was added.
                case BCommRegistrationTypeEnum.CA:
                    if (typedefinition.JobbnummerLengde > 0)
                    {
                        bcommRegistrationType.AddBlock("jobbnr", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.JobbnummerLengde, "0");
                    }
                    else
                    {
                        AddPfieldsToRegistrationType(bcommRegistrationType, typedefinition);
                    }

                    bcommRegistrationType.AddBlock("delnr", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.DelNrLengde, "0");
                    bcommRegistrationType.AddBlock("delantall", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.DelantallLengde, "0");
                    break;
                case BCommRegistrationTypeEnum.CB:
                    bcommRegistrationType.AddBlock("delnr", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.DelNrLengde, "0");
                    bcommRegistrationType.AddBlock("delantall", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.DelantallLengde, "0");
                    break;
                case BCommRegistrationTypeEnum.FA:
                    if (typedefinition.JobbnummerLengde > 0)
                    {
                        bcommRegistrationType.AddBlock("jobbnr", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.JobbnummerLengde, "0");
                    }
                    else
                    {
                        AddPfieldsToRegistrationType(bcommRegistrationType, typedefinition);
                    }

                    break;
                case BCommRegistrationTypeEnum.FE:
                case BCommRegistrationTypeEnum.FG:

                    // antall and vrak are each optional, but when present they come before jobbnr
                    // or the p-fields. Example: with antall 4 and vrak 3, antall sits at 31, vrak
                    // at 35 and jobbnr at 38.
                    if (typedefinition.AntallLengde > 0)
                    {
                        bcommRegistrationType.AddBlock("antall", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.AntallLengde, "0");
                    }

                    if (typedefinition.VrakLengde > 0)
                    {
                        bcommRegistrationType.AddBlock("vrak", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.VrakLengde, "0");
                    }

                    if (typedefinition.JobbnummerLengde > 0)
                    {
                        bcommRegistrationType.AddBlock("jobbnr", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.JobbnummerLengde, "0");
                    }
                    else
                    {
                        AddPfieldsToRegistrationType(bcommRegistrationType, typedefinition);
                    }

                    break;
                case BCommRegistrationTypeEnum.FH:
                    // Unlike FE and FG, FH adds antall and vrak without checking their lengths.
                    bcommRegistrationType.AddBlock("antall", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.AntallLengde, "0");
                    bcommRegistrationType.AddBlock("vrak", RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.VrakLengde, "0");
                    break;
                case BCommRegistrationTypeEnum.KS:
                    AddKsNivaasToRegistrationType(bcommRegistrationType, typedefinition);
                    break;
            }

            result.Add(bcommRegistrationType);
        }

        return result;
    }

    /// <summary>
    /// Adds pfelt1 to pfelt5 in order and skips any field whose length is not positive. A skipped
    /// field leaves no gap, so the next field starts where the last added one ended. Each field's
    /// flag chooses either Alphanumeric with an empty fill character or Number with fill "0".
    /// </summary>
    private static void AddPfieldsToRegistrationType(BCommRegistrationType type, BcommRegistrationTypesDefinitionCargo typedefinition)
    {
        if (typedefinition.Pfelt1Lengde > 0)
        {
            type.AddBlock("pfelt1", (typedefinition.Pfelt1ErAlfanumerisk) ? RegistrationBlockDataTypeEnum.Alphanumeric : RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.Pfelt1Lengde, (typedefinition.Pfelt1ErAlfanumerisk) ? string.Empty : "0");
        }

        if (typedefinition.Pfelt2Lengde > 0)
        {
            type.AddBlock("pfelt2", (typedefinition.Pfelt2ErAlfanumerisk) ? RegistrationBlockDataTypeEnum.Alphanumeric : RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.Pfelt2Lengde, (typedefinition.Pfelt2ErAlfanumerisk) ? string.Empty : "0");
        }

        if (typedefinition.Pfelt3Lengde > 0)
        {
            type.AddBlock("pfelt3", (typedefinition.Pfelt3ErAlfanumerisk) ? RegistrationBlockDataTypeEnum.Alphanumeric : RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.Pfelt3Lengde, (typedefinition.Pfelt3ErAlfanumerisk) ? string.Empty : "0");
        }

        if (typedefinition.Pfelt4Lengde > 0)
        {
            type.AddBlock("pfelt4", (typedefinition.Pfelt4ErAlfanumerisk) ? RegistrationBlockDataTypeEnum.Alphanumeric : RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.Pfelt4Lengde, (typedefinition.Pfelt4ErAlfanumerisk) ? string.Empty : "0");
        }

        if (typedefinition.Pfelt5Lengde > 0)
        {
            type.AddBlock("pfelt5", (typedefinition.Pfelt5ErAlfanumerisk) ? RegistrationBlockDataTypeEnum.Alphanumeric : RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.Pfelt5Lengde, (typedefinition.Pfelt5ErAlfanumerisk) ? string.Empty : "0");
        }
    }

    /// <summary>
    /// Follows the same pattern as the p-fields for the five ks_nivaa levels, except that the
    /// single KsErAlfanumerisk flag sets the data type and fill character for all of them.
    /// </summary>
    private static void AddKsNivaasToRegistrationType(BCommRegistrationType type, BcommRegistrationTypesDefinitionCargo typedefinition)
    {
        if (typedefinition.KsNivaa1Lengde > 0)
        {
            type.AddBlock("ks_nivaa1", (typedefinition.KsErAlfanumerisk) ? RegistrationBlockDataTypeEnum.Alphanumeric : RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.KsNivaa1Lengde, (typedefinition.KsErAlfanumerisk) ? string.Empty : "0");
        }

        if (typedefinition.KsNivaa2Lengde > 0)
        {
            type.AddBlock("ks_nivaa2", (typedefinition.KsErAlfanumerisk) ? RegistrationBlockDataTypeEnum.Alphanumeric : RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.KsNivaa2Lengde, (typedefinition.KsErAlfanumerisk) ? string.Empty : "0");
        }

        if (typedefinition.KsNivaa3Lengde > 0)
        {
            type.AddBlock("ks_nivaa3", (typedefinition.KsErAlfanumerisk) ? RegistrationBlockDataTypeEnum.Alphanumeric : RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.KsNivaa3Lengde, (typedefinition.KsErAlfanumerisk) ? string.Empty : "0");
        }

        if (typedefinition.KsNivaa4Lengde > 0)
        {
            type.AddBlock("ks_nivaa4", (typedefinition.KsErAlfanumerisk) ? RegistrationBlockDataTypeEnum.Alphanumeric : RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.KsNivaa4Lengde, (typedefinition.KsErAlfanumerisk) ? string.Empty : "0");
        }

        if (typedefinition.KsNivaa5Lengde > 0)
        {
            type.AddBlock("ks_nivaa5", (typedefinition.KsErAlfanumerisk) ? RegistrationBlockDataTypeEnum.Alphanumeric : RegistrationBlockDataTypeEnum.Number, RegistrationBlockAlignmentEnum.Right, typedefinition.KsNivaa5Lengde, (typedefinition.KsErAlfanumerisk) ? string.Empty : "0");
        }
    }
}
