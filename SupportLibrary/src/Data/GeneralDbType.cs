namespace SupportLibrary.Data
{
    /// <summary>
    /// Parameter types named independently of the database provider. The SQL Server helper maps a
    /// member to the SqlDbType of the same name (Integer to Int); a member that SqlDbType lacks
    /// cannot be used with it.
    /// </summary>
    public enum GeneralDbType
    {
        BigInt,
        Int,
        Integer
    }
}
