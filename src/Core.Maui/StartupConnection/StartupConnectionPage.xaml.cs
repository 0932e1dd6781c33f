/*
 * Shows outage copy and diagnostics for a startup probe result and lets the user retry the probe.
 * The constructor applies automation ids, brand colors and the image or text mark from the options
 * once. Render then fills the text from the copy resolver for the stored result, both through
 * ApplyResult and on each appearance. A reachable retry result is only reported through
 * ConnectionRestored and leaves the stored result unchanged, while an unreachable one replaces it
 * and re-renders.
 */
namespace Core.Maui.StartupConnection;

/// <summary>
/// Brand-agnostic startup page shown when the mobile backend
/// cannot be reached. Copy and token overrides come from
/// <see cref="StartupConnectionPageOptions"/> so consuming apps ship their own
/// brand without editing this file.
/// </summary>
public partial class StartupConnectionPage : ContentPage
{
    private readonly IStartupConnectionProbe _probe;
    private readonly StartupConnectionPageOptions _options;
    /// <summary>
    /// Starts as Unreachable so that Render has a status to resolve copy for if the page appears
    /// before ApplyResult is called.
    /// </summary>
    private StartupConnectionResult _result = StartupConnectionResult.Unreachable();
    private bool _isChecking;

    /// <summary>Create the page with a shared probe and product options.</summary>
    public StartupConnectionPage(
        IStartupConnectionProbe probe,
        StartupConnectionPageOptions options)
    {
        _probe = probe;
        _options = options;
        // Must run before ApplyProductOptions, which writes to the XAML-named controls that are
        // created here.
        InitializeComponent();
        ApplyProductOptions();
        NavigationPage.SetHasNavigationBar(this, false);
    }

    /// <summary>Raised when a retry probe detects a reachable backend.</summary>
    public event EventHandler<StartupConnectionResult>? ConnectionRestored;

    /// <summary>Render the outage copy for a startup probe result.</summary>
    public void ApplyResult(StartupConnectionResult result)
    {
        _result = result;
        Render();
    }

    /// <inheritdoc />
    protected override void OnAppearing()
    {
        base.OnAppearing();
        Render();
    }

    private void ApplyProductOptions()
    {
        AutomationId = _options.EffectivePageAutomationId;
        AccentBand.AutomationId = $"{_options.AutomationPrefix}.accent";
        BrandImage.AutomationId = $"{_options.AutomationPrefix}.mark";
        BrandMarkContainer.AutomationId = $"{_options.AutomationPrefix}.mark";
        TitleLabel.AutomationId = $"{_options.AutomationPrefix}.title";
        BodyLabel.AutomationId = $"{_options.AutomationPrefix}.body";
        RetryButton.AutomationId = $"{_options.AutomationPrefix}.retry";
        RetryIndicator.AutomationId = $"{_options.AutomationPrefix}.checking";
        SupportHintLabel.AutomationId = $"{_options.AutomationPrefix}.support";
        DiagnosticsLabel.AutomationId = $"{_options.AutomationPrefix}.diagnostics-label";
        DiagnosticsValue.AutomationId = $"{_options.AutomationPrefix}.diagnostics";

        AccentBand.Color = _options.BrandPrimary;
        RetryButton.BackgroundColor = _options.BrandPrimary;
        RetryIndicator.Color = _options.BrandPrimary;
        BrandMarkContainer.BackgroundColor = _options.BrandPrimary;
        BrandImage.Source = _options.BrandImageSource;
        // Exactly one mark shows: the image when a source is set, otherwise the container with the
        // BrandMark text, which is why both can share the ".mark" id.
        BrandImage.IsVisible = _options.BrandImageSource is not null;
        BrandMarkLabel.Text = _options.BrandMark;
        BrandMarkContainer.IsVisible = _options.BrandImageSource is null;
    }

    private void Render()
    {
        var copy = _options.CopyResolver(_result.Status);
        TitleLabel.Text = copy.Title;
        BodyLabel.Text = copy.Body;
        RetryButton.Text = copy.RetryAction;
        SupportHintLabel.Text = copy.SupportHint;
        DiagnosticsLabel.Text = copy.DiagnosticsLabel;

        var diagnostics = new List<string>
        {
            $"v{_options.Diagnostics.AppVersion} ({_options.Diagnostics.AppBuild})",
            _options.Diagnostics.EnvironmentName,
            _options.Diagnostics.ApiBaseHost,
        };

        // Detail is appended only when it has visible text, so a blank detail yields "v1.2 (34) ·
        // env · host" with no trailing separator.
        if (!string.IsNullOrWhiteSpace(_result.Detail))
        {
            diagnostics.Add(_result.Detail!);
        }

        DiagnosticsValue.Text = string.Join(" · ", diagnostics);
    }

    private async void OnRetryClicked(object? sender, EventArgs e)
    {
        // The check and set both happen before the first await, so a second tap during a probe
        // returns here instead of starting an overlapping check.
        if (_isChecking)
        {
            return;
        }

        _isChecking = true;
        var copy = _options.CopyResolver(_result.Status);
        RetryButton.IsEnabled = false;
        RetryButton.Text = copy.Checking;
        RetryIndicator.IsVisible = true;
        RetryIndicator.IsRunning = true;

        try
        {
            var next = await _probe.CheckAsync().ConfigureAwait(true);
            if (next.IsReachable)
            {
                // The page leaves the next step to subscribers, but the finally block still resets
                // the controls using copy for the old result.
                ConnectionRestored?.Invoke(this, next);
                return;
            }

            ApplyResult(next);
        }
        finally
        {
            // This also runs if CheckAsync throws, so the button is re-enabled even though the
            // exception is not caught here.
            _isChecking = false;
            RetryIndicator.IsRunning = false;
            RetryIndicator.IsVisible = false;
            RetryButton.IsEnabled = true;
            // This reads _result after ApplyResult may have replaced it, so the label matches the
            // newly rendered status.
            RetryButton.Text = _options.CopyResolver(_result.Status).RetryAction;
        }
    }
}
