/*
 * Sign-in and account-creation pages, each a centred card of inputs inside a scroll view. On the
 * sign-in page, Enter in the login box moves focus to the password box, and Enter in the password
 * box submits; a successful `M.Api.Login` hands control to `R.AfterSignIn`, and a failure shows a
 * described error under the fields. The registration page keeps a map from field keys to error
 * setters, filled as each input is wrapped. Both local validation and server field errors flow
 * through that one map, so each message appears under its own input. A successful registration
 * either signs the user in or, when the server asks for email verification, shows an alert and
 * navigates back.
 */
using System.Windows;
using System.Windows.Controls;
using DrariDor.Data;
using DrariDor.UI;

namespace DrariDor.Pages;

public sealed class LoginPage : PageView
{
    public override string Title => L.T("تسجيل الدخول", "Sign in");

    internal readonly TextBox LoginBox = new();
    internal readonly PasswordBox PasswordBox = new();
    readonly TextBlock error = Ui.Text("", 15, "Sale");
    readonly Button submit;

    public LoginPage()
    {
        // Both the button and Enter in the password box call `Submit`, which relies on the
        // button's enabled state to ignore repeats while a request is running.
        submit = Ui.Primary(L.T("دخول", "Sign in"), Submit);
        submit.HorizontalAlignment = HorizontalAlignment.Stretch;
        error.Visibility = Visibility.Collapsed;
        error.TextAlignment = TextAlignment.Center;

        Forms.OnEnter(LoginBox, () => PasswordBox.Focus());
        Forms.OnEnter(PasswordBox, Submit);

        // Fixing the flow direction keeps the logo from being mirrored when the surrounding layout
        // runs right to left.
        var logo = new Image { Source = ImageCache.Local("Assets/logo.png"), Width = 96, Height = 96,
            FlowDirection = FlowDirection.LeftToRight };

        var form = Ui.V(16, logo,
            Ui.With(Ui.HeadText(L.T("أهلاً بيك في أكاديمية نورثبريدج", "Welcome to Northbridge Academy"), 26), t =>
            { t.TextAlignment = TextAlignment.Center; t.HorizontalAlignment = HorizontalAlignment.Center; }),
            Ui.With(Ui.Text(L.T("ادخل بنفس حساب الموقع.", "Use your website account."), 16, "Muted"),
                t => t.HorizontalAlignment = HorizontalAlignment.Center),
            Forms.Field(LoginBox, L.T("البريد الإلكتروني أو اسم المستخدم", "Email or username"), null, true),
            Forms.Password(PasswordBox, L.T("كلمة المرور", "Password")),
            error, submit,
            Ui.With(Ui.Plain(Ui.HeadText(L.T("نسيت كلمة المرور؟", "Forgot your password?"), 15, "CyanText", null, false),
                () => R.Web(M.Site.Url(SitePage.LostPassword), L.T("استعادة كلمة المرور", "Reset password"))),
                b => b.HorizontalAlignment = HorizontalAlignment.Center),
            Ui.With(Ui.H(8, Ui.Text(L.T("معندكش حساب؟", "No account yet?"), 16),
                Ui.Plain(Ui.HeadText(L.T("سجّل دلوقتي", "Create one"), 16, "CyanText", null, false),
                    () => R.Push(new RegisterPage()))),
                h => h.HorizontalAlignment = HorizontalAlignment.Center),
            Ui.With(Ui.Text(L.T("لو كنت بتدخل الموقع بحساب جوجل أو فيسبوك: اعمل كلمة مرور من «نسيت كلمة المرور» بنفس بريدك، وادخل بيها هنا.",
                                "If you sign in to the website with Google or Facebook, set a password via “Forgot your password?” using the same email, then use it here."),
                    14, "Muted"), t => t.TextAlignment = TextAlignment.Center));

        logo.HorizontalAlignment = HorizontalAlignment.Center;
        var card = Ui.Card(form, 36);
        card.MaxWidth = 520;
        card.HorizontalAlignment = HorizontalAlignment.Center;
        var scroll = Ui.Scroll(Ui.M(card, 32, 40, 32, 56));
        Scroller = scroll;
        Content = scroll;

        // Focus is requested after loading, once the box is part of the visual tree.
        Loaded += (_, _) => LoginBox.Focus();
    }

