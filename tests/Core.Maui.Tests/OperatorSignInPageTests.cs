/*
 * Exercises OperatorSignInPage with the example view model and display preferences, or with a
 * DispatchProxy fake for steps the example never reaches. Show builds a page from product options
 * and places it in a window of the given width and a height of 900. Changing that window's width,
 * or calling Select on the shared preferences object, must restyle the live page. Controls are
 * found by AutomationIds that take the "acme." prefix from the first option unless
 * OperatorSignInAutomationIds overrides one of them.
 */
using System.ComponentModel;
using System.Reflection;
using Core.Maui.Example;
using Core.Maui.SignIn;
using static Core.Maui.Tests.TestHelpers;

namespace Core.Maui.Tests;

public class OperatorSignInPageTests
{
    private static readonly Color Brand = Color.Parse("#127A5B");
    private readonly ExampleDisplayPreferences _preferences = new();
    private readonly ExampleSignInViewModel _viewModel;

    public OperatorSignInPageTests()
    {
        _ = new Application();
        _viewModel = new ExampleSignInViewModel(_preferences);
    }

    /// <summary>
    /// Arguments are positional. The first string becomes the automation id prefix, and the three
    /// colours after DarkGreen become the gradient stops in order. A null version makes the page
    /// show "v" plus the app version string.
    /// </summary>
    private static OperatorSignInSurfaceOptions Options(string? version = null, OperatorSignInAutomationIds? ids = null, bool visualPanel = true) => new(
        "acme", "AC", "Acme Org", "Acme Field", "EYEBROW", "Visual title", "Visual body",
        Brand, Colors.DarkGreen, Colors.Red, Colors.Green, Colors.Blue,
        Keyboard.Email, visualPanel, version, null, ids);

    private (OperatorSignInPage Page, Window Window) Show(double width = 800, OperatorSignInSurfaceOptions? options = null, IOperatorSignInViewModel? viewModel = null)
    {
        var page = new OperatorSignInPage(viewModel ?? _viewModel, _preferences, options ?? Options());
        return (page, new Window(page) { Width = width, Height = 900 });
    }

    [Fact]
    public void ProductOptionsBrandThePageAndNameItsAutomationIds()
    {
        var (page, _) = Show();
        Assert.Equal("acme.page", page.AutomationId);
        // The brand row shows the initials, organisation and product labels in that order.
        var brand = ById<HorizontalStackLayout>(page, "acme.brand");
        Assert.Equal(["AC", "Acme Org", "Acme Field"], Descendants(brand).OfType<Label>().Select(l => l.Text));
        Assert.Equal(["EYEBROW", "Visual title", "Visual body"], new[] { "EYEBROW", "Visual title", "Visual body" }.Select(t => ByText<Label>(page, t).Text));
        Assert.Equal(Brand, ById<Button>(page, "acme.continue").BackgroundColor);
        Assert.Equal(Keyboard.Email, ById<Entry>(page, "acme.identifier").Keyboard);
        var gradient = Descendants(page).OfType<Border>().Select(b => b.Background).OfType<LinearGradientBrush>().Single();
        Assert.Equal([Colors.Red, Colors.Green, Colors.Blue], gradient.GradientStops.Select(s => s.Color));
        Assert.Equal("v" + Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString, ById<Label>(page, "acme.version").Text);

        // Overrides replace only the ids they name: continue becomes "go" and version becomes
        // "build", while password keeps "acme.password".
        var (custom, _) = Show(options: Options("Build 7", new OperatorSignInAutomationIds(Continue: "go", Version: "build")));
        Assert.Equal("Build 7", ById<Label>(custom, "build").Text);
        Assert.Equal("Continue", ById<Button>(custom, "go").Text);
        Assert.NotNull(ById<Entry>(custom, "acme.password"));
    }

    [Fact]
    public void StartupGateHidesCloseAndIgnoresItElsewhereCloseIsRaised()
    {
        var closes = 0;
        var (gate, _) = Show();
        gate.CloseRequested += (_, _) => closes++;
        // In gate mode both close buttons are hidden, and a click on the mobile one still raises
        // nothing. The counter is shared, so the final 1 comes only from the ordinary page.
        gate.ConfigureAsStartupGate();
        Assert.False(ById<Button>(gate, "acme.close").IsVisible || ById<Button>(gate, "acme.close-mobile").IsVisible);
        ById<Button>(gate, "acme.close-mobile").SendClicked();
        Assert.Equal(0, closes);

        var (dialog, _) = Show();
        dialog.CloseRequested += (_, _) => closes++;
        ById<Button>(dialog, "acme.close-mobile").SendClicked();
        Assert.Equal(1, closes);
    }

