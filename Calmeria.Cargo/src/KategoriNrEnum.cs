namespace Calmeria.Cargo
{
    /// <summary>
    /// Result category numbers (daglig_resultat.kategori_nr) that queries name. No file gives the
    /// number of the invalid-attendance category; -1 matches no category, so a query that excepts it
    /// excepts nothing until the number is set here.
    /// </summary>
    public enum KategoriNrEnum
    {
        UGyldigTilstedevaerelse = -1
    }
}
