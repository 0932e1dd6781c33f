/*
 * Drives a two-step sign-in form whose state lives in a few private fields. Nearly every bound
 * property is computed from those fields. Each change goes through Update, which raises one
 * PropertyChanged with a null name so bindings re-read everything. The commands built in the
 * constructor mutate those fields, except text size and density, which are written to and read
 * from the shared ExampleDisplayPreferences object; its change event also triggers a refresh.
 * Continue validates the identifier and moves to the password step. SignIn checks the password,
 * raises SignInSucceeded and resets to the identifier step.
 */
using System.ComponentModel;
using System.Windows.Input;
using Core.Maui.SignIn;

namespace Core.Maui.Example;

/// <summary>
/// The example product's sign-in view model: identifier, then password. An empty field gives its
/// error, a filled password signs in, and the preference dialogs select and mark their option.
/// </summary>
public sealed class ExampleSignInViewModel : IOperatorSignInViewModel
{
    /// <summary>
    /// The same instance is also handed to OperatorSignInPage in Program.cs. Text-size and density
    /// selections are stored there rather than here, and the indicator properties read them back.
    /// </summary>
    private readonly ExampleDisplayPreferences _preferences;
    private string _identifier = string.Empty;
    private string _password = string.Empty;
    /// <summary>
    /// Copy of the identifier taken each time it is validated on blur; RestoreDraftIdentifier puts
    /// it back only when the field has been emptied.
    /// </summary>
    private string _draftIdentifier = string.Empty;
    /// <summary>
    /// Either "identifier" or "password"; IsIdentifierStep and IsPasswordStep compare against these
    /// exact strings, so any other value makes both false.
    /// </summary>
    private string _step = "identifier";
    /// <summary>
    /// Display mode and language are kept only in this view model, unlike text size and density;
    /// "system" is the starting value each group's indicator marks.
    /// </summary>
    private string _displayMode = "system";
    private string _language = "system";
    /// <summary>
    /// Which preference dialog is open: "display", "language" or null for none, so at most one is
    /// open at a time.
    /// </summary>
    private string? _dialog;
    private bool _rememberMe;