    [Fact]
    public void BindingsDriveStepsErrorsDialogsAndCommandsBothWays()
    {
        var (page, window) = Show();
        var succeeded = new List<bool>();
        // Each success records whether the busy overlay was visible at that moment. The single
        // true, followed by a hidden overlay, shows the overlay is up while the event fires and
        // cleared afterwards.
        page.SignInSucceeded += (_, _) => succeeded.Add(Shown(ById<Grid>(page, "acme.busy")));
        Assert.Equal($"© {DateTime.Now.Year} Example Ops", ById<Label>(page, "acme.copyright").Text);
        var identifier = ById<Entry>(page, "acme.identifier");

        // Continue with an empty identifier shows the field error. Typing pushes the text into the
        // view model at once, but the error clears only when the entry loses focus.
        ById<Button>(page, "acme.continue").SendClicked();
        Assert.True(Shown(ById<Label>(page, "acme.identifier-error")));
        identifier.Text = "alex@acme.test";
        Assert.Equal("alex@acme.test", _viewModel.Identifier);
        identifier.Unfocus();
        Assert.False(Shown(ById<Label>(page, "acme.identifier-error")));
        // With a valid identifier, continue moves to the password step and echoes the identifier
        // as a label.
        ById<Button>(page, "acme.continue").SendClicked();
        Assert.False(Shown(identifier));
        Assert.True(Shown(ById<Entry>(page, "acme.password")));
        Assert.Equal("alex@acme.test", ByText<Label>(page, "alex@acme.test").Text);

        // Tapping the label sets the view model flag and the checkbox together, and clearing the
        // checkbox flows back to the view model, so the binding runs both ways.
        Tap(ByText<Label>(page, "Remember me"));
        Assert.True(_viewModel.RememberMe && ById<CheckBox>(page, "acme.remember-me").IsChecked);
        ById<CheckBox>(page, "acme.remember-me").IsChecked = false;
        Assert.False(_viewModel.RememberMe);
        Tap(ById<Label>(page, "acme.forgot-password"));
        Assert.True(Shown(ByText<Label>(page, "A reset link was sent to alex@acme.test.")));
        Tap(ById<Label>(page, "acme.change-identifier"));
        Assert.True(Shown(identifier));
        // Submitting with no password shows the error banner. Once "secret" is entered, sign-in
        // succeeds exactly once.
        ById<Button>(page, "acme.continue").SendClicked();
        ById<Button>(page, "acme.submit").SendClicked();
        Assert.True(Shown(ById<Border>(page, "acme.error")));
        ById<Entry>(page, "acme.password").Text = "secret";
        ById<Button>(page, "acme.submit").SendClicked();
        Assert.Equal([true], succeeded);
        Assert.False(Shown(ById<Grid>(page, "acme.busy")));

        Tap(ById<Label>(page, "acme.terms"));
        Assert.True(Shown(ByText<Label>(page, "Terms of use: example.test/terms")));
        // Choosing Dark marks its row with a check. Choosing Français sets the mobile language
        // button to "FR" while the language dialog stays shown and the display-mode dialog is no
        // longer shown.
        ById<Button>(page, "acme.display-mode-menu-mobile").SendClicked();
        Assert.True(Shown(ById<Grid>(page, "acme.display-mode-dialog")));
        ByText<Button>(page, "Dark").SendClicked();
        Assert.Equal("✓", ((Grid)ByText<Button>(page, "Dark").Parent!).Children.OfType<Label>().Single().Text);
        ById<Button>(page, "acme.display-mode-close").SendClicked();
        ById<Button>(page, "acme.language-menu-mobile").SendClicked();
        ByText<Button>(page, "Français").SendClicked();
        Assert.Equal("FR", ById<Button>(page, "acme.language-menu-mobile").Text);
        Assert.True(Shown(ById<Grid>(page, "acme.language-dialog")));
        Assert.False(Shown(ById<Grid>(page, "acme.display-mode-dialog")));

        // The entry is cleared, then the page leaves and re-enters the window. The assertion needs
        // the earlier identifier to be shown again after the page reappears.
        identifier.Text = string.Empty;
        window.Page = new ContentPage();
        window.Page = page;
        Assert.Equal("alex@acme.test", identifier.Text);
    }

