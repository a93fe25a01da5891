namespace SupportLibrary.Session
{
    /// <summary>
    /// The user a piece of work is done for.
    /// </summary>
    public interface IUserContext
    {
        string LogonName { get; }
    }
}