    public ExampleSignInViewModel(ExampleDisplayPreferences preferences)
    {
        _preferences = preferences;
        ContinueCommand = Do(_ => Continue());
        SignInCommand = Do(_ => SignIn());
        // Going back to the identifier step clears the password but keeps the identifier.
        ChangeIdentifierCommand = Do(_ => Update(() => { _step = "identifier"; _password = string.Empty; }));
        // Only sets a status message built from the current identifier, which is not validated
        // first.
        ForgotPasswordCommand = Do(_ => Update(() => ResetStatus = $"A reset link was sent to {_identifier}."));
        OpenDisplayModeDialogCommand = Do(_ => Update(() => _dialog = "display"));
        OpenLanguageDialogCommand = Do(_ => Update(() => _dialog = "language"));
        ClosePreferenceDialogsCommand = Do(_ => Update(() => _dialog = null));
        // The command parameter must be a string, or the cast throws InvalidCastException; a null
        // parameter stores null, which then matches no indicator.
        SelectDisplayModeCommand = Do(mode => Update(() => _displayMode = (string)mode!));
        // Text size and density skip Update because the preferences object raises
        // PreferencesChanged, and the handler attached at the end of the constructor does the
        // refresh.
        SelectTextSizeCommand = Do(size => _preferences.Select(textSize: (string)size!));
        SelectDensityCommand = Do(density => _preferences.Select(density: (string)density!));
        SelectLanguageCommand = Do(language => Update(() => _language = (string)language!));
        // Fills in the local proof account and jumps straight to the password step without running
        // identifier validation, so any IdentifierError already shown is left as it was.
        UseLocalProofCommand = Do(_ => Update(() => (_identifier, _step) = ("operator@example.test", "password")));
        OpenPrivacyPolicyCommand = Do(_ => Update(() => Notice = "Privacy policy: example.test/privacy"));
        OpenTermsOfUseCommand = Do(_ => Update(() => Notice = "Terms of use: example.test/terms"));
        // The empty change still raises PropertyChanged, so the text-size and density indicators
        // recompute after any Select call.
        _preferences.PreferencesChanged += (_, _) => Update(() => { });
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public event EventHandler? SignInSucceeded;

    /// <summary>
    /// Null becomes an empty string, so the Length checks elsewhere never see null; setting does
    /// not validate, which waits for blur or Continue.
    /// </summary>
    public string Identifier { get => _identifier; set => Update(() => _identifier = value ?? string.Empty); }
    public string Password { get => _password; set => Update(() => _password = value ?? string.Empty); }
    public bool RememberMe { get => _rememberMe; set => Update(() => _rememberMe = value); }
    public string IdentifierError { get; private set; } = string.Empty;
    public string SignInError { get; private set; } = string.Empty;
    public string ResetStatus { get; private set; } = string.Empty;
    public string? Notice { get; private set; }
    public bool HasIdentifierError => IdentifierError.Length > 0;
    public bool HasSignInError => SignInError.Length > 0;
    public bool IsIdentifierStep => _step == "identifier";
    public bool IsPasswordStep => _step == "password";
    public bool IsBusy { get; private set; }
    /// <summary>
    /// IsBusy is true only between the two Updates inside SignIn, so CanContinue is false only
    /// while SignInSucceeded handlers run.
    /// </summary>
    public bool CanContinue => !IsBusy;
    public bool ShowLocalProofCredentials => IsIdentifierStep;
    public bool ShowRememberMe => true;
    public string LocalProofTitle => "Local proof account";
    public string LocalProofSummary => "operator@example.test signs in on this machine.";
    public string UseLocalProofLabel => "Use local proof";
    public string EyebrowText => "EXAMPLE OPS";
    public string SignInTitle => "Sign in";
    /// <summary>
    /// Once either footer link has been opened, its notice replaces the lead text; nothing in this
    /// class sets Notice back to null.
    /// </summary>
    public string LeadText => Notice ?? "Use your work account.";
    public string IdentifierLabel => "Email";
    public string IdentifierPlaceholder => "name@example.test";
    public string ContinueLabel => "Continue";
    public string AccountLabel => "Account";
    public string ChangeAccountLabel => "Change account";
    public string PasswordLabel => "Password";
    public string SignInLabel => "Sign in";
    public string ForgotPasswordLabel => "Forgot password?";
    public string RememberMeLabel => "Remember me";
    public string DisplayModeTitle => "Display";
    public string DisplayModeSectionLabel => "Mode";
    public string AutoDisplayModeLabel => "Auto";
    public string LightLabel => "Light";
    public string DarkLabel => "Dark";
    public string TextSizeLabel => "Text size";
    public string AutoTextSizeLabel => "System text size";
    public string SmallTextLabel => "Small";
    public string DefaultTextLabel => "Default";
    public string LargeTextLabel => "Large";
    public string ExtraLargeTextLabel => "Extra large";
    public string DensityLabel => "Density";
    public string AutoDensityLabel => "System density";
    public string CompactDensityLabel => "Compact";
    public string StandardDensityLabel => "Standard";
    public string ComfortableDensityLabel => "Comfortable";
    public string LanguageTitle => "Language";
    public string AutoLanguageLabel => "System language";
    /// <summary>
    /// For example, after "fr" is selected this shows "FR"; the "system" default shows the word
    /// Language instead.
    /// </summary>
    public string CurrentLanguageDisplayLabel => _language == "system" ? "Language" : _language.ToUpperInvariant();
    public string EnglishLanguageLabel => "English";
    public string SpanishLanguageLabel => "Español";
    public string FrenchLanguageLabel => "Français";
    /// <summary>
    /// Each indicator is "✓" only for the option equal to its current value, so while the value is
    /// one of the listed strings exactly one option per group is marked.
    /// </summary>
    public string DisplayModeAutoIndicator => Mark(_displayMode, "system");
    public string DisplayModeLightIndicator => Mark(_displayMode, "light");
    public string DisplayModeDarkIndicator => Mark(_displayMode, "dark");
    public string TextSizeSystemIndicator => Mark(_preferences.TextSize, "system");
    public string TextSizeSmallIndicator => Mark(_preferences.TextSize, "small");
    public string TextSizeDefaultIndicator => Mark(_preferences.TextSize, "default");
    public string TextSizeLargeIndicator => Mark(_preferences.TextSize, "large");
    public string TextSizeExtraLargeIndicator => Mark(_preferences.TextSize, "extra-large");
    public string DensitySystemIndicator => Mark(_preferences.Density, "system");
    public string DensityCompactIndicator => Mark(_preferences.Density, "compact");
    public string DensityStandardIndicator => Mark(_preferences.Density, "standard");
    public string DensityComfortableIndicator => Mark(_preferences.Density, "comfortable");
    public string LanguageSystemIndicator => Mark(_language, "system");
    public string LanguageEnglishIndicator => Mark(_language, "en");
    public string LanguageSpanishIndicator => Mark(_language, "es");
    public string LanguageFrenchIndicator => Mark(_language, "fr");
    public string TermsOfUseLabel => "Terms of use";
    public string PrivacyPolicyLabel => "Privacy";
    /// <summary>
    /// Empty until LoadAsync runs.
    /// </summary>
    public string CopyrightText { get; private set; } = string.Empty;
    public bool IsDisplayModeDialogOpen => _dialog == "display";
    public bool IsLanguageDialogOpen => _dialog == "language";

    public ICommand ContinueCommand { get; }
    public ICommand SignInCommand { get; }
    public ICommand ChangeIdentifierCommand { get; }
    public ICommand ForgotPasswordCommand { get; }
    public ICommand OpenDisplayModeDialogCommand { get; }
    public ICommand OpenLanguageDialogCommand { get; }
    public ICommand ClosePreferenceDialogsCommand { get; }
    public ICommand SelectDisplayModeCommand { get; }
    public ICommand SelectTextSizeCommand { get; }
    public ICommand SelectDensityCommand { get; }
    public ICommand SelectLanguageCommand { get; }
    public ICommand UseLocalProofCommand { get; }
    public ICommand OpenPrivacyPolicyCommand { get; }
    public ICommand OpenTermsOfUseCommand { get; }

    /// <summary>
    /// Only refills an empty field, so text typed since is never overwritten; it goes through the
    /// Identifier setter and so raises a refresh.
    /// </summary>
    public void RestoreDraftIdentifier()
    {
        if (_identifier.Length == 0)
            Identifier = _draftIdentifier;
    }

    /// <summary>
    /// Runs as one Update. The draft is saved even when empty. The error is judged on the trimmed
    /// text, so "  " counts as empty while the stored identifier keeps its spaces.
    /// </summary>
    public void ValidateIdentifierOnBlur() => Update(() =>
    {
        _draftIdentifier = _identifier;
        IdentifierError = _identifier.Trim().Length == 0 ? "Enter your email." : string.Empty;
    });

    /// <summary>
    /// Completes synchronously; the year is read from the local clock when this is called and is
    /// not updated afterwards.
    /// </summary>
    public Task LoadAsync()
    {
        Update(() => CopyrightText = $"© {DateTime.Now.Year} Example Ops");
        return Task.CompletedTask;
    }

    private void Continue()
    {
        // Validation runs first so that HasIdentifierError reflects the current text; the step
        // advances only when it finds no error.
        ValidateIdentifierOnBlur();
        if (!HasIdentifierError)
            Update(() => _step = "password");
    }

    private void SignIn()
    {
        // Any non-empty password passes; it is not compared against anything here.
        Update(() => SignInError = _password.Length == 0 ? "Enter your password." : string.Empty);
        if (HasSignInError)
            return;
        // IsBusy is raised before the event and lowered after it, with a refresh on each side. If
        // a handler throws, the last Update never runs, so IsBusy stays true and the password is
        // kept.
        Update(() => IsBusy = true);
        SignInSucceeded?.Invoke(this, EventArgs.Empty);
        // Success returns the form to the identifier step with the password cleared; the
        // identifier and RememberMe are kept.
        Update(() => (IsBusy, _password, _step) = (false, string.Empty, "identifier"));
    }

    private static string Mark(string current, string option) => current == option ? "✓" : string.Empty;

    /// <summary>
    /// Each command is a Command built from an action alone, with no can-execute check, so IsBusy
    /// and the current step do not disable any of them.
    /// </summary>
    private static Command Do(Action<object?> execute) => new(execute);

    // Every bound value derives from the fields, so one change refreshes them all.
    private void Update(Action change)
    {
        // The change runs before the notification so listeners read the new values; the null
        // property name asks bindings to re-read all properties.
        change();
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }
}
