/*
 * Code-behind for an operator sign-in page. The constructor binds the view model, records the XAML
 * font size of every Label, Entry and Button, and records the AuthPanel subtree, then applies
 * product branding and automation ids. Page and window size changes pick either a single column or
 * a 40/60 split with a visual panel. Text-size and density preferences are reapplied from the
 * recorded sizes, so repeated passes never compound. Preference and window subscriptions are added
 * on appearing and removed on disappearing. A success raised by the view model is re-raised as the
 * page's own SignInSucceeded event.
 */
using Core.Maui.Spatial;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Core.Maui.SignIn;

public partial class OperatorSignInPage : ContentPage
{
    /// <summary>
    /// The visual panel needs a viewport strictly wider than this, and ShowVisualPanel must also be
    /// set.
    /// </summary>
    private const double VisualPanelBreakpoint = 900;
    /// <summary>
    /// Inclusive threshold, so widths from 901 to 1699 give the wide two-column layout but still
    /// show the mobile preference controls.
    /// </summary>
    private const double InlinePreferenceControlsBreakpoint = 1700;
    /// <summary>
    /// Used only for auth-panel elements in the wide layout; for example, a 17-point label becomes
    /// 14 points before the text-size multiplier is applied.
    /// </summary>
    private const double DesktopLabelScale = 14.0 / 17.0;
    private const double DesktopEntryScale = 0.92;
    private const double DesktopButtonScale = 14.0 / 16.0;
    private readonly IOperatorSignInViewModel _viewModel;
    private readonly IOperatorSignInDisplayPreferences _preferences;
    private readonly OperatorSignInSurfaceOptions _options;
    /// <summary>
    /// Holds the font sizes as built by XAML. ApplyTextSize always multiplies from these values
    /// rather than the current size, so it can run any number of times without drift.
    /// </summary>
    private readonly Dictionary<VisualElement, double> _baselineFontSizes = new();
    /// <summary>
    /// Holds AuthPanel itself and every VisualElement beneath it. Membership decides whether the
    /// desktop scales apply.
    /// </summary>
    private readonly HashSet<VisualElement> _authPanelElements = new();
    /// <summary>
    /// Together with the flag below, this stops OnAppearing from adding a second handler when the
    /// page appears again.
    /// </summary>
    private bool _preferencesSubscribed;
    private bool _windowSizeSubscribed;

    public OperatorSignInPage(
        IOperatorSignInViewModel viewModel,
        IOperatorSignInDisplayPreferences preferences,
        OperatorSignInSurfaceOptions options)
    {
        _viewModel = viewModel;
        _preferences = preferences;
        _options = options;
        InitializeComponent();
        BindingContext = viewModel;
        _viewModel.SignInSucceeded += OnViewModelSignInSucceeded;
        // Runs before any layout or preference pass changes a font size; capturing later would
        // record sizes that are already scaled.
        CaptureBaselineFontSizes(this);
        CaptureAuthPanelElements(AuthPanel);
        ApplyProductOptions();
        // Stays attached for the page's lifetime, unlike the preference and window handlers.
        SizeChanged += OnPageSizeChanged;
    }

    public event EventHandler? CloseRequested;
    public event EventHandler? SignInSucceeded;

    public bool IsStartupGate { get; private set; }

    /// <summary>
    /// Hides both close buttons. OnCloseClicked also checks IsStartupGate, so the close event stays
    /// blocked even if a button is shown again.
    /// </summary>
    public void ConfigureAsStartupGate()
    {
        IsStartupGate = true;
        // Startup sign-in is mandatory and sequential. Product hubs do not
        // receive a close path until the operator has authenticated.
        CloseButton.IsVisible = false;
        MobileCloseButton.IsVisible = false;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (!_preferencesSubscribed)
        {
            _preferences.PreferencesChanged += OnPreferencesChanged;
            _preferencesSubscribed = true;
        }
        // Window can still be null at this point; the subscription is then tried again on the next
        // appearance, and page SizeChanged covers layout in the meantime.
        if (!_windowSizeSubscribed && Window is not null)
        {
            Window.SizeChanged += OnWindowSizeChanged;
            _windowSizeSubscribed = true;
        }
        // Layout runs before the view model loads, so the form has its final size and density
        // before data arrives.
        ApplyResponsiveLayout();
        ApplyVisualPreferences();
        _viewModel.RestoreDraftIdentifier();
        // Started without awaiting, so appearing does not wait on loading; LoadViewModelAsync
        // absorbs any exception.
        _ = LoadViewModelAsync();
    }

