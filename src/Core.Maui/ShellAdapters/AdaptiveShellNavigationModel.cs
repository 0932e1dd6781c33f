namespace Core.Maui.ShellAdapters;

/// <summary>
/// Represents a grouped section of navigation items in the adaptive shell navigation model.
/// Supports collapsible sections with workspace context.
/// </summary>
/// <param name="Id">Unique identifier for this navigation group.</param>
/// <param name="Label">Display label for the group header.</param>
/// <param name="Items">Child navigation items contained in this group.</param>
public sealed record AdaptiveShellNavigationGroup(
    string Id,
    string Label,
    IReadOnlyList<AdaptiveShellNavigationItem> Items,
    string? WorkspaceId = null,
    bool Collapsible = true);
