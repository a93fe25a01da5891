/*
 * Carries the field lengths and alphanumeric flags that
 * BCommRegistrationType.CreateRegistrationTypes reads to add type-specific blocks. For most fields
 * a length of zero or less leaves the block out, while frvkode, otkode, delnr, delantall and the
 * FH fields are added at whatever length is given.
 */
using System;

namespace Calmeria.Cargo.DataCollection;

[Serializable]
public class BcommRegistrationTypesDefinitionCargo
{
    public short FravaerskodeLengde { get; set; }
    public short OvertidskodeLengde { get; set; }
    public short SkjemaLengde { get; set; }
    public short KalenderLengde { get; set; }
    public short Pfelt1Lengde { get; set; }
    public short Pfelt2Lengde { get; set; }
    public short Pfelt3Lengde { get; set; }
    public short Pfelt4Lengde { get; set; }
    public short Pfelt5Lengde { get; set; }
    public short JobbnummerLengde { get; set; }
    public short AntallLengde { get; set; }
    public short VrakLengde { get; set; }
    public short DelantallLengde { get; set; }
    public short DelNrLengde { get; set; }
    public short KsNivaa1Lengde { get; set; }
    public short KsNivaa2Lengde { get; set; }
    public short KsNivaa3Lengde { get; set; }
    public short KsNivaa4Lengde { get; set; }
    public short KsNivaa5Lengde { get; set; }
    /// <summary>
    /// Applies to all five KS levels at once, unlike the p-fields, which each have their own flag.
    /// </summary>
    public bool KsErAlfanumerisk { get; set; }
    public bool Pfelt1ErAlfanumerisk { get; set; }
    public bool Pfelt2ErAlfanumerisk { get; set; }
    public bool Pfelt3ErAlfanumerisk { get; set; }
    public bool Pfelt4ErAlfanumerisk { get; set; }
    public bool Pfelt5ErAlfanumerisk { get; set; }
}