    protected override void OnDisappearing()
    {
        if (_preferencesSubscribed)
        {
            _preferences.PreferencesChanged -= OnPreferencesChanged;
            _preferencesSubscribed = false;
        }
        if (_windowSizeSubscribed && Window is not null)
        {
            Window.SizeChanged -= OnWindowSizeChanged;
            _windowSizeSubscribed = false;
        }
        base.OnDisappearing();
    }

    private async Task LoadViewModelAsync()
    {
        try
        {
            // With ConfigureAwait(false) the code after the await may run off the UI thread;
            // nothing after it touches UI elements.
            await _viewModel.LoadAsync().ConfigureAwait(false);
        }
        catch
        {
            // The view model publishes the sign-in failure; page navigation must
            // remain available so the operator can retry or dismiss the surface.
        }
    }

    private void ApplyProductOptions()
    {
        // A null AutomationIds falls back to a default instance, so the property reads below never
        // hit null.
        var ids = _options.AutomationIds ?? new OperatorSignInAutomationIds();
        AutomationId = _options.EffectivePageAutomationId;
        BrandContainer.AutomationId = _options.ResolveAutomationId("brand", ids.Brand);
        DisplayPreferencesButton.AutomationId = _options.ResolveAutomationId("display-mode-menu", ids.DisplayModeMenu);
        LanguageButton.AutomationId = _options.ResolveAutomationId("language-menu", ids.LanguageMenu);
        CloseButton.AutomationId = _options.ResolveAutomationId("close", ids.Close);
        MobileDisplayPreferencesButton.AutomationId = _options.ResolveAutomationId("display-mode-menu-mobile", ids.MobileDisplayModeMenu);
        MobileLanguageButton.AutomationId = _options.ResolveAutomationId("language-menu-mobile", ids.MobileLanguageMenu);
        MobileCloseButton.AutomationId = _options.ResolveAutomationId("close-mobile", ids.MobileClose);
        ErrorBanner.AutomationId = _options.ResolveAutomationId("error", ids.Error);
        LocalProofPanel.AutomationId = _options.ResolveAutomationId("local-proof", ids.LocalProof);
        UseLocalProofButton.AutomationId = _options.ResolveAutomationId("use-local-proof", ids.UseLocalProof);
        IdentifierField.AutomationId = _options.ResolveAutomationId("identifier-field", ids.IdentifierField);
        IdentifierEntry.AutomationId = _options.ResolveAutomationId("identifier", ids.Identifier);
        IdentifierErrorLabel.AutomationId = _options.ResolveAutomationId("identifier-error", ids.IdentifierError);
        ContinueButton.AutomationId = _options.ResolveAutomationId("continue", ids.Continue);
        ChangeIdentifierLabel.AutomationId = _options.ResolveAutomationId("change-identifier", ids.ChangeIdentifier);
        PasswordEntry.AutomationId = _options.ResolveAutomationId("password", ids.Password);
        RememberMeCheckBox.AutomationId = _options.ResolveAutomationId("remember-me", ids.RememberMe);
        PasswordSignInButton.AutomationId = _options.ResolveAutomationId("submit", ids.Submit);
        ForgotPasswordLabel.AutomationId = _options.ResolveAutomationId("forgot-password", ids.ForgotPassword);
        OneTimeCodePanel.AutomationId = _options.ResolveAutomationId("one-time-code", ids.OneTimeCodePanel);
        VerificationCodeEntry.AutomationId = _options.ResolveAutomationId("one-time-code-entry", ids.OneTimeCode);
        DevelopmentOneTimeCodePanel.AutomationId = _options.ResolveAutomationId("one-time-code-development", ids.DevelopmentOneTimeCode);
        VerifyOneTimeCodeButton.AutomationId = _options.ResolveAutomationId("one-time-code-verify", ids.VerifyOneTimeCode);
        ResendCodeLabel.AutomationId = _options.ResolveAutomationId("one-time-code-resend", ids.ResendOneTimeCode);
        BusyOverlay.AutomationId = _options.ResolveAutomationId("busy", ids.BusyOverlay);
        BusyIndicator.AutomationId = _options.ResolveAutomationId("busy-indicator", ids.BusyIndicator);
        TermsLabel.AutomationId = _options.ResolveAutomationId("terms", ids.Terms);
        PrivacyLabel.AutomationId = _options.ResolveAutomationId("privacy", ids.Privacy);
        CopyrightLabel.AutomationId = _options.ResolveAutomationId("copyright", ids.Copyright);
        VersionLabel.AutomationId = _options.ResolveAutomationId("version", ids.Version);
        DisplayPreferencesOverlay.AutomationId = _options.ResolveAutomationId("display-mode-dialog", ids.DisplayModeDialog);
        DisplayPreferencesCloseButton.AutomationId = _options.ResolveAutomationId("display-mode-close", ids.DisplayModeDialogClose);
        LanguageOverlay.AutomationId = _options.ResolveAutomationId("language-dialog", ids.LanguageDialog);
        LanguageCloseButton.AutomationId = _options.ResolveAutomationId("language-close", ids.LanguageDialogClose);
        // The keyboard type comes from the options.
        IdentifierEntry.Keyboard = _options.EffectiveIdentifierKeyboard;
        BrandMarkLabel.Text = _options.BrandMark;
        BrandOrganizationLabel.Text = _options.BrandOrganization;
        BrandProductLabel.Text = _options.BrandProduct;
        VisualEyebrowLabel.Text = _options.VisualEyebrow;
        VisualTitleLabel.Text = _options.VisualTitle;
        VisualBodyLabel.Text = _options.VisualBody;
        // Without product text, the label shows the app's version string prefixed with "v".
        VersionLabel.Text = _options.VersionText ?? $"v{AppInfo.Current.VersionString}";
        BrandMark.BackgroundColor = _options.BrandPrimary;
        BrandOrganizationLabel.TextColor = _options.BrandPrimary;
        EyebrowLabel.TextColor = _options.BrandPrimary;
        LocalProofTitleLabel.TextColor = _options.BrandPrimaryDark;
        ChangeIdentifierLabel.TextColor = _options.BrandPrimary;
        ChangeIdentifierFromCodeLabel.TextColor = _options.BrandPrimary;
        ForgotPasswordLabel.TextColor = _options.BrandPrimary;
        ResendCodeLabel.TextColor = _options.BrandPrimary;
        TermsLabel.TextColor = _options.BrandPrimary;
        PrivacyLabel.TextColor = _options.BrandPrimary;
        RememberMeCheckBox.Color = _options.BrandPrimary;
        BusyIndicator.Color = _options.BrandPrimary;
        // The four primary action buttons share the brand color, white text and a 7-unit corner
        // radius.
        foreach (var button in new[] { ContinueButton, PasswordSignInButton, VerifyOneTimeCodeButton, UseLocalProofButton })
        {
            button.BackgroundColor = _options.BrandPrimary;
            button.TextColor = Colors.White;
            button.CornerRadius = 7;
        }
        VisualGradientStart.Color = _options.VisualGradientStart;
        VisualGradientMiddle.Color = _options.VisualGradientMiddle;
        VisualGradientEnd.Color = _options.VisualGradientEnd;
    }

