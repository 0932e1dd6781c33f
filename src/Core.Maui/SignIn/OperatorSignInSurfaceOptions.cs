/*
 * Holds the text, colors and optional settings for an operator sign-in screen, and fills in
 * defaults for its keyboard and automation IDs.
 */
using Microsoft.Maui;
using Microsoft.Maui.Graphics;

namespace Core.Maui.SignIn;

public sealed record OperatorSignInSurfaceOptions(
    string AutomationPrefix,
    string BrandMark,
    string BrandOrganization,
    string BrandProduct,
    string VisualEyebrow,
    string VisualTitle,
    string VisualBody,
    Color BrandPrimary,
    Color BrandPrimaryDark,
    Color VisualGradientStart,
    Color VisualGradientMiddle,
    Color VisualGradientEnd,
    Keyboard? IdentifierKeyboard = null,
    bool ShowVisualPanel = true,
    string? VersionText = null,
    string? PageAutomationId = null,
    OperatorSignInAutomationIds? AutomationIds = null)
{
    public Keyboard EffectiveIdentifierKeyboard => IdentifierKeyboard ?? Keyboard.Default;
    public string EffectivePageAutomationId => PageAutomationId ?? $"{AutomationPrefix}.page";

    /// <summary>
    /// A non-null configured ID wins, even when empty; otherwise prefix "login" with suffix
    /// "submit" gives "login.submit", the pattern the page ID follows with "page".
    /// </summary>
    public string ResolveAutomationId(string suffix, string? configuredId) =>
        configuredId ?? $"{AutomationPrefix}.{suffix}";
}
