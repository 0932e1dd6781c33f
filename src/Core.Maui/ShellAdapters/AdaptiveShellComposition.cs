/*
 * Holds an immutable record that bundles a shell's branding, palette, item lists, commands,
 * account and breakpoint widths, plus event arguments that carry the string id of an invoked
 * entry.
 */
namespace Core.Maui.ShellAdapters;

/// <summary>
/// Record equality compares every member, but the list members compare by reference, so two
/// compositions with equal list contents in different list instances are unequal.
/// </summary>
public sealed record AdaptiveShellComposition(
    string AutomationPrefix,
    string ProfileId,
    AdaptiveShellBranding Branding,
    AdaptiveShellPalette Palette,
    IReadOnlyList<AdaptiveShellItem> Workspaces,
    IReadOnlyList<AdaptiveShellItem> DockItems,
    IReadOnlyList<AdaptiveShellItem> OverflowItems,
    IReadOnlyList<AdaptiveShellNavigationGroup> NavigationGroups,
    IReadOnlyList<AdaptiveShellCommand> HeaderCommands,
    AdaptiveShellAccount Account,
    AdaptiveShellAutomationIds? AutomationIds = null,
    double WideBreakpoint = AdaptiveShellGeometry.DefaultWideBreakpoint,
    double CompactDockBreakpoint = AdaptiveShellGeometry.DefaultCompactDockBreakpoint)
{
    public static string DefaultProfileId => "core:profile.workforce-operator";
}

public sealed class AdaptiveShellInvokedEventArgs(string id) : EventArgs
{
    public string Id { get; } = id;
}
