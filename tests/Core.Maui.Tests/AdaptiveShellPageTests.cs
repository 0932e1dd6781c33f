/*
 * Drives an AdaptiveShellPage built from the example composition through window widths, taps and
 * its public update methods, and checks the regions it shows by AutomationId. Each test gets a
 * fresh page in a 1200 by 800 window. Handlers append "destination:", "command:" or "account:"
 * plus the item id to one shared list, so assertions can compare the order of raised events.
 * Regions are found under the "example.shell." prefix, and item lists are read back by stripping
 * the destination prefix from descendants' ids.
 */
using Core.Maui.Example;
using Core.Maui.ShellAdapters;
using static Core.Maui.Tests.TestHelpers;

namespace Core.Maui.Tests;

public class AdaptiveShellPageTests
{
    private readonly AdaptiveShellPage _page = new();
    private readonly AdaptiveShellComposition _composition = ExampleShell.Composition(AdaptiveShellComposition.DefaultProfileId);
    private readonly List<string> _events = new();
    private readonly Window _window;

    public AdaptiveShellPageTests()
    {
        // The instance is discarded; it is built only so that Application.Current exists, which
        // the density assertion reads later.
        _ = new Application();
        _page.ApplyComposition(_composition);
        _window = new Window(_page) { Width = 1200, Height = 800 };
        _page.DestinationInvoked += (_, e) => _events.Add("destination:" + e.Id);
        _page.CommandInvoked += (_, e) => _events.Add("command:" + e.Id);
        _page.AccountActionInvoked += (_, e) => _events.Add("account:" + e.Id);
    }

    private View Region(string suffix) => ById<View>(_page, "example.shell." + suffix);

    /// <summary>
    /// For "example.shell.destination.jobs", slicing from index 26 gives "jobs". Elements without
    /// that prefix, such as "example.shell.navigation-group.dispatch", are left out of the list.
    /// </summary>
    private static List<string> ItemIds(IVisualTreeElement region) =>
        Descendants(region).Where(e => e.AutomationId?.StartsWith("example.shell.destination.") == true).Select(e => e.AutomationId![26..]).ToList();

    [Fact]
    public void ApplyCompositionShowsIdentityAccountCommandsAndTheActiveWorkspacesGroups()
    {
        Assert.Equal("example.shell", _page.AutomationId);
        Assert.Equal("Example Ops", ByText<Label>(_page, "Example Ops").Text);
        Assert.Equal("AO", ByText<Label>(Region("account"), "AO").Text);
        // The "3" label is the alerts command badge, which the palette test later hides and
        // relabels.
        Assert.Equal("3", ByText<Label>(_page, "3").Text);
        Assert.Equal(["operations", "reports"], ItemIds(Region("workspace-rail")));
        Assert.Equal(["today", "messages", "jobs", "map"], ItemIds(Region("navigation-sidebar")));
        // Index 22 skips "example.shell.account.", leaving "sign-out". A single entry means the
        // account item exists exactly once in the tree.
        Assert.Equal(["sign-out"], Descendants(_page).Where(e => e.AutomationId == "example.shell.account.sign-out").Select(e => e.AutomationId![22..]));
        Assert.Equal(_composition.Palette.Surface, _page.BackgroundColor);

        var custom = new AdaptiveShellPage();
        // A second page checks the overrides: custom page and menu ids replace the defaults, and
        // whitespace-only initials are shown as "?".
        custom.ApplyComposition(_composition with
        {
            AutomationIds = new AdaptiveShellAutomationIds(Page: "ops.root", Menu: "ops.menu"),
            Account = _composition.Account with { Initials = " " },
        });
        Assert.Equal("ops.root", custom.AutomationId);
        Assert.NotNull(ById<ImageButton>(custom, "ops.menu"));
        Assert.Equal("?", ByText<Label>(custom, "?").Text);
    }

