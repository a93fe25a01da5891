/*
 * Carries five schema values for an export: two ints and three DateTime values. It has plain
 * getters and setters with no checks or change tracking.
 */
using System;

namespace Calmeria.Cargo.Integration.Export;

[Serializable]
public class HogiaSchemaExportCargo
{
    private int _skjemaNr;
    private int _dognUtvidelseMinus;
    private DateTime _skjemaArbLengde;
    private DateTime _fraKlokke;
    private DateTime _tilKlokke;

    /// <summary>
    /// Leaves both ints at zero and all three DateTime fields at DateTime.MinValue.
    /// </summary>
    public HogiaSchemaExportCargo()
    {
    }

    /// <summary>
    /// Stores each argument exactly as passed, with no checks.
    /// </summary>
    public HogiaSchemaExportCargo(int skjemaNr, int dognUtvidelseMinus, DateTime skjemaArbLengde,
        DateTime fraKlokke, DateTime tilKlokke)
    {
        _skjemaNr = skjemaNr;
        _dognUtvidelseMinus = dognUtvidelseMinus;
        _skjemaArbLengde = skjemaArbLengde;
        _fraKlokke = fraKlokke;
        _tilKlokke = tilKlokke;
    }

    public int SkjemaNr {
        get => _skjemaNr;
        set => _skjemaNr = value;
    }

    public int DognUtvidelseMinus {
        get => _dognUtvidelseMinus;
        set => _dognUtvidelseMinus = value;
    }

    public DateTime SkjemaArbLengde {
        get => _skjemaArbLengde;
        set => _skjemaArbLengde = value;
    }

    public DateTime FraKlokke {
        get => _fraKlokke;
        set => _fraKlokke = value;
    }

    public DateTime TilKlokke {
        get => _tilKlokke;
        set => _tilKlokke = value;
    }
}
