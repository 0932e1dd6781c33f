namespace Core.Maui.StartupConnection
{
    /// <summary>
    /// Release metadata rendered only behind the shell-connection diagnostics
    /// disclosure. Do not add credentials, tokens, correlation identifiers, or
    /// product state here.
    /// </summary>
    /// <param name="AppVersion">Marketing version for this client assembly.</param>
    /// <param name="AppBuild">Build number for this client assembly.</param>
    /// <param name="EnvironmentName">Service environment name, for example Development.</param>
    /// <param name="ApiBaseHost">Host portion of the configured service base address.</param>
    public sealed record StartupConnectionDiagnostics(
        string AppVersion,
        string AppBuild,
        string EnvironmentName,
        string ApiBaseHost);
}