    [Fact]
    public void InterfaceDefaultStepsBindAndAFailingLoadIsSwallowed()
    {
        var verified = new List<object?>();
        var productContent = new Label();
        // Keys name interface properties. Any property not listed reads as an empty string, a
        // default value or null, so this fake reaches only the one-time code and product steps.
        var fake = FakeViewModel.Create(new()
        {
            ["IsOneTimeCodeStep"] = true,
            ["IsProductSpecificStep"] = true,
            ["ProductSpecificStepContent"] = productContent,
            ["VerifyOneTimeCodeCommand"] = new Command(parameter => verified.Add(parameter)),
        });
        // The fake's LoadAsync returns a faulted task, yet the page must still build and show its
        // steps.
        var (page, _) = Show(viewModel: fake);

        Assert.True(Shown(ById<VerticalStackLayout>(page, "acme.one-time-code")));
        // The entry writes through the proxy's set_VerificationCode into the dictionary, and the
        // getter then returns that value.
        ById<Entry>(page, "acme.one-time-code-entry").Text = "123456";
        Assert.Equal("123456", fake.VerificationCode);
        ById<Button>(page, "acme.one-time-code-verify").SendClicked();
        Assert.Single(verified);
        Assert.True(Shown(productContent));
        // The product content gets the view model as its binding context, and the identifier step
        // is hidden while these steps are active.
        Assert.Same(fake, productContent.BindingContext);
        Assert.False(Shown(ById<Entry>(page, "acme.identifier")));
    }

    [Theory]
    [InlineData(800, false, false)]
    [InlineData(1200, true, false)]
    [InlineData(1800, true, true)]
    public void WindowWidthLaysOutPanelColumnsAndPreferenceButtons(double width, bool wide, bool desktopButtons)
    {
        // At width 800 there is one star column and no visual panel. At 1200 and 1800 the panel
        // shows with 40* and 60* columns, and only 1800 gets the desktop preference buttons. The
        // dialog width is Math.Min(720, width - 44), which is 720 at all three widths; for
        // example, 800 - 44 = 756.
        var (page, _) = Show(width);
        var layout = (Grid)ById<Grid>(page, "acme.busy").Parent!.Parent!;
        Assert.Equal(wide, layout.Children.OfType<Border>().Single().IsVisible);
        Assert.Equal(wide ? [new(40, GridUnitType.Star), new(60, GridUnitType.Star)] : new[] { GridLength.Star }, layout.ColumnDefinitions.Select(c => c.Width));
        Assert.Equal(desktopButtons, Shown(ById<Button>(page, "acme.display-mode-menu")));
        Assert.Equal(!desktopButtons, Shown(ById<Button>(page, "acme.display-mode-menu-mobile")));
        Assert.Equal(Math.Min(720, width - 44), ((Grid)ById<Grid>(page, "acme.display-mode-dialog")).Children[0].WidthRequest);
        Assert.Equal(wide ? new Thickness(48, 44, 48, 0) : new Thickness(24, 28, 24, 0), ((Grid)ById<Button>(page, "acme.close").Parent!.Parent!).Padding);

        // With the visual panel option off, the panel stays hidden even at widths that would
        // otherwise show it.
        var (plain, _) = Show(width, Options(visualPanel: false));
        Assert.False(((Grid)ById<Grid>(plain, "acme.busy").Parent!.Parent!).Children.OfType<Border>().Single().IsVisible);
    }

