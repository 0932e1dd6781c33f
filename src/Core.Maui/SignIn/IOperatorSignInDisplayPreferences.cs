namespace Core.Maui.SignIn;

/// <summary>
/// Product-owned display preferences of the sign-in surface. TextSize is
/// "system", "small", "default", "large" or "extra-large"; Density is
/// "system", "compact", "standard" or "comfortable".
/// </summary>
public interface IOperatorSignInDisplayPreferences
{
    string TextSize { get; }

    string Density { get; }

    event EventHandler PreferencesChanged;
}
