/*
 * Drives the startup connection page through its probe and its rendering of results. Title and
 * body copy come from the options' per-status factory. The diagnostics line joins version, build,
 * environment, host and any failure reason, while brand colour, mark and automation ids follow the
 * options. Retry runs the probe and shows a checking state with a spinner. It ignores clicks while
 * a check is pending, then either renders the new failure or raises ConnectionRestored. Loopback
 * sockets give a refused endpoint and an accepting one, and a pending probe lets a test decide
 * when a check finishes.
 */
using System.Net;
using System.Net.Sockets;
using Core.Maui.Example;
using Core.Maui.StartupConnection;
using static Core.Maui.Tests.TestHelpers;

namespace Core.Maui.Tests;

public class StartupConnectionPageTests
{
    private static readonly Color Brand = Color.Parse("#AA3311");

    /// <summary>
    /// xUnit creates a new instance of this class for each test, so an Application is constructed
    /// before any test builds its pages.
    /// </summary>
    public StartupConnectionPageTests() => _ = new Application();

    /// <summary>
    /// The copy factory tags title and body with the status name, so assertions can tell which
    /// status was rendered; Unreachable yields "Unreachable title". "AC" is the text mark shown
    /// when no image is given, and pageId replaces the default page automation id
    /// "acme.startup.page".
    /// </summary>
    private static StartupConnectionPageOptions Options(ImageSource? image = null, string? pageId = null) => new(
        "acme.startup",
        Brand,
        status => new StartupConnectionCopy($"{status} title", $"{status} body", "Retry", "Checking", "Call support", "Details"),
        new StartupConnectionDiagnostics("2.4.0", "118", "Staging", "api.acme.test"),
        image,
        "AC",
        pageId);

    [Fact]
    public void ApplyResultShowsTheProductsCopyDiagnosticsBrandAndAutomationIds()
    {
        // The probe's address is never contacted here, because this test applies results directly
        // and never clicks Retry.
        var page = new StartupConnectionPage(new TcpStartupProbe(new Uri("http://127.0.0.1:1")), Options());
        page.ApplyResult(StartupConnectionResult.Unreachable("Connection refused"));

        Assert.Equal("acme.startup.page", page.AutomationId);
        Assert.Equal("Unreachable title", ById<Label>(page, "acme.startup.title").Text);
        Assert.Equal("Unreachable body", ById<Label>(page, "acme.startup.body").Text);
        Assert.Equal("Retry", ById<Button>(page, "acme.startup.retry").Text);
        Assert.Equal("Call support", ById<Label>(page, "acme.startup.support").Text);
        Assert.Equal("Details", ById<Label>(page, "acme.startup.diagnostics-label").Text);
        // The failure reason becomes a fourth segment after the diagnostics. The reachable result
        // applied below drops it again.
        Assert.Equal("v2.4.0 (118) · Staging · api.acme.test · Connection refused", ById<Label>(page, "acme.startup.diagnostics").Text);
        Assert.Equal(Brand, ById<BoxView>(page, "acme.startup.accent").Color);
        Assert.Equal(Brand, ById<Button>(page, "acme.startup.retry").BackgroundColor);
        // The Border and the Image share one automation id, and ById's Single finds one only
        // because the type filter runs first. Exactly one of the two is visible at a time.
        var mark = ById<Border>(page, "acme.startup.mark");
        Assert.True(mark.IsVisible);
        Assert.Equal("AC", ((Label)mark.Content!).Text);
        Assert.False(ById<Image>(page, "acme.startup.mark").IsVisible);

        page.ApplyResult(new StartupConnectionResult(StartupConnectionStatus.Reachable));
        Assert.Equal("Reachable title", ById<Label>(page, "acme.startup.title").Text);
        Assert.Equal("v2.4.0 (118) · Staging · api.acme.test", ById<Label>(page, "acme.startup.diagnostics").Text);

        // The string "logo.png" is passed where an ImageSource is expected, through its implicit
        // conversion. With an image present, the Image shows and the text-mark Border hides.
        var branded = new StartupConnectionPage(new TcpStartupProbe(new Uri("http://127.0.0.1:1")), Options("logo.png", "acme.outage"));
        Assert.Equal("acme.outage", branded.AutomationId);
        Assert.True(ById<Image>(branded, "acme.startup.mark").IsVisible);
        Assert.False(ById<Border>(branded, "acme.startup.mark").IsVisible);
    }

