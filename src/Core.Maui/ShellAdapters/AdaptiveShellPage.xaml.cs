/*
 * Builds and maintains a MAUI page that wraps a main content region in navigation chrome. Wide
 * layouts get a workspace rail and a navigation sidebar; narrow layouts get a menu-toggled drawer
 * and a bottom dock. ApplyComposition stores a composition record and runs density, palette,
 * account, chrome rebuild and layout in turn; ApplyPalette, ApplyAccount, ApplyDensity and
 * SetActive later update parts of it, and most rebuild steps return early until a composition
 * exists. Every destination view built by CreateSelectableItem is registered by id in _selectable,
 * so RefreshSelectionChrome can restyle them all from the active workspace and destination ids.
 * User taps only raise the three events, leaving navigation to the subscriber.
 */
using Core.Presentation.Spatial;
using MauiColors = Microsoft.Maui.Graphics.Colors;
using Core.Maui.Spatial;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Core.Maui.ShellAdapters;

/// <summary>Pure-MAUI adaptive app shell that preserves the lightweight oversized rail, restrained side list, and compact dock.</summary>
public partial class AdaptiveShellPage : ContentPage
{
	/// <summary>
	/// Null until ApplyComposition runs. Palette and account changes replace it with `with` copies,
	/// so later rebuilds read the current values.
	/// </summary>
	private AdaptiveShellComposition? _composition;
	/// <summary>
	/// Active ids drive selection styling; the workspace id also filters which navigation groups
	/// are built.
	/// </summary>
	private string? _activeWorkspaceId;
	private string? _activeDestinationId;
	/// <summary>
	/// Layout mode from the last ApplyLayout, kept so an unforced call can skip work when the mode
	/// has not changed. _isWide also gates the menu drawer and the account name.
	/// </summary>
	private bool _isWide;
	private bool _isCompactDock;
	/// <summary>
	/// Window whose SizeChanged is subscribed, kept so the handler can be moved to a new window or
	/// removed when the page disappears.
	/// </summary>
	private Window? _observedWindow;
	/// <summary>
	/// Maps each id, case-insensitively, to every view built for it, because one id can appear in
	/// the rail, sidebar, drawer, dock and overflow at once. Entries are pruned by ForgetSelectable
	/// and emptied by RebuildChrome.
	/// </summary>
	private readonly Dictionary<string, List<(Border Container, Image? Icon, Label Text)>> _selectable = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Header badge views keyed by command id; filled by BuildHeaderCommands and read by
	/// UpdateCommandBadge.
	/// </summary>
	private readonly Dictionary<string, (Border Container, Label Label)> _commandBadges = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Ids of groups the user collapsed; not cleared by rebuilds, so collapse state survives
	/// palette and workspace changes.
	/// </summary>
	private readonly HashSet<string> _collapsedGroups = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Defaults to the profile-less geometry until a composition supplies its ProfileId.
	/// </summary>
	private AdaptiveShellGeometry _geometry = AdaptiveShellGeometry.ForProfile(null);
	private SpatialDensityMetrics _metrics = SpatialDensityMetrics.Resolve(
		SpatialDensity.Auto, PointerPosture.Unknown, TargetPlatform.Maui);

	/// <summary>Creates the platform-neutral shell surface with native MAUI geometry and automation identifiers.</summary>
	public AdaptiveShellPage()
	{
		this.InitializeComponent();
		// Hides the navigation bar when the page is hosted in a NavigationPage, since the page
		// draws its own header.
		NavigationPage.SetHasNavigationBar(this, false);
		SafeAreaEdges = new SafeAreaEdges(SafeAreaRegions.Container);
		// Page resizes relayout without force, so only a change of mode triggers a rebuild.
		SizeChanged += this.OnSizeChanged;
	}

	/// <summary>Occurs when the user selects a workspace, destination, bottom-dock destination, or overflow item.</summary>
	public event EventHandler<AdaptiveShellInvokedEventArgs>? DestinationInvoked;

	/// <summary>Occurs when the user invokes a header command.</summary>
	public event EventHandler<AdaptiveShellInvokedEventArgs>? CommandInvoked;

	/// <summary>Occurs when the user selects an account menu action.</summary>
	public event EventHandler<AdaptiveShellInvokedEventArgs>? AccountActionInvoked;

