namespace Core.Maui.StartupConnection
{
    // Product-owned presentation copy for the shared shell-connection states.
    // The visible language stays with the product shell.
    public sealed record StartupConnectionCopy(
        string Title,
        string Body,
        string RetryAction,
        string Checking,
        string SupportHint,
        string DiagnosticsLabel);
}
