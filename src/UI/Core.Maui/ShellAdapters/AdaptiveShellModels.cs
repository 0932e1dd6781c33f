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
