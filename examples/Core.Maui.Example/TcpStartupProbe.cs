/*
 * Reports Reachable when a TCP connection to the API's host and port opens within three seconds. A
 * socket error or the timeout gives Unreachable, with the reason as detail. A URI without a port
 * uses its scheme's default, 80 for http. Only opening the connection is tested.
 */
using System.Net.Sockets;
using Core.Maui.StartupConnection;

namespace Core.Maui.Example;

/// <summary>The example product's startup probe: opens a TCP connection to the API base address.</summary>
public sealed class TcpStartupProbe(Uri apiBaseAddress) : IStartupConnectionProbe
{
    public async Task<StartupConnectionResult> CheckAsync()
    {
        using var client = new TcpClient();
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            await client.ConnectAsync(apiBaseAddress.Host, apiBaseAddress.Port, timeout.Token);
            return new StartupConnectionResult(StartupConnectionStatus.Reachable);
        }
        catch (SocketException exception)
        {
            return StartupConnectionResult.Unreachable(exception.Message);
        }
        catch (OperationCanceledException)
        {
            return StartupConnectionResult.Unreachable("Connection timed out");
        }
    }
}
