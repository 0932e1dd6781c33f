/*
 * Runs the example UI in a console host and drives it from text commands. Pages are wired together
 * through events that swap window.Page. Each input line is parsed as tap, type or width and acts
 * on the window's current page. RunPending then drains the work that async handlers posted to the
 * custom synchronization context, and the page is printed again. Finding, tapping and printing
 * walk only visible elements, so nothing inside a hidden element can be matched.
 */
using Core.Maui.Example;
using Core.Maui.Resources.Themes.Generated;
using Core.Maui.ShellAdapters;
using Core.Maui.SignIn;
using Core.Maui.StartupConnection;

// A product's start: the application with the token dictionaries, the startup check, then sign-in
// as the startup gate, then the shell. Standard input stands in for the window and the person.
var apiBaseAddress = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");
// The Application must exist before any Window, because Window registers itself with
// Application.Current. Merged dictionaries are searched last merged first, so on a duplicate key
// Radius wins over Motion and Elevation.
var app = new Application();
app.Resources.MergedDictionaries.Add(new Elevation());
app.Resources.MergedDictionaries.Add(new Motion());
app.Resources.MergedDictionaries.Add(new Radius());

var brand = Color.Parse("#0B5FFF");
// The same probe serves both the first check below and the startup page's later checks.
var probe = new TcpStartupProbe(apiBaseAddress);
var startup = new StartupConnectionPage(probe, new StartupConnectionPageOptions(
    "example.startup",
    brand,
    status => status == StartupConnectionStatus.Reachable
        ? new("Connected", "Example Ops is reachable.", "Continue", "Checking…", "", "Diagnostics")
        : new("Can't reach Example Ops", "Check your network connection, then try again.", "Try again", "Checking…", "If this keeps happening, contact your supervisor.", "Diagnostics"),
    new StartupConnectionDiagnostics("1.0.0", "1", "Example", apiBaseAddress.Host),
    BrandMark: "EX"));

var preferences = new ExampleDisplayPreferences();
var signIn = new OperatorSignInPage(new ExampleSignInViewModel(preferences), preferences, new OperatorSignInSurfaceOptions(
    "example.sign-in", "EX", "Example Org", "Example Ops", "FIELD OPERATIONS", "Every job, on time.", "Dispatch, routes and timesheets in one place.",
    brand, Color.Parse("#0B3FA8"), Color.Parse("#0B5FFF"), Color.Parse("#3D7BFF"), Color.Parse("#0B3FA8"),
    IdentifierKeyboard: Keyboard.Email));
signIn.ConfigureAsStartupGate();

var shell = new AdaptiveShellPage();
var composition = ExampleShell.Composition(AdaptiveShellComposition.DefaultProfileId);
shell.ApplyComposition(composition);

// Blocks on the first probe before any synchronization context is installed, so the await inside
// CheckAsync resumes on the thread pool rather than waiting for the console loop. When the host
// does not answer, this takes up to the probe's three-second timeout.
var first = probe.CheckAsync().GetAwaiter().GetResult();
startup.ApplyResult(first);
// Opens on sign-in when the API answered and on the startup page otherwise; the 1280 by 800 size
// is passed on to whichever page the window shows.
var window = new Window(first.IsReachable ? signIn : startup) { Width = 1280, Height = 800 };
startup.ConnectionRestored += (_, _) => window.Page = signIn;
signIn.SignInSucceeded += (_, _) => window.Page = shell;
shell.DestinationInvoked += (_, e) =>
{
    // Workspace ids and other destination ids go to different arguments of SetActive. For example
    // "reports" activates that workspace, while "jobs" is passed as a destination.
    if (composition.Workspaces.Any(workspace => workspace.Id == e.Id))
        shell.SetActive(e.Id, null);
    else
        shell.SetActive(null, e.Id);
    // Every destination replaces the main content with a label naming its id.
    shell.SetMainContent(new Label { Text = $"Destination: {e.Id}", AutomationId = "example.destination" });
};
// Passes a null badge for whichever header command was tapped.
shell.CommandInvoked += (_, e) => shell.UpdateCommandBadge(e.Id, null);
shell.AccountActionInvoked += (_, e) =>
{
    // Only sign-out reacts, and it puts back the same sign-in page and view model instance used
    // before.
    if (e.Id == "sign-out")
        window.Page = signIn;
};