	/// <summary>Applies identity, branding, chrome contributions, account state, and automation identifiers.</summary>
	public void ApplyComposition(AdaptiveShellComposition composition, string? densityPreference = null)
	{
		ArgumentNullException.ThrowIfNull(composition);
		_composition = composition;
		// Geometry is set before ApplyDensity and RebuildChrome because both read rail and sidebar
		// sizes from it.
		_geometry = AdaptiveShellGeometry.ForProfile(composition.ProfileId);
		AdaptiveShellAutomationIds ids = composition.AutomationIds ?? new AdaptiveShellAutomationIds();
		// ??= keeps ids already chosen, so reapplying a composition preserves the selection. On
		// first use it picks the first workspace and the first dock item that does not open the
		// overflow; either stays null for empty lists.
		_activeWorkspaceId ??= composition.Workspaces.FirstOrDefault()?.Id;
		_activeDestinationId ??= composition.DockItems.FirstOrDefault(item => !item.OpensOverflow)?.Id;

		// Missing automation ids fall back to the prefix, e.g. prefix "app" gives "app.shell" and
		// "app.shell.menu". The three brand ids have no fallback.
		AutomationId = ids.Page ?? $"{composition.AutomationPrefix}.shell";
		BrandTitle.Text = composition.Branding.Title;
		SemanticProperties.SetDescription(BrandHost, composition.Branding.AccessibleName);
		BrandMark.Source = composition.Branding.MarkSource;
		BrandMark.IsVisible = !string.IsNullOrWhiteSpace(composition.Branding.MarkSource);
		BrandHost.AutomationId = ids.Brand;
		BrandMark.AutomationId = ids.BrandMark;
		BrandTitle.AutomationId = ids.BrandTitle;
		MenuButton.Source = composition.Branding.MenuIconSource;
		MenuButton.AutomationId = ids.Menu ?? $"{composition.AutomationPrefix}.shell.menu";
		SemanticProperties.SetDescription(MenuButton, "Open navigation");
		MainContentHost.AutomationId = ids.Content ?? $"{composition.AutomationPrefix}.shell.content";
		BottomDock.AutomationId = ids.BottomDock ?? $"{composition.AutomationPrefix}.shell.bottom-dock";
		WorkspaceRail.AutomationId = ids.WorkspaceRail ?? $"{composition.AutomationPrefix}.shell.workspace-rail";
		NavigationSidebar.AutomationId = ids.NavigationSidebar ?? $"{composition.AutomationPrefix}.shell.navigation-sidebar";
		DrawerOverlay.AutomationId = ids.Drawer ?? $"{composition.AutomationPrefix}.shell.drawer";
		AccountButton.AutomationId = ids.Account ?? $"{composition.AutomationPrefix}.shell.account";
		OverflowOverlay.AutomationId = ids.Overflow ?? $"{composition.AutomationPrefix}.shell.overflow";

		// Density runs first so builders use the right metrics. Because _composition is already
		// assigned, ApplyDensity also rebuilds chrome and applies layout; the calls below rebuild
		// again once palette and account are set.
		this.ApplyDensity(densityPreference);
		this.ApplyPalette(composition.Palette);
		this.ApplyAccount(composition.Account);
		this.RebuildChrome();
		this.ApplyLayout(force: true);
	}

	/// <summary>Applies spatial density tokens without changing shell identity or command dispatch.</summary>
	public void ApplyDensity(string? densityPreference)
	{
		// Metrics are written into the application resource dictionary only when an application
		// instance exists.
		_metrics = MauiSpatialMetrics.ForPreference(densityPreference);
		if (Application.Current is not null)
			MauiSpatialResources.Apply(Application.Current.Resources, _metrics);
		var target = _metrics.InteractiveTargetFloor;
		Header.Padding = new Thickness(_metrics.ComponentGap);
		HeaderLayout.ColumnSpacing = _metrics.ComponentGap;
		BrandHost.Spacing = _metrics.ComponentGap;
		HeaderCommandsHost.Spacing = _metrics.GroupGap;
		AccountButton.ColumnSpacing = _metrics.InlineGap;
		MenuButton.WidthRequest = target;
		MenuButton.HeightRequest = target;
		// Padding centres the icon in the touch target, e.g. target 44 and icon 24 give 10 on each
		// side; Math.Max keeps it at 0 when the icon is larger.
		MenuButton.Padding = Math.Max(0, (target - _metrics.IconSize) / 2);
		BrandMark.WidthRequest = 24;
		BrandMark.HeightRequest = 24;
		AccountAvatar.WidthRequest = 32;
		AccountAvatar.HeightRequest = 32;
		AccountAvatar.StrokeShape = new RoundRectangle { CornerRadius = 16 };
		// Rail spacing comes from the profile geometry, not from density.
		WorkspaceRailHost.Spacing = _geometry.AppRailItemGap;
		WorkspaceRailHost.Padding = new Thickness(0, _metrics.ComponentGap);
		NavigationSidebarHost.Padding = new Thickness(_metrics.ComponentGap);
		NavigationSidebarHost.Spacing = _metrics.GroupGap;
		DrawerNavigationHost.Padding = new Thickness(_metrics.ComponentGap);
		DrawerNavigationHost.Spacing = _metrics.GroupGap;
		BottomDock.Padding = new Thickness(_metrics.ContentInset, _metrics.GroupGap);
		BottomDockGrid.ColumnSpacing = _metrics.GroupGap;
		AccountCard.Padding = new Thickness(_metrics.ContentInset);
		AccountActionsHost.Spacing = _metrics.GroupGap;
		OverflowCard.Padding = new Thickness(_metrics.ContentInset);
		OverflowItemsHost.Spacing = _metrics.GroupGap;
		// Built item views hold the old metrics in their sizes and padding, so they are rebuilt
		// and relaid out.
		if (_composition is not null)
		{
			this.RebuildChrome();
			this.ApplyLayout(force: true);
		}
	}

