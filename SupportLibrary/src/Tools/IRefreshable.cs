namespace SupportLibrary.Tools
{
    /// <summary>
    /// Drops cached state so that it is built again on next use.
    /// </summary>
    public interface IRefreshable
    {
        void Refresh();
    }
}
