namespace Core.Maui.StartupConnection
{
    /// <summary>
    /// Product-owned check of whether the service backend can be reached,
    /// run by the startup page when the operator retries.
    /// </summary>
    public interface IStartupConnectionProbe
    {
        Task<StartupConnectionResult> CheckAsync();
    }
}