	/// <summary>Refreshes the complete shell palette without rebuilding navigation membership.</summary>
	public void ApplyPalette(AdaptiveShellPalette palette)
	{
		BackgroundColor = palette.Surface;
		Header.BackgroundColor = palette.HeaderBackground;
		BrandTitle.TextColor = palette.HeaderForeground;
		AccountInitials.TextColor = palette.HeaderForeground;
		AccountName.TextColor = palette.HeaderForeground;
		AccountAvatar.BackgroundColor = palette.Accent;
		ContentRow.BackgroundColor = palette.Surface;
		WorkspaceRail.BackgroundColor = palette.AlternateSurface;
		NavigationSidebar.BackgroundColor = palette.AlternateSurface;
		NavigationSidebar.Stroke = palette.Border;
		NavigationSidebar.StrokeThickness = 1;
		DrawerScrim.Color = MauiColors.Black;
		DrawerCard.BackgroundColor = palette.AlternateSurface;
		DrawerCard.Stroke = palette.Border;
		AccountCard.BackgroundColor = palette.AlternateSurface;
		AccountCard.Stroke = palette.Border;
		OverflowCard.BackgroundColor = palette.AlternateSurface;
		OverflowCard.Stroke = palette.Border;
		BottomDock.BackgroundColor = palette.Surface;
		BottomDock.Stroke = palette.Border;
		BottomDock.StrokeThickness = 1;
		// Existing badges are recoloured in place because header commands are not rebuilt here.
		foreach (var badge in _commandBadges.Values) badge.Container.BackgroundColor = palette.Danger;
		if (_composition is not null)
		{
			// Navigation headers and account action labels keep the colours they were built with,
			// so they are rebuilt. Rail and dock items are only restyled, since
			// RefreshSelectionChrome sets their colours.
			_composition = _composition with { Palette = palette };
			this.RebuildNavigation();
			this.RebuildAccountActions();
		}
		this.RefreshSelectionChrome();
	}

	/// <summary>Refreshes avatar and account menu data.</summary>
	public void ApplyAccount(AdaptiveShellAccount account)
	{
		// A blank value shows "?" so the avatar is never empty.
		AccountInitials.Text = string.IsNullOrWhiteSpace(account.Initials) ? "?" : account.Initials;
		AccountName.Text = account.DisplayName ?? string.Empty;
		// The name shows only in the wide layout; ApplyLayout reapplies the same rule when the
		// mode changes.
		AccountName.IsVisible = _isWide && !string.IsNullOrWhiteSpace(account.DisplayName);
		SemanticProperties.SetDescription(AccountButton, string.IsNullOrWhiteSpace(account.DisplayName) ? "Open account menu" : $"Open account menu for {account.DisplayName}");
		if (_composition is not null)
		{
			_composition = _composition with { Account = account };
			this.RebuildAccountActions();
		}
	}

	/// <summary>Replaces only the main content region; shell layout does not navigate or own domain buffers.</summary>
	public void SetMainContent(View? content) => MainContentHost.Content = content;

