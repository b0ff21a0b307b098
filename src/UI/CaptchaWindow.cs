/*
 * Asks the person to pass a reCAPTCHA check and returns its token. A small fixed-size modal dialog
 * hosts a WebView2 that loads a generated page under the site's own address. The page posts the
 * token back, and the dialog closes. Ask blocks on ShowDialog and then reads Token, which stays
 * null if the person closes the window first. An invalid site key, or a WebView2 that cannot
 * start, replaces the content with a short message instead.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using MediaBrush = System.Windows.Media.Brush;
using MediaBrushes = System.Windows.Media.Brushes;
using DrariDor.Data;

namespace DrariDor.UI;

/// <summary>
/// The human check, made native. The live form's check is a script and an iframe — here we run it in
/// an embedded Edge engine pointed at a page we serve ourselves, and hand its answer back. One small
/// window asking the one question only a person should answer.
/// </summary>
public sealed class CaptchaWindow : Window
{
    /// <summary>
    /// Allows only letters, digits, underscore and hyphen, 10 to 100 characters long; the key is
    /// pasted straight into the page's HTML attribute, so quotes and angle brackets can never reach
    /// it.
    /// </summary>
    static readonly Regex SiteKey = new("^[A-Za-z0-9_-]{10,100}$");

    /// <summary>The answer, or null if the person changed their mind.</summary>
    public string? Token { get; private set; }

    /// <summary>Asks for the check. Returns the token, or null when there isn't one.</summary>
    public static string? Ask(string siteKey)
    {
        // Setting Owner lets CenterOwner place the dialog over the main window, and ShowDialog
        // returns only once the window closes.
        var window = new CaptchaWindow(siteKey) { Owner = App.Window };
        window.ShowDialog();
        return window.Token;
    }

    private CaptchaWindow(string siteKey)
    {
        Title = L.T("خطوة أخيرة", "One last step");
        Icon = ImageCache.Local("Assets/app.ico");
        Width = 460;
        Height = 660;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SourceInitialized += (_, _) => Theme.TitleBar(this);
        Background = MediaBrushes.White;

        // A check we never received is a problem to show, not a hole to fall through.
        if (!SiteKey.IsMatch(siteKey))
        {
            Content = Ui.With(
                Ui.Text(L.T("تعذّر عرض خطوة التحقق. سجّل من صفحة التسجيل في الموقع.",
                            "The check couldn't be shown. Please sign up on the website."), 15, wrap: true),
                t => { t.Margin = new Thickness(24); t.TextWrapping = TextWrapping.Wrap; });
            return;
        }

        var web = new WebView2 { DefaultBackgroundColor = System.Drawing.Color.White };
        Content = web;
        // WebView2 setup waits for Loaded; since this handler is async void, any failure in it is
        // caught below and shown as text.
        Loaded += async (_, _) =>
        {
            try
            {
                var core = await WebEnv.Prepare(web);
                var env = await WebEnv.Get();
                var address = $"{App.Model.Http.SiteUrl}/__oi_app_captcha__";
                var html = Page(siteKey);
                // The filter and handler answer requests for this address from memory with the
                // generated HTML, so the page runs under the site's origin; the StartsWith check
                // ignores any other request that reaches the handler.
                core.AddWebResourceRequestedFilter(address, CoreWebView2WebResourceContext.Document);
                core.WebResourceRequested += (_, e) =>
                {
                    if (!e.Request.Uri.StartsWith(address)) return;
                    e.Response = env.CreateWebResourceResponse(
                        new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(html)), 200, "OK",
                        "Content-Type: text/html; charset=utf-8");
                };
                // The page's oiDone callback posts the token here; unreadable or blank messages
                // are ignored, so only a real token sets Token and closes the dialog.
                core.WebMessageReceived += (_, e) =>
                {
                    string? message;
                    try { message = e.TryGetWebMessageAsString(); }
                    catch { return; }
                    if (string.IsNullOrWhiteSpace(message)) return;
                    Token = message;
                    Close();
                };
                core.Navigate(address);
            }
            catch (Exception)
            {
                Content = Ui.With(
                    Ui.Text(L.T("مش قادر أعرض خطوة التحقق هنا. ثبّت Microsoft Edge WebView2 من موقع مايكروسوفت.",
                                "The check needs Microsoft Edge WebView2."), 15, wrap: true),
                    t => { t.Margin = new Thickness(24); t.TextWrapping = TextWrapping.Wrap; });
            }
        };
    }

    /// <summary>
    /// Builds the page in the current language and text direction; it loads Google's reCAPTCHA
    /// script, whose success callback oiDone forwards the token through chrome.webview.postMessage,
    /// while the expiry callback does nothing.
    /// </summary>
    private static string Page(string siteKey)
    {
        var ar = L.Ar;
        var note = ar ? "علّم على «أنا لست برنامج روبوت» علشان نكمّل إنشاء حسابك." : "Tick “I'm not a robot” to finish creating your account.";
        return "<!doctype html><html lang=\"" + (ar ? "ar" : "en") + "\" dir=\"" + (ar ? "rtl" : "ltr") + "\"><head><meta charset=\"utf-8\">"
            + "<meta name=\"viewport\" content=\"width=device-width,initial-scale=1\">"
            + "<style>html,body{margin:0;background:#fff;color:#0b2545;font-family:'Segoe UI',Tahoma,sans-serif}"
            + ".wrap{box-sizing:border-box;min-height:100vh;display:flex;flex-direction:column;align-items:center;gap:18px;padding:28px 12px;text-align:center}"
            + "p{margin:0;font-size:16px;line-height:1.7}</style>"
            + "<script>function oiDone(t){window.chrome.webview.postMessage(t)}function oiExpired(){}</script>"
            + "<script src=\"https://www.google.com/recaptcha/api.js?hl=" + (ar ? "ar" : "en") + "\" async defer></script></head>"
            + "<body><div class=\"wrap\"><p>" + note + "</p>"
            + "<div class=\"g-recaptcha\" data-sitekey=\"" + siteKey + "\" data-callback=\"oiDone\" data-expired-callback=\"oiExpired\"></div>"
            + "</div></body></html>";
    }
}
