/*
 * Supplies fixed shell layout measurements, all constant except the sidebar width, which depends
 * on the profile id.
 */
namespace Core.Maui.ShellAdapters;

/// <summary>
/// Record value equality means two geometries built for the same profile compare equal.
/// </summary>
public sealed record AdaptiveShellGeometry(
    double AppRailWidth,
    double AppRailItemEnvelope,
    double AppRailItemGap,
    double AppRailInteractionTarget,
    double AppRailHoverInset,
    double AppRailSelectedIndicatorWidth,
    double AppRailSelectedIndicatorHeight,
    double SidebarWidth,
    double DrawerWidth,
    double AccountMenuWidth,
    double BottomDockMaxWidth)
{
    /// <summary>
    /// These breakpoints are constants, not record members, so they stay the same for every
    /// profile.
    /// </summary>
    public const double DefaultWideBreakpoint = 900;
    public const double DefaultCompactDockBreakpoint = 360;

    /// <summary>
    /// Matches ordinally and case-sensitively: only that exact id gets a 200 sidebar, while null or
    /// any other id gets 280. Each call builds a new instance.
    /// </summary>
    public static AdaptiveShellGeometry ForProfile(string? profileId) => new(
        AppRailWidth: 54,
        AppRailItemEnvelope: 54,
        AppRailItemGap: 6,
        AppRailInteractionTarget: 44,
        AppRailHoverInset: 6,
        AppRailSelectedIndicatorWidth: 4,
        AppRailSelectedIndicatorHeight: 32,
        SidebarWidth: string.Equals(profileId, "core:profile.field-driver", StringComparison.Ordinal) ? 200 : 280,
        DrawerWidth: 280,
        AccountMenuWidth: 280,
        BottomDockMaxWidth: 520);
}