	/// <summary>Updates active selection chrome without rebuilding native item containers.</summary>
	public void SetActive(string? workspaceId, string? destinationId)
	{
		// A null workspace keeps the current one, but a null destination clears the active
		// destination.
		_activeWorkspaceId = workspaceId ?? _activeWorkspaceId;
		_activeDestinationId = destinationId;
		// Navigation is rebuilt because the visible groups depend on the active workspace.
		this.RebuildNavigation();
		this.RefreshSelectionChrome();
	}

	/// <summary>Updates a command badge without notifications or repository work in the view layer.</summary>
	public void UpdateCommandBadge(string commandId, string? badge)
	{
		// Unknown command ids are ignored; a null or blank badge hides the bubble.
		if (!_commandBadges.TryGetValue(commandId, out var target)) return;
		target.Label.Text = badge ?? string.Empty;
		target.Container.IsVisible = !string.IsNullOrWhiteSpace(badge);
	}

	/// <summary>Recalculates layout when a host resizes without destroying retained content.</summary>
	public void SyncLayoutToWindow()
	{
		// -1 clears any explicit size request so the root measures from its host again before the
		// forced relayout.
		RootLayout.WidthRequest = -1;
		RootLayout.HeightRequest = -1;
		this.ApplyLayout(force: true);
		InvalidateMeasure();
	}


	/// <inheritdoc />
	protected override void OnAppearing()
	{
		base.OnAppearing();
		// Moves the SizeChanged subscription to the page's current window and detaches the
		// previous one, so only one window drives layout.
		if (Window is not null && !ReferenceEquals(Window, _observedWindow))
		{
			if (_observedWindow is not null) _observedWindow.SizeChanged -= this.OnWindowSizeChanged;
			_observedWindow = Window;
			_observedWindow.SizeChanged += this.OnWindowSizeChanged;
		}
		this.ApplyLayout(force: true);
	}

	/// <inheritdoc />
	protected override void OnDisappearing()
	{
		// Unsubscribes so the window no longer calls into this page after it leaves view.
		if (_observedWindow is not null)
		{
			_observedWindow.SizeChanged -= this.OnWindowSizeChanged;
			_observedWindow = null;
		}
		base.OnDisappearing();
	}

	private void RebuildChrome()
	{
		if (_composition is null) return;
		// Every host is rebuilt below, so all registrations are dropped at once. Styling runs
		// last, after all new views are registered.
		_selectable.Clear();
		this.BuildHeaderCommands();
		this.BuildWorkspaceRail();
		this.RebuildNavigation();
		this.BuildBottomDock();
		this.RebuildAccountActions();
		// An empty list shows only the composition's own overflow items until the dock's overflow
		// slot supplies hidden items.
		this.BuildOverflowItems([]);
		this.RefreshSelectionChrome();
	}