    async void Submit()
    {
        // An empty login or password does nothing and shows no message, and so does Enter while a
        // sign-in is still running.
        if (!submit.IsEnabled || LoginBox.Text.Trim().Length == 0 || PasswordBox.Password.Length == 0) return;
        // Disabling here makes the guard above reject further Enter presses until the request
        // finishes.
        submit.IsEnabled = false;
        error.Visibility = Visibility.Collapsed;
        try
        {
            await M.Api.Login(LoginBox.Text, PasswordBox.Password);
            R.AfterSignIn();
        }
        catch (Exception e) { error.Text = ApiError.Describe(e); error.Visibility = Visibility.Visible; }
        // Reached after both success and failure, because the catch handles every exception.
        submit.IsEnabled = true;
    }
}

public sealed class RegisterPage : PageView
{
    public override string Title => L.T("إنشاء حساب", "Create account");

    readonly TextBox first = new(), last = new(), username = new(), email = new();
    readonly PasswordBox password = new(), confirm = new();
    readonly CheckBox terms = new();
    /// <summary>
    /// Maps a field key, such as "email" or "accept_terms", to an action that shows a message under
    /// that field, or clears it on null; `Show` walks this map.
    /// </summary>
    readonly Dictionary<string, Action<string?>> errors = new();
    readonly TextBlock error = Ui.Text("", 15, "Sale");
    readonly Button submit;
    /// <summary>
    /// Captured at construction, so the elapsed time sent with a registration counts from when the
    /// page was built.
    /// </summary>
    readonly DateTime opened = DateTime.UtcNow;

    public RegisterPage()
    {
        // Three columns, with the first and last names sharing the width equally around a fixed
        // 12-pixel gap in the middle column.
        var names = new Grid();
        names.ColumnDefinitions.Add(new ColumnDefinition());
        names.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
        names.ColumnDefinitions.Add(new ColumnDefinition());
        var firstBox = WithError("first_name", first, Forms.Field(first, L.T("الاسم الأول", "First name"), null, false));
        var lastBox = WithError("last_name", last, Forms.Field(last, L.T("الاسم الأخير", "Last name"), null, false));
        Grid.SetColumn(lastBox, 2);
        names.Children.Add(firstBox);
        names.Children.Add(lastBox);

        var privacy = Ui.Plain(Ui.HeadText(L.T("سياسة الخصوصية", "privacy policy"), 15, "CyanText", null, false),
            () => R.Web(M.Site.Url(SitePage.Privacy), L.T("سياسة الخصوصية", "Privacy policy")));
        terms.Content = Ui.H(4, Ui.Text(L.T("أوافق على الشروط و", "I accept the terms and"), 15, "Text", false, null), privacy);
        terms.VerticalContentAlignment = VerticalAlignment.Center;

        var termsError = Ui.Text("", 13, "Sale");
        termsError.Visibility = Visibility.Collapsed;
        // The terms checkbox is not wrapped by `WithError`, so its message block is registered by
        // hand under the key that the validation and the server use.
        errors["accept_terms"] = m =>
        {
            termsError.Text = m ?? "";
            termsError.Visibility = string.IsNullOrEmpty(m) ? Visibility.Collapsed : Visibility.Visible;
        };

        error.Visibility = Visibility.Collapsed;
        submit = Ui.Primary(L.T("إنشاء الحساب", "Create account"), Submit);

        var form = Ui.V(12,
            Ui.HeadText(L.T("حساب جديد في المعهد", "A new institute account"), 26),
            Ui.Text(L.T("نفس الحساب بيشتغل على الموقع والبرنامج.", "The same account works on the website and in the app."), 15, "Muted"),
            names,
            WithError("user_login", username, Forms.Field(username, L.T("اسم المستخدم (بالإنجليزي)", "Username"), null, true)),
            WithError("email", email, Forms.Field(email, L.T("البريد الإلكتروني", "Email"), null, true)),
            WithError("password", password, Forms.Password(password, L.T("كلمة المرور", "Password"))),
            WithError("password_confirmation", confirm, Forms.Password(confirm, L.T("تأكيد كلمة المرور", "Confirm password"))),
            terms, termsError, error, submit);

        var card = Ui.Card(form, 36);
        card.MaxWidth = 600;
        card.HorizontalAlignment = HorizontalAlignment.Center;
        var scroll = Ui.Scroll(Ui.M(card, 32, 40, 32, 56));
        Scroller = scroll;
        Content = scroll;
    }

