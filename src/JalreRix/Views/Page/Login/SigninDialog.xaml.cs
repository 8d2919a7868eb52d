/*
 * Runs the account flow as a state machine inside one control. ShowPhase records the phase, clears
 * the inputs and shows only the fields that phase needs. Each Continue click reads the visible
 * fields, calls the AuthManager for the current phase, and then moves on or shows an error.
 * Register leads to Signin on status 1, or to VerifyEmail and then CreatePassword on status 0. The
 * forgot link leads to ForgetPassword, Captcha, ResetPassword and back to Signin. The email and
 * code fields carry values across phases, and a successful sign-in or password creation hides the
 * dialog through EventCenter.
 */
using JalreRix.Components;
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.ViewModel;
using JalreRix.Views.ViewModel;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace JalreRix.Views.Page.Login;

/// <summary>
/// 账号流程：注册、验证邮箱、设置密码、登录、找回密码
/// </summary>
public partial class SigninDialog : UserControl
{
    /// <summary>
    /// Decides both which fields ShowPhase shows and which branch Continue takes; only ShowPhase
    /// assigns it.
    /// </summary>
    private SigninPhase phase;
    private string email = string.Empty;
    private string code = string.Empty;

    /// <summary>
    /// Read from AppState.Shared on each use rather than stored, so the dialog calls whatever
    /// AuthManager is current.
    /// </summary>
    private AuthManager Auth => AppState.Shared.MAuth;

    public SigninDialog()
    {
        InitializeComponent();
        ShowPhase(SigninPhase.Register);
    }

    /// <summary>
    /// Each call empties the error text, the password and the digit boxes, but not the email box,
    /// whose text survives into later phases.
    /// </summary>
    private void ShowPhase(SigninPhase next)
    {
        phase = next;
        ErrorText.Text = string.Empty;
        PasswordInput.Clear();
        foreach (var box in CodeInput.BoxesCollection)
        {
            box.Digit = string.Empty;
        }

        // Signin is the only phase that asks for both email and password. CreatePassword and
        // ResetPassword ask for the password alone and reuse the stored email and code.
        bool askEmail = next is SigninPhase.Register or SigninPhase.Signin or SigninPhase.ForgetPassword;
        bool askCode = next is SigninPhase.VerifyEmail or SigninPhase.Captcha;
        bool askPassword = next is SigninPhase.CreatePassword or SigninPhase.Signin or SigninPhase.ResetPassword;
        EmailBox.Visibility = askEmail ? Visibility.Visible : Visibility.Collapsed;
        CodeInput.Visibility = askCode ? Visibility.Visible : Visibility.Collapsed;
        PasswordInput.Visibility = askPassword ? Visibility.Visible : Visibility.Collapsed;
        // The title switch below gives the Reset Password texts to every phase it does not name,
        // ResetPassword included.
        ForgetLink.Visibility = next == SigninPhase.Signin ? Visibility.Visible : Visibility.Collapsed;

        (TitleText.Text, HintText.Text) = next switch
        {
            SigninPhase.Register => ("Sign In / Sign Up", "Enter your email address."),
            SigninPhase.VerifyEmail => ("Verify Email", $"Enter the 6-digit code sent to {email}."),
            SigninPhase.CreatePassword => ("Create Password", "Choose a password for your account."),
            SigninPhase.Signin => ("Sign In", "Enter your email and password."),
            SigninPhase.ForgetPassword => ("Forgot Password", "Enter your email to get a reset code."),
            SigninPhase.Captcha => ("Verify Code", $"Enter the 6-digit code sent to {email}."),
            _ => ("Reset Password", "Enter a new password."),
        };
    }

    private async void OnClickContinue(object sender, RoutedEventArgs e)
    {
        // Stays disabled for the whole request, so a second click cannot start another Continue
        // while one is awaited; finally turns it back on even after an error.
        ContinueButton.IsEnabled = false;
        try
        {
            await Continue();
        }
        catch (Exception ex)
        {
            // Any exception from the auth calls, such as a failed SendCaptcha, is shown here as
            // its message instead of escaping the async void handler.
            ErrorText.Text = ex.Message;
        }
        finally
        {
            ContinueButton.IsEnabled = true;
        }
    }

