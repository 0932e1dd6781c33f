namespace Core.Maui.StartupConnection
{
    /// <summary>Shared presentation status of the startup connection.</summary>
    public enum StartupConnectionStatus
    {
        Unreachable,
        Reachable,
    }

    /// <summary>Outcome of one startup probe.</summary>
    /// <param name="Status">Presentation status the product maps to its copy.</param>
    /// <param name="Detail">Optional diagnostics detail, for example the socket error.</param>
    public sealed record StartupConnectionResult(
        StartupConnectionStatus Status,
        string? Detail = null)
    {
        public bool IsReachable => Status == StartupConnectionStatus.Reachable;

        public static StartupConnectionResult Unreachable(string? detail = null) =>
            new(StartupConnectionStatus.Unreachable, detail);
    }
}