    private void OnPageSizeChanged(object? sender, EventArgs e)
    {
        ApplyResponsiveLayout();
    }

    private void OnWindowSizeChanged(object? sender, EventArgs e)
    {
        ApplyResponsiveLayout();
    }

    private void OnPreferencesChanged(object? sender, EventArgs e)
    {
        // The preference event can be raised off the UI thread, so the update is queued onto the
        // main thread.
        MainThread.BeginInvokeOnMainThread(ApplyVisualPreferences);
    }

    private void OnIdentifierUnfocused(object? sender, FocusEventArgs e)
    {
        _viewModel.ValidateIdentifierOnBlur();
    }

    private void OnRememberMeLabelTapped(object? sender, TappedEventArgs e)
    {
        // Toggling goes through the view model, so the bound checkbox follows.
        _viewModel.RememberMe = !_viewModel.RememberMe;
    }

    private void OnCloseClicked(object? sender, EventArgs e)
    {
        // Disabled by ConfigureAsStartupGate. Keep the guard so any future
        // caller cannot accidentally turn a mandatory startup gate into a
        // bypassable dialog.
        if (!IsStartupGate)
            CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private void OnViewModelSignInSucceeded(object? sender, EventArgs e)
    {
        SignInSucceeded?.Invoke(this, e);
    }

    private void ApplyResponsiveLayout()
    {
        var width = ResolveViewportWidth();
        // A product can request the mobile presentation. This must not be
        // coupled to App.PlatformIdiom: iOS maps to the Phone idiom even on an
        // iPad, which previously suppressed the brand panel.
        var wide = _options.ShowVisualPanel && width > VisualPanelBreakpoint;
        var inlinePreferenceControls = width >= InlinePreferenceControlsBreakpoint;

        // Columns are rebuilt on each call. At width 1200 with the panel enabled there are two
        // columns, 40* and 60*, with the visual panel in column 1. At width 800 there is one star
        // column, and the hidden panel moves to column 0 so it does not point at a column that no
        // longer exists.
        SignInLayout.ColumnDefinitions.Clear();
        SignInLayout.ColumnDefinitions.Add(new ColumnDefinition(
            wide ? new GridLength(40, GridUnitType.Star) : GridLength.Star));
        if (wide)
            SignInLayout.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(60, GridUnitType.Star)));