    async void Submit()
    {
        // Collects local errors under the same keys that the `errors` map uses.
        var bad = new Dictionary<string, string>();
        var need = L.T("مطلوب", "Required");
        if (first.Text.Trim().Length == 0) bad["first_name"] = need;
        if (last.Text.Trim().Length == 0) bad["last_name"] = need;
        if (username.Text.Trim().Length == 0) bad["user_login"] = need;
        if (!System.Text.RegularExpressions.Regex.IsMatch(email.Text.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            bad["email"] = L.T("بريد غير صحيح", "Invalid email");
        // The raw password is measured, untrimmed, so spaces count toward the six characters.
        if (password.Password.Length < 6) bad["password"] = L.T("6 حروف على الأقل", "At least 6 characters");
        if (confirm.Password != password.Password) bad["password_confirmation"] = L.T("كلمتا المرور مش متطابقتين", "Passwords don't match");
        // `IsChecked` is nullable, so an indeterminate box also counts as not accepted.
        if (terms.IsChecked != true) bad["accept_terms"] = L.T("لازم توافق على الشروط", "Please accept the terms");
        // Runs before the early return, so each attempt also clears messages left from the
        // previous one, including server errors.
        Show(bad);
        if (bad.Count > 0) return;

        submit.IsEnabled = false;
        error.Visibility = Visibility.Collapsed;
        try
        {
            string? captcha = null;
            // A null key means no captcha is needed and `captcha` stays null.
            if (await M.Api.SignupCaptchaKey() is { } key)
            {
                captcha = CaptchaWindow.Ask(key);
                // A null answer abandons the submission, and the button must be re-enabled here
                // because this return skips the line after the catch blocks.
                if (captcha is null) { submit.IsEnabled = true; return; }
            }
            // Whole seconds since the page opened, truncated and capped at one hour: 90.7 s gives
            // 90, and two hours gives 3600.
            var elapsed = (int)Math.Min(3600, (DateTime.UtcNow - opened).TotalSeconds);
            var outcome = await M.Api.Register(first.Text.Trim(), last.Text.Trim(), username.Text.Trim(), email.Text.Trim(),
                password.Password, true, captcha, elapsed);
            if (outcome is SignUpOutcome.VerifyEmail v)
            {
                // Falls back to a local activation message when the server's message is empty.
                Ui.Alert(v.Message.Length > 0 ? v.Message : L.T("فعّل حسابك من الرسالة اللي وصلت على بريدك.", "Activate your account from the email we sent."));
                R.Back();
            }
            else R.AfterSignIn();
        }
        catch (ApiError e)
        {
            // Server field errors use the same keys as WithError, so they land under the matching boxes.
            Show(e.Fields);
            error.Text = e.Friendly;
            error.Visibility = Visibility.Visible;
        }
        catch (Exception e)
        {
            error.Text = ApiError.Describe(e);
            error.Visibility = Visibility.Visible;
        }
        submit.IsEnabled = true;
    }

    /// <summary>
    /// Every registered key receives either its message or null, so fields absent from `fields` are
    /// cleared. Keys in `fields` that have no registered setter are ignored.
    /// </summary>
    void Show(IReadOnlyDictionary<string, string?> fields)
    {
        foreach (var (key, set) in errors)
            set(fields.TryGetValue(key, out var message) ? message : null);
    }

    FrameworkElement WithError(string key, Control box, FrameworkElement view)
    {
        // `Forms.WithError` returns the wrapped view together with its message setter. Registering
        // a key a second time replaces the earlier setter.
        var (wrapped, set) = Forms.WithError(view, box);
        errors[key] = set;
        return wrapped;
    }
}
