using Microsoft.Maui.Graphics;

namespace Core.Maui.ShellAdapters;

/// <summary>Theme-derived colors consumed by an adaptive Shell renderer.</summary>
public sealed record AdaptiveShellPalette(
    Color HeaderBackground,
    Color HeaderForeground,
    Color Surface,
    Color AlternateSurface,
    Color Border,
    Color Text,
    Color SecondaryText,
    Color SelectedBackground,
    Color SelectedForeground,
    Color Accent,
    Color Danger);

/// <summary>Application identity supplied independently from renderer dimensions.</summary>
public sealed record AdaptiveShellBranding(
    string Title,
    string MarkSource,
    string AccessibleName,
    string? MenuIconSource = null);

/// <summary>Application-owned destination metadata for the compact bottom bar.</summary>
public sealed record AdaptiveShellItem(
    string Id,
    string Label,
    string IconSource,
    string? SelectedIconSource = null,
    string? AutomationId = null,
    bool OpensOverflow = false);

/// <summary>Route-free rail/drawer entry that forwards trusted shell navigation.</summary>
public sealed record AdaptiveShellNavigationItem(
    string Id,
    string DestinationId,
    string Label,
    string? IconSource = null,
    string? AutomationId = null);

/// <summary>Signed-in identity shown on the account button and in its menu.</summary>
public sealed record AdaptiveShellAccount(
    string? Initials,
    string? DisplayName,
    string? ContextLabel,
    IReadOnlyList<AdaptiveShellAccountAction> Actions);

/// <summary>Account menu entry; the shell only forwards its id.</summary>
public sealed record AdaptiveShellAccountAction(
    string Id,
    string Label,
    string? AutomationId = null,
    bool IsDestructive = false);

/// <summary>Header command with an optional badge.</summary>
public sealed record AdaptiveShellCommand(
    string Id,
    string Label,
    string? IconSource,
    string? Badge = null,
    string? AutomationId = null);

/// <summary>Product automation identifiers; each one left out takes the shell's prefixed default.</summary>
public sealed record AdaptiveShellAutomationIds(
    string? Page = null,
    string? Brand = null,
    string? BrandMark = null,
    string? BrandTitle = null,
    string? Menu = null,
    string? Content = null,
    string? BottomDock = null,
    string? WorkspaceRail = null,
    string? NavigationSidebar = null,
    string? Drawer = null,
    string? Account = null,
    string? Overflow = null);