    [Fact]
    public async Task RetryRendersANewUnreachableResultOrRaisesConnectionRestored()
    {
        // Binding to port 0 and stopping at once yields a loopback port with nothing listening, so
        // a connection attempt to it is expected to fail.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        var page = new StartupConnectionPage(new TcpStartupProbe(new Uri($"http://127.0.0.1:{closedPort}")), Options());
        _ = new Window(page);
        var retry = ById<Button>(page, "acme.startup.retry");

        retry.SendClicked();
        // Retry stays disabled while a check runs, so seeing it enabled again means the result has
        // been rendered. WaitUntil fails after about five seconds.
        await WaitUntil(() => retry.IsEnabled);
        Assert.StartsWith("v2.4.0 (118) · Staging · api.acme.test · ", ById<Label>(page, "acme.startup.diagnostics").Text);
        // The failure reason comes from the operating system's socket error, so only the fixed
        // prefix and the presence of an extra segment are checked.
        Assert.NotEqual("v2.4.0 (118) · Staging · api.acme.test", ById<Label>(page, "acme.startup.diagnostics").Text);
        Assert.Equal("Retry", retry.Text);

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            // The event is captured in a TaskCompletionSource and awaited with a five-second
            // limit, because the check finishes asynchronously.
            var restored = new TaskCompletionSource<StartupConnectionResult>();
            var reachable = new StartupConnectionPage(new TcpStartupProbe(new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}")), Options());
            reachable.ConnectionRestored += (_, result) => restored.TrySetResult(result);
            ById<Button>(reachable, "acme.startup.retry").SendClicked();
            Assert.True((await restored.Task.WaitAsync(TimeSpan.FromSeconds(5))).IsReachable);
        }
        finally
        {
            // Stopping the listener in finally frees the port even if the wait or the assertion
            // fails.
            listener.Stop();
        }
    }

    [Fact]
    public void WhileCheckingTheCheckingCopyAndIndicatorShowAndASecondClickIsIgnored()
    {
        var probe = new PendingProbe();
        var page = new StartupConnectionPage(probe, Options());
        var retry = ById<Button>(page, "acme.startup.retry");
        var indicator = ById<ActivityIndicator>(page, "acme.startup.checking");

        retry.SendClicked();
        Assert.Equal("Checking", retry.Text);
        Assert.True(indicator.IsVisible && indicator.IsRunning);
        // Forcing the button back on shows that the page itself ignores a click while a check is
        // pending, not just the disabled button; Calls stays at 1.
        retry.IsEnabled = true;
        retry.SendClicked();
        Assert.Equal(1, probe.Calls);

        // The assertions after this line run at once, with no waiting, after the pending task is
        // completed.
        probe.Result.SetResult(StartupConnectionResult.Unreachable("No route to host"));
        Assert.EndsWith(" · No route to host", ById<Label>(page, "acme.startup.diagnostics").Text);
        Assert.Equal("Retry", retry.Text);
        Assert.False(indicator.IsVisible || indicator.IsRunning);
    }

    /// <summary>A probe held pending until the test answers it.</summary>
    private sealed class PendingProbe : IStartupConnectionProbe
    {
        /// <summary>
        /// One task is shared by every call, so every check started in a test completes when it is
        /// set.
        /// </summary>
        public TaskCompletionSource<StartupConnectionResult> Result { get; } = new();

        public int Calls { get; private set; }

        /// <summary>
        /// Calls is counted before the shared task is returned, which lets a test detect a second
        /// probe.
        /// </summary>
        public Task<StartupConnectionResult> CheckAsync()
        {
            Calls++;
            return Result.Task;
        }
    }
}
