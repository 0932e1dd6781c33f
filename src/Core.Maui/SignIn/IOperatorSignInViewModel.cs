using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Core.Maui.SignIn;

public interface IOperatorSignInViewModel : INotifyPropertyChanged
{
    event EventHandler SignInSucceeded;

    // === Identifier-first progressive validation ===
    // The first action is Continue, not Sign In. The page presents one
    // identifier-first activation; a password field or a one-time-code
    // verification step is a later, explicit follow-on disclosure.

    // What the operator typed into the single sign-in field. This is an
    // identifier, not necessarily a username.
    string Identifier { get; set; }

    string Password { get; set; }

    // Only meaningful once a flow has issued a one-time code; unused by
    // default.
    public string VerificationCode
    {
        get => string.Empty;
        set { }
    }

    string IdentifierError { get; }

    string SignInError { get; }

    string ResetStatus { get; }

    bool HasIdentifierError { get; }

    bool HasSignInError { get; }

    // True only while the identifier step is current.
    bool IsIdentifierStep { get; }

    bool IsPasswordStep { get; }

    // True only while the one-time-code verification step is current.
    public bool IsOneTimeCodeStep => false;

    // True only while a product-specific optional sign-in step owns the body.
    public bool IsProductSpecificStep => false;

    // Ordered, safe-for-UI identity of the page's body/phase. This is
    // client-local transition state only.
    public string CurrentStepKey => IsProductSpecificStep
        ? "product-specific"
        : IsOneTimeCodeStep
            ? "one-time-code"
            : IsPasswordStep ? "password" : "identifier";

    bool IsBusy { get; }

    // The identifier-first activation the page presents.
    bool CanContinue { get; }

    // Development-launcher affordance for a local proof account.
    bool ShowLocalProofCredentials { get; }

    string LocalProofTitle { get; }

    string LocalProofSummary { get; }

    string UseLocalProofLabel { get; }

    string EyebrowText { get; }
    string SignInTitle { get; }
    string LeadText { get; }
    string IdentifierLabel { get; }
    string IdentifierPlaceholder { get; }
    string ContinueLabel { get; }
    string AccountLabel { get; }
    string ChangeAccountLabel { get; }
    string PasswordLabel { get; }
    string SignInLabel { get; }
    string ForgotPasswordLabel { get; }

    string? DevelopmentOneTimeCode => null;

    bool HasDevelopmentOneTimeCode => !string.IsNullOrWhiteSpace(DevelopmentOneTimeCode);

    View? ProductSpecificStepContent => null;

    public bool ShowRememberMe => false;

    public bool RememberMe
    {
        get => false;
        set { }
    }

    public string RememberMeLabel => string.Empty;

    public string OneTimeCodeTitle => string.Empty;

    public string OneTimeCodeInstruction => string.Empty;

    public string VerificationCodeLabel => string.Empty;

    public string VerificationCodePlaceholder => string.Empty;

    public string VerifyAndSignInLabel => string.Empty;

    public string ResendCodeLabel => string.Empty;

    public string DevelopmentOneTimeCodeDisplayText => string.Empty;

    public ICommand? VerifyOneTimeCodeCommand => null;

    public ICommand? ResendOneTimeCodeCommand => null;

    void RestoreDraftIdentifier();

    void ValidateIdentifierOnBlur();

    // Loads the sign-in configuration and the local preferences. Safe to
    // call from a page lifecycle hook.
    Task LoadAsync();

    // === Sign-in-only display/personalization preferences ===
    // These controls change the page's display mode, text size, density,
    // and preferred-language treatment.

    string DisplayModeTitle { get; }
    string DisplayModeSectionLabel { get; }
    string AutoDisplayModeLabel { get; }
    string LightLabel { get; }
    string DarkLabel { get; }
    string TextSizeLabel { get; }
    string AutoTextSizeLabel { get; }
    string SmallTextLabel { get; }
    string DefaultTextLabel { get; }
    string LargeTextLabel { get; }
    string ExtraLargeTextLabel { get; }
    // Density preference: Auto, Compact, Standard, or Comfortable.
    string DensityLabel { get; }
    string AutoDensityLabel { get; }
    string CompactDensityLabel { get; }
    string StandardDensityLabel { get; }
    string ComfortableDensityLabel { get; }
    string LanguageTitle { get; }
    string AutoLanguageLabel { get; }
    string CurrentLanguageDisplayLabel { get; }
    string EnglishLanguageLabel { get; }
    string SpanishLanguageLabel { get; }
    string FrenchLanguageLabel { get; }
    string DisplayModeAutoIndicator { get; }
    string DisplayModeLightIndicator { get; }
    string DisplayModeDarkIndicator { get; }
    string TextSizeSystemIndicator { get; }
    string TextSizeSmallIndicator { get; }
    string TextSizeDefaultIndicator { get; }
    string TextSizeLargeIndicator { get; }
    string TextSizeExtraLargeIndicator { get; }
    string DensitySystemIndicator { get; }
    string DensityCompactIndicator { get; }
    string DensityStandardIndicator { get; }
    string DensityComfortableIndicator { get; }
    string LanguageSystemIndicator { get; }
    string LanguageEnglishIndicator { get; }
    string LanguageSpanishIndicator { get; }
    string LanguageFrenchIndicator { get; }

    string TermsOfUseLabel { get; }
    string PrivacyPolicyLabel { get; }
    string CopyrightText { get; }

    bool IsDisplayModeDialogOpen { get; }
    bool IsLanguageDialogOpen { get; }

    ICommand ContinueCommand { get; }
    ICommand SignInCommand { get; }
    ICommand ChangeIdentifierCommand { get; }
    ICommand ForgotPasswordCommand { get; }
    ICommand OpenDisplayModeDialogCommand { get; }
    ICommand OpenLanguageDialogCommand { get; }
    ICommand ClosePreferenceDialogsCommand { get; }
    ICommand SelectDisplayModeCommand { get; }
    ICommand SelectTextSizeCommand { get; }
    ICommand SelectDensityCommand { get; }
    ICommand SelectLanguageCommand { get; }
    ICommand UseLocalProofCommand { get; }
    ICommand OpenPrivacyPolicyCommand { get; }
    ICommand OpenTermsOfUseCommand { get; }
}