    [Fact]
    public void WidthChoosesRailAndSidebarOrMenuAndDockWithOverflow()
    {
        Assert.True(Shown(Region("workspace-rail")) && Shown(Region("navigation-sidebar")));
        Assert.False(Shown(Region("bottom-dock")) || Shown(Region("menu")));
        // At width 1200 the default profile gives the sidebar a width of 280; the field-driver
        // profile below gives 200.
        Assert.Equal(280, Region("navigation-sidebar").WidthRequest);

        // At width 600 the shell switches to a bottom dock of five slots ending in "more", and the
        // remaining destinations move to the overflow sheet.
        _window.Width = 600;
        Assert.False(Shown(Region("workspace-rail")) || Shown(Region("navigation-sidebar")));
        Assert.True(Shown(Region("bottom-dock")) && Shown(Region("menu")));
        Assert.Equal(["home", "jobs", "map", "messages", "more"], ItemIds(Region("bottom-dock")));
        Assert.Equal(_composition.Palette.SelectedBackground, ById<Border>(Region("bottom-dock"), "example.shell.destination.home").BackgroundColor);
        // This dock border is kept so that, after the width shrinks and messages moves to
        // overflow, the stale instance can be checked for losing its highlight.
        var messagesInDock = ById<Border>(Region("bottom-dock"), "example.shell.destination.messages");
        Tap(ById<View>(Region("bottom-dock"), "example.shell.destination.more"));
        Assert.True(Shown(Region("overflow")));
        Assert.Equal(["timesheets", "settings", "help"], ItemIds(Region("overflow")));

        // At width 320 the dock drops "messages" and keeps four slots, and overflow gains
        // "messages" at its head, now carrying the selected background.
        _window.Width = 320;
        Assert.Equal(["home", "jobs", "map", "more"], ItemIds(Region("bottom-dock")));
        _page.SetActive(null, "messages");
        Assert.Equal(Colors.Transparent, messagesInDock.BackgroundColor);
        Tap(ById<View>(Region("bottom-dock"), "example.shell.destination.more"));
        Assert.Equal(["messages", "timesheets", "settings", "help"], ItemIds(Region("overflow")));
        Assert.Equal(_composition.Palette.SelectedBackground, ById<Border>(Region("overflow"), "example.shell.destination.messages").BackgroundColor);

        // This page is never put in a window. Its dock stays visible until SyncLayoutToWindow is
        // called after the shared window is back at 1200.
        var fieldDriver = new AdaptiveShellPage();
        fieldDriver.ApplyComposition(ExampleShell.Composition("core:profile.field-driver"));
        Assert.Equal(200, ById<View>(fieldDriver, "example.shell.navigation-sidebar").WidthRequest);
        Assert.True(Shown(ById<View>(fieldDriver, "example.shell.bottom-dock")));
        _window.Width = 1200;
        fieldDriver.SyncLayoutToWindow();
        Assert.False(Shown(ById<View>(fieldDriver, "example.shell.bottom-dock")));
    }

    [Fact]
    public void ItemsCommandsAccountMenuScrimsAndGroupsRaiseTheirEventsAndCloseOverlays()
    {
        // At narrow width the menu button opens the drawer. Either picking a destination or
        // tapping the drawer's first child closes it again.
        _window.Width = 600;
        var drawer = (Grid)Region("drawer");
        ((ImageButton)Region("menu")).SendClicked();
        Assert.True(drawer.IsVisible);
        Tap(ById<View>(drawer, "example.shell.destination.jobs"));
        Assert.False(drawer.IsVisible);
        ((ImageButton)Region("menu")).SendClicked();
        Tap(drawer.Children[0]);
        Assert.False(drawer.IsVisible);

        Tap(ById<View>(Region("bottom-dock"), "example.shell.destination.more"));
        Tap(ById<View>(Region("overflow"), "example.shell.destination.settings"));
        Assert.False(Region("overflow").IsVisible);
        Tap(ById<View>(Region("bottom-dock"), "example.shell.destination.more"));
        Tap(((Grid)Region("overflow")).Children[0]);
        Assert.False(Region("overflow").IsVisible);
        // Tapping home restores the dock selection and is recorded as the third event.
        Tap(ById<View>(Region("bottom-dock"), "example.shell.destination.home"));

        ((ImageButton)Region("command.alerts")).SendClicked();
        ((Grid)Region("account")).Children.OfType<Button>().Single().SendClicked();
        var signOut = ById<View>(_page, "example.shell.account.sign-out");
        Assert.True(Shown(signOut));
        Tap(signOut);
        Assert.False(Shown(signOut));
        // Overlay dismissals raise nothing. Only the item, command and account taps appear, in the
        // order they were made.
        Assert.Equal(["destination:jobs", "destination:settings", "destination:home", "command:alerts", "account:sign-out"], _events);

        ((Grid)Region("account")).Children.OfType<Button>().Single().SendClicked();
        // The grid three parents above the sign-out item holds the account menu overlay. Tapping
        // its first child dismisses the menu without adding an event.
        Tap((View)((Grid)signOut.Parent!.Parent!.Parent!).Children[0]);
        Assert.False(Shown(signOut));

        // Back at width 1200 the menu button no longer opens the drawer, and sidebar taps raise
        // destination events directly.
        _window.Width = 1200;
        ((ImageButton)Region("menu")).SendClicked();
        Assert.False(drawer.IsVisible);
        Tap(ById<View>(Region("navigation-sidebar"), "example.shell.destination.today"));
        Assert.Equal("destination:today", _events[^1]);
        // Jobs is made active before its group is collapsed. After re-expanding, the jobs item
        // must still carry the selected background.
        _page.SetActive(null, "jobs");
        Tap(ById<View>(Region("navigation-sidebar"), "example.shell.navigation-group.dispatch"));
        Assert.Equal(["today", "messages"], ItemIds(Region("navigation-sidebar")));
        Tap(ById<View>(Region("navigation-sidebar"), "example.shell.navigation-group.dispatch"));
        Assert.Equal(["today", "messages", "jobs", "map"], ItemIds(Region("navigation-sidebar")));
        Assert.Equal(_composition.Palette.SelectedBackground, ById<Border>(Region("navigation-sidebar"), "example.shell.destination.jobs").BackgroundColor);
    }

