using System.Threading.Tasks;
using System.Windows.Controls;
using Garvora.Auth.Screens;
using Garvora.Auth.UI;
using Garvora.UI.Localization;

namespace WeldeFen.Screens;

/// <summary>
/// Hosts the staff sign-in flow and hands over to the caller once sign-in completes.
/// </summary>
public sealed class SignInHost : UserControl
{
    public SignInHost(Garvora.Auth.AuthServices auth, System.Func<Task> onSignedIn)
    {
        // The sign-in backend is set up for the Windows platform.
        var backend = new AuthServicesSignInBackend(auth, "windows", null);
        var flow = new SignInFlow(backend, SignInOptions.Staff)
        {
            Language = GarvoraLanguage.Current,
        };

        // A completed sign-in hands over to the host.
        flow.SignedIn += async _ => await onSignedIn();

        // Exposed so the host can reach the running flow.
        Flow = flow;
        Content = new SignInView(flow, "Garvora Team");
    }

    public SignInFlow Flow { get; }
}
