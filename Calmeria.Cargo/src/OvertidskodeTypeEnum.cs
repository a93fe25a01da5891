namespace Calmeria.Cargo
{
    /// <summary>
    /// Normal is 0, so an unset code type reads as Normal.
    /// </summary>
    public enum OvertidskodeTypeEnum
    {
        Normal = 0,  // Rene overtidskoden
        Oppmote = 1,  // Oppmøte som gjelder som overtidskode
        Fast = 2,  // En fast overtid på timer som gis en dag
    }
}
