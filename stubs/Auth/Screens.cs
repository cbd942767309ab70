// Stand-in for Garvora.Auth.Screens: the sign-in flow. Plain stand-in for the sign-in service: a
// non-empty email with a non-empty password signs in (see SessionManager); a social-login callback
// is refused.
using Garvora.Auth.Session;

namespace Garvora.Auth.Screens;

/// <summary>Which sign-in the screen offers.</summary>
public sealed class SignInOptions
{
    /// <summary>Staff sign-in: email and password.</summary>
    public static SignInOptions Staff { get; } = new();
}

/// <summary>Signs in through the app's <see cref="AuthServices"/>.</summary>
public sealed class AuthServicesSignInBackend(AuthServices auth, string platform, string? socialScheme)
{
    internal AuthServices Auth => auth;
    internal string Platform => platform;
    internal string? SocialScheme => socialScheme;
}

public sealed class SignInFlow(AuthServicesSignInBackend backend, SignInOptions options)
{
    public SignInOptions Options => options;

    public string Language { get; set; } = "en";

    /// <summary>The last failure's text; null after a success.</summary>
    public string? Error { get; private set; }

    public bool Busy { get; private set; }

    /// <summary>Raised with the new sign-in after a success.</summary>
    public event Func<KeptSignIn, Task>? SignedIn;

    /// <summary>Raised whenever Busy or Error change.</summary>
    public event Action? Changed;

    public async Task<bool> SignInAsync(string email, string password)
    {
        if (Busy) return false;
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
        {
            Fail("Enter your email and password.");
            return false;
        }
        Busy = true;
        Error = null;
        Changed?.Invoke();
        try
        {
            var kept = backend.Auth.Sessions.SignIn(email, password);
            if (SignedIn is { } signedIn) await signedIn(kept);
            return true;
        }
        finally
        {
            Busy = false;
            Changed?.Invoke();
        }
    }

    /// <summary>A social-login callback: the stand-in has no social sign-in and refuses it.</summary>
    public Task CompleteSocialAsync(string callback)
    {
        Fail("Social sign-in is not available here.");
        return Task.CompletedTask;
    }

    private void Fail(string text)
    {
        Error = text;
        Changed?.Invoke();
    }
}
