namespace SupportLibrary.Data
{
    /// <summary>
    /// Gives the configured transaction helper and data helper.
    /// </summary>
    public interface IDataFactory
    {
        ITransactionHelper TransactionHelperInstance();

        IDataHelper DataHelperInstance();
    }
}
