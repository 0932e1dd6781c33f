/*
 * Keeps the example's text size and density in memory for the session. Select overwrites only the
 * arguments that are non-null, then raises PreferencesChanged even when nothing changed.
 */
using Core.Maui.SignIn;

namespace Core.Maui.Example;

/// <summary>The example product's display preferences, kept for the session.</summary>
public sealed class ExampleDisplayPreferences : IOperatorSignInDisplayPreferences
{
    public string TextSize { get; private set; } = "system";

    public string Density { get; private set; } = "system";

    public event EventHandler? PreferencesChanged;

    public void Select(string? textSize = null, string? density = null)
    {
        TextSize = textSize ?? TextSize;
        Density = density ?? Density;
        PreferencesChanged?.Invoke(this, EventArgs.Empty);
    }
}