    private async Task Continue()
    {
        // Visibility decides what is read. In VerifyEmail, CreatePassword, Captcha and
        // ResetPassword the email box is hidden, so the address typed earlier is kept.
        if (EmailBox.Visibility == Visibility.Visible)
        {
            email = EmailBox.Text.Trim();
        }

        // The code field is likewise kept after its boxes are hidden, so the code entered in
        // VerifyEmail or Captcha is still sent in CreatePassword or ResetPassword.
        if (CodeInput.Visibility == Visibility.Visible)
        {
            // Joins the digit boxes in order: boxes holding 4,0,2,7,1,9 give "402719". An empty
            // box adds nothing, so a partly filled code comes out shorter.
            code = string.Concat(CodeInput.BoxesCollection.Select(b => b.Digit));
        }

        switch (phase)
        {
            case SigninPhase.Register:
                var status = await Auth.CheckEmail(email);
                // Only 1 and 0 move on. Any other status is shown with its number: 1005, for
                // example, becomes "Request failed (code 1005).".
                if (status == 1)
                {
                    ShowPhase(SigninPhase.Signin);
                }
                else if (status == 0)
                {
                    await Auth.SendCaptcha(email, 1);
                    // The email field was set above before this call, so the VerifyEmail hint
                    // names the address just entered.
                    ShowPhase(SigninPhase.VerifyEmail);
                }
                else
                {
                    ShowError(status);
                }
                break;
            case SigninPhase.VerifyEmail:
            case SigninPhase.Captcha:
                // Both code phases share one check, with 200 as the only success. The phase held
                // before the call picks the next one: CreatePassword after VerifyEmail,
                // ResetPassword after Captcha.
                var verified = await Auth.VerifyCaptcha(email, code);
                if (verified == 200)
                {
                    ShowPhase(phase == SigninPhase.VerifyEmail ? SigninPhase.CreatePassword : SigninPhase.ResetPassword);
                }
                else
                {
                    ShowError(verified);
                }
                break;
            case SigninPhase.CreatePassword:
                // CreatePassword reports only true or false, so a failure carries no code and
                // ShowError(null) shows the generic message.
                if (await Auth.CreatePassword(email, PasswordInput.Password, code))
                {
                    Close();
                }
                else
                {
                    ShowError(null);
                }
                break;
            case SigninPhase.Signin:
                var signed = await Auth.Signin(email, PasswordInput.Password);
                if (signed == 200)
                {
                    Close();
                }
                else
                {
                    ShowError(signed);
                }
                break;
            case SigninPhase.ForgetPassword:
                // Sends a type 2 code without first checking whether the address has an account,
                // then asks for that code in the Captcha phase.
                await Auth.SendCaptcha(email, 2);
                ShowPhase(SigninPhase.Captcha);
                break;
            case SigninPhase.ResetPassword:
                var reset = await Auth.ResetPassword(email, code, PasswordInput.Password);
                if (reset == 200)
                {
                    // After a reset the flow returns to Signin, where the email box shows again
                    // with its earlier text and the new password is typed.
                    ShowPhase(SigninPhase.Signin);
                }
                else
                {
                    ShowError(reset);
                }
                break;
        }
    }

    /// <summary>
    /// Null stands for a call that returned no code and gives the generic text; any number is shown
    /// in the message.
    /// </summary>
    private void ShowError(long? errorCode)
    {
        ErrorText.Text = errorCode == null ? "Request failed. Please try again." : $"Request failed (code {errorCode}).";
    }

    private void OnClickForgetPassword(object sender, RoutedEventArgs e)
    {
        ShowPhase(SigninPhase.ForgetPassword);
    }

    private void Close()
    {
        Singleton<EventCenter>.Instance.HideDialog(this);
    }

    private void Dismiss(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