    [Fact]
    public void SetActiveBadgesAccountPaletteDensityAndContentUpdateTheShell()
    {
        var palette = _composition.Palette;
        // Switching the workspace to reports replaces the sidebar destinations with that
        // workspace's and moves the rail highlight. Home in the dock shows its selected icon file
        // and foreground colour.
        _page.SetActive("reports", "home");
        Assert.Equal(["today", "messages", "weekly-report"], ItemIds(Region("navigation-sidebar")));
        Assert.Equal(palette.SelectedBackground, ById<Border>(Region("workspace-rail"), "example.shell.destination.reports").BackgroundColor);
        Assert.Equal(Colors.Transparent, ById<Border>(Region("workspace-rail"), "example.shell.destination.operations").BackgroundColor);
        var home = ById<Border>(Region("bottom-dock"), "example.shell.destination.home");
        Assert.Equal("home-selected.png", ((FileImageSource)Descendants(home).OfType<Image>().Single().Source!).File);
        Assert.Equal(palette.SelectedForeground, Descendants(home).OfType<Label>().Single().TextColor);

        var badge = ByText<Label>(_page, "3");
        // A null badge hides the label, and setting "9" shows the same label instance again with
        // the new text.
        _page.UpdateCommandBadge("alerts", null);
        Assert.False(Shown(badge));
        _page.UpdateCommandBadge("alerts", "9");
        Assert.True(Shown(badge) && badge.Text == "9");

        // Empty initials also fall back to "?", and the account actions are replaced by the single
        // switch action.
        _page.ApplyAccount(new AdaptiveShellAccount("", "Sam Rivera", null, [new("switch", "Switch depot")]));
        Assert.Equal("?", ByText<Label>(Region("account"), "?").Text);
        Assert.True(Shown(ByText<Label>(Region("account"), "Sam Rivera")));
        Assert.Single(Descendants(_page), e => e.AutomationId == "example.shell.account.switch");

        // Each changed palette field reaches a different element: the page surface, the selected
        // rail item, group label text, the badge border and account action text.
        _page.ApplyPalette(palette with { Surface = Colors.Beige, SelectedBackground = Colors.Navy, Text = Colors.Maroon, Danger = Colors.Orange });
        Assert.Equal(Colors.Beige, _page.BackgroundColor);
        Assert.Equal(Colors.Navy, ById<Border>(Region("workspace-rail"), "example.shell.destination.reports").BackgroundColor);
        Assert.Equal(Colors.Maroon, ByText<Label>(Region("navigation-sidebar"), "Daily").TextColor);
        Assert.Equal(Colors.Orange, ((Border)badge.Parent!).BackgroundColor);
        Assert.Equal(Colors.Maroon, ((Label)ById<Border>(_page, "example.shell.account.switch").Content!).TextColor);
        // Comfortable puts 12 in DensityGroupGap, the Comfortable GroupGap of
        // SpatialDensityMetrics. The expectation is written as 12.0 because the resource is
        // compared as a boxed object, and a boxed int 12 would not equal a boxed double.
        _page.ApplyDensity("comfortable");
        Assert.Equal(12.0, Application.Current!.Resources["DensityGroupGap"]);
        var content = new Label { Text = "Jobs" };
        _page.SetMainContent(content);
        Assert.Same(content, ((ContentView)Region("content")).Content);
    }
}
