// Stand-in for Garvora.Auth.UI: the sign-in screen over SignInFlow (email, password, a sign-in
// button and the flow's error) and the user-facing text of a failure. The view is a small real WPF
// control; the sign-in behind it is the plain stand-in of Garvora.Auth.Screens.
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Garvora.Auth.Screens;
using Garvora.UI.Controls;
using Garvora.UI.Strings;

namespace Garvora.Auth.UI;

public sealed class SignInView : UserControl
{
    private readonly SignInFlow _flow;
    private string? _failure;
    private readonly TextBox _email = new TextBox { MinHeight = 40, Padding = new Thickness(6), FontSize = 15 }.TestId("sign-in-email");
    private readonly PasswordBox _password = new PasswordBox { MinHeight = 40, Padding = new Thickness(6), FontSize = 15 }.TestId("sign-in-password");
    private readonly Button _submit = new Button { MinHeight = 48, Margin = new Thickness(0, 16, 0, 0) }.TestId("sign-in-submit");
    private readonly TextBlock _error = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0), Foreground = System.Windows.Media.Brushes.Firebrick }.TestId("sign-in-error");

    public SignInView(SignInFlow flow, string title)
    {
        _flow = flow;
        var heading = new TextBlock { Text = title, Margin = new Thickness(0, 0, 0, 24), HorizontalAlignment = HorizontalAlignment.Center };
        heading.SetResourceReference(StyleProperty, "Garvora.Text.Headline");
        _submit.Content = UiStrings.SignIn;
        _submit.SetResourceReference(StyleProperty, "Garvora.Style.PrimaryButton");
        AutomationProperties.SetName(_email, UiStrings.Email);
        AutomationProperties.SetName(_password, UiStrings.Password);
        AutomationProperties.SetLiveSetting(_error, AutomationLiveSetting.Assertive);
        var form = new StackPanel { Width = 360, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        form.Children.Add(heading);
        form.Children.Add(Label(UiStrings.Email));
        form.Children.Add(_email);
        form.Children.Add(Label(UiStrings.Password));
        form.Children.Add(_password);
        form.Children.Add(_submit);
        form.Children.Add(_error);
        Content = form;
        SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");
        SetResourceReference(TextElement.ForegroundProperty, "Garvora.Brand.Text.Brush");

        _submit.Click += (_, _) => Submit();
        // Enter in either box signs in, as the button would.
        _email.KeyDown += OnEnter;
        _password.KeyDown += OnEnter;
        _flow.Changed += () => Dispatcher.BeginInvoke(Render);
        Loaded += (_, _) => { Render(); _email.Focus(); };
    }

    private static TextBlock Label(string text)
    {
        var label = new TextBlock { Text = text, Margin = new Thickness(0, 12, 0, 4) };
        label.SetResourceReference(StyleProperty, "Garvora.Text.Caption");
        return label;
    }

    private void OnEnter(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        e.Handled = true;
        Submit();
    }

    private async void Submit()
    {
        if (_flow.Busy) return;
        _failure = null;
        try
        {
            await _flow.SignInAsync(_email.Text.Trim(), _password.Password);
        }
        catch (Exception ex)
        {
            // A failure outside the flow's own error text (the sign-in could not be kept).
            _failure = UserErrorText.Text(ex);
            Render();
        }
    }

    private void Render()
    {
        _submit.IsEnabled = _email.IsEnabled = _password.IsEnabled = !_flow.Busy;
        var error = _flow.Error ?? _failure;
        _error.Text = error ?? "";
        _error.Visibility = error is null ? Visibility.Collapsed : Visibility.Visible;
    }
}

/// <summary>The text a user is shown for a failure.</summary>
public static class UserErrorText
{
    /// <summary>"{action}: {error}", or the action alone when the error says nothing.</summary>
    public static string Failed(string action, string? error) =>
        string.IsNullOrWhiteSpace(error) ? action : $"{action}: {error}";

    /// <summary>The innermost exception's message, without the exception's type name.</summary>
    public static string Text(Exception ex) => ex.GetBaseException().Message;
}
