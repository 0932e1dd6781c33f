using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Core.Maui.StartupConnection
{
    // Product-owned presentation vocabulary for the shared shell-connection
    // page. These values only shape visible product language.
    //
    // This is NOT a shell-status contract: it expresses no offline mode,
    // auth, tenant, license, cache, or admin-domain policy.
    public sealed record StartupConnectionPageOptions(
        // Dot-separated automation prefix, for example "proofkit.startup-connection".
        string AutomationPrefix,
        // Brand accent color.
        Color BrandPrimary,
        // Maps a shared presentation status to product-authored copy.
        Func<StartupConnectionStatus, StartupConnectionCopy> CopyResolver,
        // Read-only release metadata behind the diagnostics disclosure.
        StartupConnectionDiagnostics Diagnostics,
        // Optional product mark rendering.
        ImageSource? BrandImageSource = null,
        string? BrandMark = null,
        // Optional root automation id; otherwise the page uses
        // "<AutomationPrefix>.page".
        string? PageAutomationId = null)
    {
        public string EffectivePageAutomationId => PageAutomationId ?? AutomationPrefix + ".page";
    }
}