    [Fact]
    public void TextSizePreferenceScalesFromEachBaselineWithTheDesktopAuthScale()
    {
        var (page, window) = Show();
        var title = ByText<Label>(page, "Sign in");
        var visualTitle = ByText<Label>(page, "Visual title");
        var entry = ById<Entry>(page, "acme.identifier");
        var button = ById<Button>(page, "acme.continue");
        Assert.True(title.FontAutoScalingEnabled);

        // Large multiplies each baseline by 1.125: title 30 gives 33.75, entry 17 gives 19.125 and
        // button 16 gives 18. Any chosen size turns font auto-scaling off, and "system" turns it
        // back on.
        _preferences.Select(textSize: "large");
        Assert.Equal([30 * 1.125, 17 * 1.125, 16 * 1.125], new[] { title.FontSize, entry.FontSize, button.FontSize });
        Assert.False(title.FontAutoScalingEnabled || entry.FontAutoScalingEnabled || button.FontAutoScalingEnabled);

        // At width 1200 a second scale stacks on small's 0.9. Title 30 × 0.9 × 14/17 ≈ 22.24,
        // entry 17 × 0.9 × 0.92 = 14.076, button 16 × 0.9 × 14/16 = 12.6, and visual title 40 ×
        // 0.9 = 36. These are compared within 1e-9.
        window.Width = 1200;
        _preferences.Select(textSize: "small");
        Assert.Equal([30 * 0.9 * 14 / 17, 17 * 0.9 * 0.92, 16 * 0.9 * 14 / 16, 40 * 0.9], new[] { title.FontSize, entry.FontSize, button.FontSize, visualTitle.FontSize }, new ToleranceComparer());
        _preferences.Select(textSize: "extra-large");
        Assert.Equal(40 * 1.25, visualTitle.FontSize, 6);
        _preferences.Select(textSize: "system");
        // System restores the visual title's baseline of 40.
        Assert.Equal(40, visualTitle.FontSize);
        Assert.True(title.FontAutoScalingEnabled);
    }

    [Fact]
    public void DensityPreferenceSetsControlHeightsSpacingAndResourcesUntilThePageDisappears()
    {
        var (page, window) = Show();
        var button = ById<Button>(page, "acme.continue");
        // The continue button starts at 52. Comfortable gives 60, a spacing of 24 and a
        // DensityContentInset of 24, matching SpatialDensityMetrics Comfortable. Compact gives 44
        // and a DensityComponentGap of 8.
        Assert.Equal(52, button.HeightRequest);

        _preferences.Select(density: "comfortable");
        Assert.Equal(60, button.HeightRequest);
        Assert.Equal(60, ById<Border>(page, "acme.identifier-field").HeightRequest);
        Assert.Equal(24, ((VerticalStackLayout)button.Parent!.Parent!).Spacing);
        Assert.Equal(24.0, Application.Current!.Resources["DensityContentInset"]);
        _preferences.Select(density: "compact");
        Assert.Equal(44, button.HeightRequest);
        Assert.Equal(8.0, Application.Current.Resources["DensityComponentGap"]);

        // Once the page leaves the window it no longer follows preference changes, so the button
        // keeps its compact height of 44.
        window.Page = new ContentPage();
        _preferences.Select(density: "comfortable");
        Assert.Equal(44, button.HeightRequest);
    }

    private sealed class ToleranceComparer : IEqualityComparer<double>
    {
        /// <summary>
        /// Tolerance equality cannot produce consistent hashes, so every value hashes to 0 and
        /// Equals alone decides.
        /// </summary>
        public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-9;

        public int GetHashCode(double value) => 0;
    }

    /// <summary>A view model for what the example's cannot show: one-time code, product step, a failing load.</summary>
    public class FakeViewModel : DispatchProxy
    {
        /// <summary>
        /// Filled by Create right after the proxy is built, because DispatchProxy constructs the
        /// instance itself and values cannot arrive through a constructor.
        /// </summary>
        private Dictionary<string, object?> _values = new();

        public static IOperatorSignInViewModel Create(Dictionary<string, object?> values)
        {
            var fake = DispatchProxy.Create<IOperatorSignInViewModel, FakeViewModel>();
            ((FakeViewModel)(object)fake)._values = values;
            return fake;
        }

        /// <summary>
        /// Routes every interface call. LoadAsync returns a faulted task, setters store their
        /// argument under the property name, and other non-getters return null. Getters return the
        /// stored value, or else an empty string, a default value type or null.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            var name = method!.Name;
            if (name == nameof(IOperatorSignInViewModel.LoadAsync))
                return Task.FromException(new InvalidOperationException("offline"));
            if (name.StartsWith("set_"))
                _values[name[4..]] = args![0];
            if (!name.StartsWith("get_"))
                return null;
            return _values.TryGetValue(name[4..], out var value) ? value
                : method.ReturnType == typeof(string) ? string.Empty
                : method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