// Installed only after the pages are wired and the first probe is done. From here on,
// continuations of awaits started by handlers in the loop are posted to this context and run by
// RunPending.
var context = new ConsoleSynchronizationContext();
SynchronizationContext.SetSynchronizationContext(context);
Print(window.Page!);
while (Console.ReadLine() is { } line)
{
    // Splits into at most three parts so the text of a type command keeps its spaces, for example
    // "type email a b" gives ["type", "email", "a b"].
    var parts = line.Trim().Split(' ', 3);
    var page = window.Page!;
    switch (parts)
    {
        case ["tap", .. var rest]:
            // A tap target may contain spaces, such as a button's visible text, so the rest is
            // joined back together before searching.
            Tap(Find(page, string.Join(' ', rest)));
            break;
        // Matches only when the id finds a visible Entry; otherwise the line falls to the default
        // branch. Missing text sets an empty string, and Unfocus follows as if a person left the
        // field.
        case ["type", var id, .. var text] when Find(page, id) is Entry entry:
            entry.Text = text.FirstOrDefault() ?? string.Empty;
            entry.Unfocus();
            break;
        case ["width", var width] when double.TryParse(width, out var value):
            window.Width = value;
            break;
        default:
            Console.WriteLine($"? {line}");
            break;
    }
    // Drains the queued continuations before printing, so the printout shows the state after any
    // async work this line started.
    context.RunPending();
    Console.WriteLine("--");
    Print(window.Page!);
}

// A hidden element hides its whole subtree; a parent is yielded before its children, giving
// depth-first tree order.
static IEnumerable<VisualElement> Visible(IVisualTreeElement element)
{
    if (element is VisualElement { IsVisible: false })
        yield break;
    if (element is VisualElement visual)
        yield return visual;
    foreach (var child in element.GetVisualChildren().SelectMany(Visible))
        yield return child;
}

// Password entries print one bullet per character, for example "abc" prints as "•••"; types not
// listed print no text.
static string? TextOf(VisualElement element) => element switch
{
    Label label => label.Text,
    Button button => button.Text,
    Entry { IsPassword: true } entry => new string('•', entry.Text?.Length ?? 0),
    Entry entry => entry.Text,
    CheckBox box => box.IsChecked ? "checked" : "unchecked",
    _ => null,
};

// Overlays stand later in the tree and on top, so the last match is the one a person sees.
static VisualElement? Find(Page page, string idOrText) =>
    Visible(page).LastOrDefault(element => element.AutomationId == idOrText || TextOf(element) == idOrText);

// Buttons are clicked directly, and a layout containing Buttons clicks its last one. Anything else
// climbs the parent chain to the first view with tap recognizers and fires all of that view's
// recognizers.
static void Tap(VisualElement? element)
{
    switch (element)
    {
        case Button button:
            button.SendClicked();
            return;
        case ImageButton imageButton:
            imageButton.SendClicked();
            return;
        case Layout layout when layout.Children.OfType<Button>().LastOrDefault() is { } cover:
            cover.SendClicked();
            return;
    }
    for (var current = element as Element; current is not null; current = current.Parent)
    {
        if (current is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is [_, ..] taps)
        {
            taps.ForEach(tap => tap.SendTapped(view));
            return;
        }
    }
    Console.WriteLine("? nothing to tap there");
}

// Lists only elements that have an AutomationId or some text, one line each as id, type name and
// text, with "-" for a missing id.
static void Print(Page page)
{
    foreach (var element in Visible(page).Where(e => e.AutomationId is not null || !string.IsNullOrEmpty(TextOf(e))))
        Console.WriteLine($"{element.AutomationId ?? "-"} | {element.GetType().Name} | {TextOf(element)}");
}

/// <summary>The example's one UI thread: runs what async handlers post back until none is pending.</summary>
internal sealed class ConsoleSynchronizationContext : SynchronizationContext
{
    /// <summary>
    /// Unbounded queue of posted callbacks, so Add never blocks; RunPending takes from it on the
    /// console thread.
    /// </summary>
    private readonly System.Collections.Concurrent.BlockingCollection<Action> _queue = new();
    private int _pending;

    /// <summary>
    /// Post only queues; callbacks run later inside RunPending, on the loop thread, in the order
    /// posted.
    /// </summary>
    public override void Post(SendOrPostCallback callback, object? state) => _queue.Add(() => callback(state));

    /// <summary>
    /// Counts operations in flight, such as running async void methods, so RunPending keeps waiting
    /// for them even while the queue is empty.
    /// </summary>
    public override void OperationStarted() => Interlocked.Increment(ref _pending);

    public override void OperationCompleted()
    {
        Interlocked.Decrement(ref _pending);
        // The empty action wakes a TryTake that is waiting, so RunPending rechecks the count at
        // once instead of after its 100 ms timeout.
        _queue.Add(() => { });
    }

    public void RunPending()
    {
        // Returns only when no operation is in flight and the queue is empty; an operation that
        // has not completed keeps this loop polling every 100 ms.
        while (Volatile.Read(ref _pending) > 0 || _queue.Count > 0)
            if (_queue.TryTake(out var action, 100))
                action();
    }
}
