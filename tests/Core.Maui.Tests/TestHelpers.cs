/*
 * Helpers for walking a page's visual tree depth-first and finding elements by automation id or
 * text. They also check whether an element is effectively visible, fire taps, poll for a condition
 * and locate files relative to the repository. Test parallelisation is turned off for the whole
 * assembly.
 */
using System.Runtime.CompilerServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Maui.Tests;

/// <summary>Walks the pages' visual trees and stands in for a person's taps.</summary>
internal static class TestHelpers
{
    /// <summary>
    /// Each child comes before its own descendants, giving a pre-order walk. Children that are not
    /// VisualElements are skipped along with their subtrees.
    /// </summary>
    public static IEnumerable<VisualElement> Descendants(IVisualTreeElement root) =>
        root.GetVisualChildren().OfType<VisualElement>().SelectMany(child => Descendants(child).Prepend(child));

    /// <summary>
    /// Single throws if no element of type T, or more than one, has the id.
    /// </summary>
    public static T ById<T>(IVisualTreeElement root, string automationId) where T : VisualElement =>
        Descendants(root).OfType<T>().Single(element => element.AutomationId == automationId);

    /// <summary>
    /// Labels are matched on their text and any other element is read as a Button. First throws
    /// when nothing matches.
    /// </summary>
    public static T ByText<T>(IVisualTreeElement root, string text) where T : VisualElement =>
        Descendants(root).OfType<T>().First(element => element is Label label ? label.Text == text : ((Button)(object)element).Text == text);

    /// <summary>Whether the element and all its ancestors are visible.</summary>
    public static bool Shown(Element element) =>
        element is not VisualElement { IsVisible: false } && (element.Parent is null || Shown(element.Parent));

    public static void Tap(View view)
    {
        // Copying to a list lets a tap handler change the recognisers without breaking the loop.
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            tap.SendTapped(view);
    }

    public static async Task WaitUntil(Func<bool> condition)
    {
        // Polls every 10 ms for up to 500 tries, about five seconds, before failing.
        for (var tries = 0; !condition(); tries++)
        {
            Assert.True(tries < 500, "timed out");
            await Task.Delay(10);
        }
    }

    /// <summary>
    /// CallerFilePath supplies this source file's path, so relative is resolved from two
    /// directories above that file's folder.
    /// </summary>
    public static string RepoFile(string relative, [CallerFilePath] string here = "") =>
        Path.Combine(Path.GetDirectoryName(here)!, "../..", relative);
}