	private void BuildHeaderCommands()
	{
		HeaderCommandsHost.Children.Clear();
		_commandBadges.Clear();
		foreach (var command in _composition!.HeaderCommands)
		{
			// Each command sits in a fixed-size grid so the badge can overlay the button's
			// top-right corner.
			var grid = new Grid { WidthRequest = _metrics.InteractiveTargetFloor, HeightRequest = _metrics.InteractiveTargetFloor };
			var button = this.CreateImageButton(command.IconSource, command.Label, command.AutomationId);
			button.Clicked += (_, _) => CommandInvoked?.Invoke(this, new AdaptiveShellInvokedEventArgs(command.Id));
			grid.Children.Add(button);
			var badgeLabel = new Label { Text = command.Badge ?? string.Empty, TextColor = MauiColors.White, FontSize = 9, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
			var badge = new Border { Content = badgeLabel, BackgroundColor = _composition.Palette.Danger, StrokeThickness = 0, WidthRequest = 16, HeightRequest = 16, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, IsVisible = !string.IsNullOrWhiteSpace(command.Badge), StrokeShape = new RoundRectangle { CornerRadius = 8 } };
			grid.Children.Add(badge);
			HeaderCommandsHost.Children.Add(grid);
			// A duplicate command id overwrites the earlier entry, so only the last badge for that
			// id can be updated.
			_commandBadges[command.Id] = (badge, badgeLabel);
		}
	}

	private void BuildWorkspaceRail()
	{
		WorkspaceRailHost.Children.Clear();
		foreach (var workspace in _composition!.Workspaces)
		{
			// Rail items are icon-only; their labels are hidden.
			var item = this.CreateSelectableItem(workspace, showLabel: false, rail: true);
			WorkspaceRailHost.Children.Add(item.Container);
		}
	}

	private void RebuildNavigation()
	{
		if (_composition is null) return;
		// Must run before the Clear calls, because ForgetSelectable finds stale views by checking
		// host children.
		this.ForgetSelectable(NavigationSidebarHost, DrawerNavigationHost);
		NavigationSidebarHost.Children.Clear();
		DrawerNavigationHost.Children.Clear();
		// Groups with no workspace id appear in every workspace; others only when their id matches
		// the active workspace, ignoring case. Each group is built twice, for the sidebar and the
		// drawer, so each destination registers two views.
		foreach (var group in _composition.NavigationGroups.Where(group => string.IsNullOrWhiteSpace(group.WorkspaceId) || string.Equals(group.WorkspaceId, _activeWorkspaceId, StringComparison.OrdinalIgnoreCase)))
		{
			this.BuildNavigationGroup(NavigationSidebarHost, group);
			this.BuildNavigationGroup(DrawerNavigationHost, group);
		}
	}

	private void BuildNavigationGroup(VerticalStackLayout host, AdaptiveShellNavigationGroup group)
	{
		bool expanded = !_collapsedGroups.Contains(group.Id);
		var header = new Grid { ColumnDefinitions = new ColumnDefinitionCollection { new(GridLength.Star), new(GridLength.Auto) }, Padding = new Thickness(_metrics.ComponentGap, _metrics.GroupGap), MinimumHeightRequest = _metrics.NavigationRowEnvelope, AutomationId = $"{_composition!.AutomationPrefix}.shell.navigation-group.{Sanitize(group.Id)}" };
		header.Add(new Label { Text = group.Label, FontAttributes = FontAttributes.Bold, TextColor = _composition.Palette.Text, VerticalOptions = LayoutOptions.Center });
		if (group.Collapsible)
		{
			// The arrow and the tap toggle appear only for collapsible groups; a non-collapsible
			// group still hides its items if its id is in the collapsed set.
			header.Add(new Label { Text = expanded ? "▾" : "▸", TextColor = _composition.Palette.SecondaryText, VerticalOptions = LayoutOptions.Center }, 1, 0);
			header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => this.ToggleGroup(group.Id)) });
		}
		host.Children.Add(header);
		// A collapsed group shows only its header.
		if (!expanded) return;
		foreach (var nav in group.Items)
		{
			// Wraps the navigation entry under its DestinationId so it shares selection state with
			// dock or rail views of the same id.
			var item = new AdaptiveShellItem(nav.DestinationId, nav.Label, nav.IconSource, null, nav.AutomationId, false);
			var view = this.CreateSelectableItem(item, showLabel: true, rail: false);
			host.Children.Add(view.Container);
		}
	}

	private void BuildBottomDock()
	{
		this.ForgetSelectable(BottomDockGrid);
		BottomDockGrid.Children.Clear();
		BottomDockGrid.ColumnDefinitions.Clear();
		// The null check comes after clearing, so the dock is emptied even when no composition
		// exists.
		if (_composition is null) return;
		// Compact mode has four slots, otherwise five. Only the first overflow-opening item is
		// used. Example: seven regular items and an overflow item with five slots show four
		// regular items and the overflow item, and three are hidden. Without an overflow item,
		// five regular items show.
		int visibleCount = _isCompactDock ? 4 : 5;
		var overflow = _composition.DockItems.FirstOrDefault(item => item.OpensOverflow);
		var regular = _composition.DockItems.Where(item => !item.OpensOverflow).ToList();
		var visible = regular.Take(overflow is null ? visibleCount : visibleCount - 1).ToList();
		var hidden = regular.Skip(visible.Count).ToList();
		if (overflow is not null) visible.Add(overflow);
		for (int index = 0; index < visible.Count; index++)
		{
			BottomDockGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			var item = visible[index];
			var view = this.CreateSelectableItem(item, showLabel: true, rail: false);
			if (item.OpensOverflow)
			{
				// The default destination tap is replaced so the overflow slot opens the overlay
				// with the hidden items captured at build time.
				view.Container.GestureRecognizers.Clear();
				view.Container.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => this.OpenOverflow(hidden)) });
			}
			BottomDockGrid.Add(view.Container, index, 0);
		}
	}

	private void BuildOverflowItems(IReadOnlyList<AdaptiveShellItem> additional)
	{
		this.ForgetSelectable(OverflowItemsHost);
		OverflowItemsHost.Children.Clear();
		if (_composition is null) return;
		// Hidden dock items come first, then the composition's overflow items; duplicates by id,
		// ignoring case, keep the first occurrence.
		foreach (var item in additional.Concat(_composition.OverflowItems).DistinctBy(item => item.Id, StringComparer.OrdinalIgnoreCase))
		{
			var view = this.CreateSelectableItem(item, showLabel: true, rail: false);
			view.Container.GestureRecognizers.Clear();
			view.Container.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => this.InvokeDestination(item.Id, closeOverlays: true)) });
			OverflowItemsHost.Children.Add(view.Container);
		}
	}

	private void RebuildAccountActions()
	{
		AccountActionsHost.Children.Clear();
		if (_composition is null) return;
		// The menu starts with the name and context label when present, followed by one row per
		// action.
		if (!string.IsNullOrWhiteSpace(_composition.Account.DisplayName))
		{
			AccountActionsHost.Children.Add(new Label { Text = _composition.Account.DisplayName, FontAttributes = FontAttributes.Bold, TextColor = _composition.Palette.Text });
		}
		if (!string.IsNullOrWhiteSpace(_composition.Account.ContextLabel))
		{
			AccountActionsHost.Children.Add(new Label { Text = _composition.Account.ContextLabel, FontSize = 12, TextColor = _composition.Palette.SecondaryText });
		}
		foreach (var action in _composition.Account.Actions)
		{
			// Destructive actions use the danger colour. These rows are not registered in
			// _selectable and get no selection styling.
			var label = new Label { Text = action.Label, TextColor = action.IsDestructive ? _composition.Palette.Danger : _composition.Palette.Text, VerticalOptions = LayoutOptions.Center };
			var container = new Border { Content = label, BackgroundColor = MauiColors.Transparent, StrokeThickness = 0, Padding = new Thickness(_metrics.ContentInset, 0), MinimumHeightRequest = _metrics.NavigationRowEnvelope, AutomationId = action.AutomationId ?? $"{_composition.AutomationPrefix}.shell.account.{Sanitize(action.Id)}" };
			// Overlays close before the event is raised, so a handler that opens UI sees them
			// already closed.
			container.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { this.CloseOverlays(); AccountActionInvoked?.Invoke(this, new AdaptiveShellInvokedEventArgs(action.Id)); }) });
			AccountActionsHost.Children.Add(container);
		}
	}

	private (Border Container, Image? Icon, Label Text) CreateSelectableItem(AdaptiveShellItem item, bool showLabel, bool rail)
	{
		// No icon is created for a blank source, and the layout below switches to a single column.
		Image? icon = string.IsNullOrWhiteSpace(item.IconSource)
			? null
			: new Image { Source = item.IconSource, WidthRequest = _metrics.IconSize, HeightRequest = _metrics.IconSize, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };

		var label = new Label { Text = item.Label, FontSize = rail ? 10 : 12, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.TailTruncation, IsVisible = showLabel };
		View content;
		// Rail content holds only the icon; the label is created and registered but not placed in
		// the visual tree.
		if (rail)
		{
			var grid = new Grid();
			if (icon is not null) grid.Children.Add(icon);
			content = grid;
		}
		else
		{
			var grid = new Grid
			{
				ColumnDefinitions = icon is not null
					? new ColumnDefinitionCollection { new(_metrics.IconSize + _metrics.InlineGap), new(GridLength.Star) }
					: new ColumnDefinitionCollection { new(GridLength.Star) },
				Padding = new Thickness(_metrics.ComponentGap, _metrics.GroupGap),
				MinimumHeightRequest = _metrics.NavigationRowEnvelope
			};
			if (icon is not null)
			{
				grid.Add(icon);
				label.HorizontalTextAlignment = TextAlignment.Start;
				grid.Add(label, 1, 0);
			}
			else
			{
				label.HorizontalTextAlignment = TextAlignment.Start;
				grid.Add(label);
			}
			content = grid;
		}
		// Rail items get a fixed size from geometry, with a minimum height of whichever is larger,
		// rail target or interactive floor. Other items fill the width. The automation id falls
		// back to "<prefix>.shell.destination.<sanitized id>".
		var container = new Border { Content = content, BackgroundColor = MauiColors.Transparent, StrokeThickness = 0, WidthRequest = rail ? _geometry.AppRailWidth : -1, HeightRequest = rail ? _geometry.AppRailItemEnvelope : -1, MinimumHeightRequest = rail ? Math.Max(_geometry.AppRailInteractionTarget, _metrics.InteractiveTargetFloor) : _metrics.NavigationRowEnvelope, HorizontalOptions = LayoutOptions.Fill, AutomationId = item.AutomationId ?? $"{_composition!.AutomationPrefix}.shell.destination.{Sanitize(item.Id)}", StrokeShape = new RoundRectangle { CornerRadius = 6 } };
		// Default tap closes any open overlay and raises DestinationInvoked; the dock overflow
		// slot and overflow items replace it.
		container.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => this.InvokeDestination(item.Id, closeOverlays: true)) });
		// Views are appended to the id's list, so every copy of a destination is styled together.
		if (!_selectable.TryGetValue(item.Id, out var collection))
		{
			collection = [];
			_selectable[item.Id] = collection;
		}
		collection.Add((container, icon, label));
		return (container, icon, label);
	}

	private void ForgetSelectable(params Layout[] hosts)
	{
		// Removes each registration whose container is currently a child of any given host.
		// Emptied lists stay in the dictionary and are skipped harmlessly when styling.
		foreach (var items in _selectable.Values)
			items.RemoveAll(view => hosts.Any(host => host.Children.Contains(view.Container)));
	}

	private ImageButton CreateImageButton(string? source, string label, string? automationId)
	{
		// Same centring rule as the menu button: padding is half the gap between target and icon
		// size, never negative.
		var button = new ImageButton { Source = source, BackgroundColor = MauiColors.Transparent, WidthRequest = _metrics.InteractiveTargetFloor, HeightRequest = _metrics.InteractiveTargetFloor, Padding = Math.Max(0, (_metrics.InteractiveTargetFloor - _metrics.IconSize) / 2), Aspect = Aspect.AspectFit, AutomationId = automationId };
		SemanticProperties.SetDescription(button, label);
		return button;
	}

	private void RefreshSelectionChrome()
	{
		if (_composition is null) return;
		foreach (var (id, items) in _selectable)
		{
			// An item counts as active if its id matches either the active destination or the
			// active workspace.
			bool active = string.Equals(id, _activeDestinationId, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(id, _activeWorkspaceId, StringComparison.OrdinalIgnoreCase);
			// Selected icons are looked up only among workspaces and dock items; a view whose id
			// is in neither keeps its current icon.
			var item = _composition.Workspaces.Concat(_composition.DockItems).FirstOrDefault(candidate => string.Equals(candidate.Id, id, StringComparison.OrdinalIgnoreCase));
			foreach (var view in items)
			{
				view.Container.BackgroundColor = active ? _composition.Palette.SelectedBackground : MauiColors.Transparent;
				view.Container.Stroke = active ? _composition.Palette.Accent : MauiColors.Transparent;
				view.Container.StrokeThickness = active ? 1 : 0;
				view.Text.TextColor = active ? _composition.Palette.SelectedForeground : _composition.Palette.Text;
				if (view.Icon is not null && item is not null)
					view.Icon.Source = active && !string.IsNullOrWhiteSpace(item.SelectedIconSource) ? item.SelectedIconSource : item.IconSource;
			}
		}
	}

	private void ApplyLayout(bool force = false)
	{
		if (_composition is null) return;
		// With breakpoints of 1000 and 400, a width of 1200 is wide, 700 is regular and 360 is
		// compact. A width of 0, meaning not yet known, falls back to wide and never compact.
		double width = this.ResolveLayoutWidth();
		bool wide = width >= _composition.WideBreakpoint;
		bool compactDock = !wide && width > 0 && width < _composition.CompactDockBreakpoint;
		if (width <= 0) { wide = true; }
		// Without force, nothing is rebuilt unless the wide or compact mode changed.
		if (!force && wide == _isWide && compactDock == _isCompactDock) return;
		_isWide = wide;
		_isCompactDock = compactDock;
		ContentRow.ColumnDefinitions.Clear();
		if (wide)
		{
			// Wide mode puts rail, sidebar and content in three columns, with the content taking
			// the rest.
			ContentRow.ColumnDefinitions.Add(new ColumnDefinition(_geometry.AppRailWidth));
			ContentRow.ColumnDefinitions.Add(new ColumnDefinition(_geometry.SidebarWidth));
			ContentRow.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			Grid.SetColumn(WorkspaceRail, 0);
			Grid.SetColumn(NavigationSidebar, 1);
			Grid.SetColumn(MainContentHost, 2);
		}
		else
		{
			// Narrow mode stacks everything in one column; the rail and sidebar are hidden below,
			// so only the content shows there.
			ContentRow.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			Grid.SetColumn(WorkspaceRail, 0);
			Grid.SetColumn(NavigationSidebar, 0);
			Grid.SetColumn(MainContentHost, 0);
		}
		WorkspaceRail.WidthRequest = _geometry.AppRailWidth;
		NavigationSidebar.WidthRequest = _geometry.SidebarWidth;
		DrawerCard.WidthRequest = _geometry.DrawerWidth;
		AccountCard.WidthRequest = _geometry.AccountMenuWidth;
		// The dock is the screen width less both insets, capped at the geometry maximum, e.g.
		// width 400 and inset 16 give 368 unless the cap is smaller. It stays unset while the
		// width is unknown.
		BottomDockGrid.WidthRequest = width > 0 ? Math.Min(_geometry.BottomDockMaxWidth, Math.Max(0, width - (_metrics.ContentInset * 2))) : -1;
		WorkspaceRail.IsVisible = wide;
		NavigationSidebar.IsVisible = wide;
		MenuButton.IsVisible = !wide;
		BottomDock.IsVisible = !wide;
		AccountName.IsVisible = wide && !string.IsNullOrWhiteSpace(_composition.Account.DisplayName);
		BrandTitle.FontSize = wide ? 18 : 14;
		// An open drawer is closed on entering wide mode, because the menu button that toggles it
		// is hidden there.
		if (wide) DrawerOverlay.IsVisible = false;
		// The dock is rebuilt because its slot count depends on the compact flag just stored.
		this.BuildBottomDock();
		this.RefreshSelectionChrome();
	}

	private double ResolveLayoutWidth()
	{
		// Tries the page's window, then the page itself, then the application's first window; 0
		// means no width is known yet.
		if (Window?.Width > 0) return Window.Width;
		if (Width > 0) return Width;
		return Application.Current?.Windows.FirstOrDefault()?.Width ?? 0;
	}

	private void InvokeDestination(string id, bool closeOverlays)
	{
		// Overlays close first so the drawer or overflow panel does not stay open over the new
		// destination.
		if (closeOverlays) this.CloseOverlays();
		DestinationInvoked?.Invoke(this, new AdaptiveShellInvokedEventArgs(id));
	}

	private void ToggleGroup(string id)
	{
		// HashSet.Add returns false when the id is already present, so that case removes it
		// instead, giving a toggle.
		if (!_collapsedGroups.Add(id)) _collapsedGroups.Remove(id);
		this.RebuildNavigation();
		this.RefreshSelectionChrome();
	}

	private void OpenOverflow(IReadOnlyList<AdaptiveShellItem> additional)
	{
		// Overflow is rebuilt on each open with the dock's hidden items and then restyled so the
		// active item is marked.
		this.BuildOverflowItems(additional);
		this.RefreshSelectionChrome();
		OverflowOverlay.IsVisible = true;
	}

	private void CloseOverlays()
	{
		DrawerOverlay.IsVisible = false;
		AccountOverlay.IsVisible = false;
		OverflowOverlay.IsVisible = false;
	}

	private void OnMenuClicked(object? sender, EventArgs e)
	{
		// The drawer toggles only in narrow layouts; in wide mode the menu button is hidden and
		// the sidebar is shown.
		if (!_isWide) DrawerOverlay.IsVisible = !DrawerOverlay.IsVisible;
	}

	private void OnAccountClicked(object? sender, EventArgs e) => AccountOverlay.IsVisible = !AccountOverlay.IsVisible;

	private void OnDrawerScrimTapped(object? sender, TappedEventArgs e) => DrawerOverlay.IsVisible = false;

	private void OnAccountScrimTapped(object? sender, TappedEventArgs e) => AccountOverlay.IsVisible = false;

	private void OnOverflowScrimTapped(object? sender, TappedEventArgs e) => OverflowOverlay.IsVisible = false;

	private void OnSizeChanged(object? sender, EventArgs e) => this.ApplyLayout();

	/// <summary>
	/// Window resizes always force a relayout, unlike page resizes, which relayout only on a mode
	/// change.
	/// </summary>
	private void OnWindowSizeChanged(object? sender, EventArgs e) => this.ApplyLayout(force: true);

	/// <summary>
	/// Turns ':', '.' and '_' into '-', e.g. "nav:home.main_view" becomes "nav-home-main-view", so
	/// ids do not add dots to the dot-separated automation ids.
	/// </summary>
	private static string Sanitize(string value) => value.Replace(':', '-').Replace('.', '-').Replace('_', '-');
}
