/*
 * Hosts the auth library's staff sign-in flow in a WPF control. The constructor builds the flow
 * over the given auth services with the "windows" argument and the current language, shows it in a
 * SignInView, and awaits the supplied callback whenever the flow raises SignedIn.
 */
using System.Windows.Controls;
using Garvora.Auth;
using Garvora.Auth.UI;
using Garvora.UI.Controls;
using Garvora.UI.Localization;

namespace WeldeFen.Screens;

/// <summary>
/// Thin WPF wrapper around <see cref="Garvora.Auth.Screens.SignInFlow"/>.
/// </summary>
public sealed class SignInHost : UserControl
{
    public Garvora.Auth.Screens.SignInFlow Flow { get; }

    public SignInHost(AuthServices auth, Func<Task> onSignedIn)
    {
        Flow = new Garvora.Auth.Screens.SignInFlow(
            new Garvora.Auth.Screens.AuthServicesSignInBackend(auth, "windows", null),
            Garvora.Auth.Screens.SignInOptions.Staff) { Language = GarvoraLanguage.Current };
        Flow.SignedIn += async _ => await onSignedIn();
        Content = new SignInView(Flow, "Garvora Team");
    }
}
