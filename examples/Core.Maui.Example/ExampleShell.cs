/*
 * Builds the example product's adaptive shell description as one value with nothing computed. It
 * holds branding, a fixed colour palette, two workspaces, seven dock items and a one-item overflow
 * list. It also holds three navigation groups, one header command carrying a badge and the account
 * menu. The "more" dock item is the one flagged to open the overflow list, which holds Help.
 * Program.cs passes the result to ApplyComposition and later checks its Workspaces list to tell a
 * workspace id from any other destination id.
 */
using Core.Maui.ShellAdapters;

namespace Core.Maui.Example;

/// <summary>The example product's shell: two workspaces, their groups, six dock items and an overflow item.</summary>
public static class ExampleShell
{
    /// <summary>
    /// Only profileId varies between calls, and a new composition is built on every call. The
    /// "daily" group gives no WorkspaceId. The other two groups name "operations" and "reports",
    /// the ids of the two workspaces declared above. The Alerts header command starts with the
    /// badge "3", which Program.cs clears when it is tapped.
    /// </summary>
    public static AdaptiveShellComposition Composition(string profileId) => new(
        AutomationPrefix: "example",
        ProfileId: profileId,
        Branding: new AdaptiveShellBranding("Example Ops", "mark.png", "Example Ops home", "menu.png"),
        Palette: new AdaptiveShellPalette(
            HeaderBackground: Color.Parse("#0B5FFF"),
            HeaderForeground: Colors.White,
            Surface: Colors.White,
            AlternateSurface: Color.Parse("#F5F7FA"),
            Border: Color.Parse("#CBD2D9"),
            Text: Color.Parse("#1F2933"),
            SecondaryText: Color.Parse("#52606D"),
            SelectedBackground: Color.Parse("#E0EBFF"),
            SelectedForeground: Color.Parse("#0B3FA8"),
            Accent: Color.Parse("#0B5FFF"),
            Danger: Color.Parse("#D64545")),
        Workspaces:
        [
            new("operations", "Operations", "operations.png"),
            new("reports", "Reports", "reports.png"),
        ],
        DockItems:
        [
            new("home", "Home", "home.png", "home-selected.png"),
            new("jobs", "Jobs", "jobs.png"),
            new("map", "Map", "map.png"),
            new("messages", "Messages", "messages.png"),
            new("timesheets", "Timesheets", "timesheets.png"),
            new("settings", "Settings", "settings.png"),
            new("more", "More", "more.png", OpensOverflow: true),
        ],
        OverflowItems: [new("help", "Help", "help.png")],
        NavigationGroups:
        [
            new("daily", "Daily", [new("today", "today", "Today"), new("inbox", "messages", "Inbox")]),
            new("dispatch", "Dispatch", [new("board", "jobs", "Job board"), new("routes", "map", "Routes")], WorkspaceId: "operations"),
            new("analytics", "Analytics", [new("weekly", "weekly-report", "Weekly report")], WorkspaceId: "reports"),
        ],
        HeaderCommands: [new("alerts", "Alerts", "bell.png", Badge: "3", AutomationId: "example.shell.command.alerts")],
        Account: new AdaptiveShellAccount("AO", "Alex Operator", "Depot North",
        [
            new("profile", "Profile"),
            new("sign-out", "Sign out", IsDestructive: true),
        ]));
}