        VisualPanel.IsVisible = wide;
        Grid.SetColumn(VisualPanel, wide ? 1 : 0);

        DesktopPreferenceControls.IsVisible = inlinePreferenceControls;
        MobilePreferenceControls.IsVisible = !inlinePreferenceControls;
        // Leaves a 44-unit margin and caps the width at 720; width 600 gives 556, and width 1000
        // gives 720. The guard keeps the request positive.
        if (width > 44)
            DisplayPreferencesDialog.WidthRequest = Math.Min(720, width - 44);
        // Uses the page Height, not the window, with the same 44-unit margin and a cap of 760.
        if (Height > 44)
            DisplayPreferencesDialog.MaximumHeightRequest = Math.Min(760, Height - 44);

        HeaderLayout.Padding = wide
            ? new Thickness(48, 44, 48, 0)
            : new Thickness(24, 28, 24, 0);
        SignInFooter.Padding = wide
            ? new Thickness(48, 10, 48, 30)
            : new Thickness(24, 8, 24, 22);
        // Text size and density depend on the wide flag, so they must follow each layout change.
        ApplyTextSize(wide);
        ApplyDensity(wide);
    }

    private void ApplyVisualPreferences()
    {
        // Uses the same wide rule as ApplyResponsiveLayout but leaves the grid alone, because only
        // the preferences have changed.
        var wide = _options.ShowVisualPanel && ResolveViewportWidth() > VisualPanelBreakpoint;
        ApplyTextSize(wide);
        ApplyDensity(wide);
    }

    private double ResolveViewportWidth()
    {
        // The page width lags at startup even though Window.Width has already
        // resolved the desktop width. Use the page width only as a fallback for
        // non-window hosts; otherwise the 40/60 visual layout cannot appear
        // until some later window resize.
        var windowWidth = Window?.Width ?? 0;
        // A missing window gives 0 here, so the page width is used. An unmeasured page reports a
        // non-positive width, which produces the narrow layout.
        return windowWidth > 0 ? windowWidth : Width;
    }

    private void ApplyTextSize(bool wide)
    {
        // Any other value, including "system", keeps the baseline size.
        var multiplier = _preferences.TextSize switch
        {
            "small" => 0.9,
            "large" => 1.125,
            "extra-large" => 1.25,
            _ => 1.0
        };
        // Only "system" lets the OS scale fonts further; every other choice disables auto-scaling,
        // so the chosen multiplier is the final size.
        var useSystemScaling = _preferences.TextSize == "system";
        foreach (var (element, baselineSize) in _baselineFontSizes)
        {
            // Example: a 16-point auth-panel button in the wide layout with "large" becomes 16 ×
            // 1.125 × 14/16 = 15.75.
            var desktopScale = wide && _authPanelElements.Contains(element)
                ? element switch
                {
                    Entry => DesktopEntryScale,
                    Button => DesktopButtonScale,
                    _ => DesktopLabelScale
                }
                : 1;
            // The baseline dictionary holds only these three control types, so each entry matches
            // one case.
            switch (element)
            {
                case Label label:
                    label.FontSize = baselineSize * multiplier * desktopScale;
                    label.FontAutoScalingEnabled = useSystemScaling;
                    break;
                case Entry entry:
                    entry.FontSize = baselineSize * multiplier * desktopScale;
                    entry.FontAutoScalingEnabled = useSystemScaling;
                    break;
                case Button button:
                    button.FontSize = baselineSize * multiplier * desktopScale;
                    button.FontAutoScalingEnabled = useSystemScaling;
                    break;
            }
        }
    }

    private void ApplyDensity(bool wide)
    {
        // The metrics are written into the application's resources, so resources that use them
        // change app-wide, not just on this page.
        var metrics = MauiSpatialMetrics.ForPreference(_preferences.Density);
        if (Application.Current is { } app)
            MauiSpatialResources.Apply(app.Resources, metrics);
        // Keeps control heights at or above the interactive floor. For example, a floor of 44 and
        // an envelope of 40 give max(44, 52) = 52.
        var controlHeight = Math.Max(
            metrics.InteractiveTargetFloor,
            metrics.NavigationRowEnvelope + 12);
        IdentifierField.HeightRequest = controlHeight;
        ContinueButton.HeightRequest = controlHeight;
        PasswordField.HeightRequest = controlHeight;
        PasswordSignInButton.HeightRequest = controlHeight;
        VerificationCodeField.HeightRequest = controlHeight;
        VerifyOneTimeCodeButton.HeightRequest = controlHeight;
        SignInForm.Spacing = metrics.ContentInset;
        // With a content inset of 16, the wide top padding is 56. The narrow top padding is 56 −
        // 32 = 24, and it never drops below 16.
        var topInset = metrics.ContentInset + 40;
        FormContainer.Padding = wide
            ? new Thickness(48, topInset, 48, 24)
            : new Thickness(24, Math.Max(16, topInset - 32), 24, 20);
    }

    /// <summary>
    /// Walks the visual tree depth first. Assignment by indexer means an element reached twice
    /// keeps its size without throwing.
    /// </summary>
    private void CaptureBaselineFontSizes(IVisualTreeElement element)
    {
        switch (element)
        {
            case Label label:
                _baselineFontSizes[label] = label.FontSize;
                break;
            case Entry entry:
                _baselineFontSizes[entry] = entry.FontSize;
                break;
            case Button button:
                _baselineFontSizes[button] = button.FontSize;
                break;
        }

        foreach (var child in element.GetVisualChildren())
            CaptureBaselineFontSizes(child);
    }

    /// <summary>
    /// Adds every VisualElement, layouts included; only those that also have a recorded font size
    /// are affected by the scaling.
    /// </summary>
    private void CaptureAuthPanelElements(IVisualTreeElement element)
    {
        if (element is VisualElement visualElement)
            _authPanelElements.Add(visualElement);
        foreach (var child in element.GetVisualChildren())
            CaptureAuthPanelElements(child);
    }
}
