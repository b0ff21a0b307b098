using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using DrariDor.Data;
using DrariDor.UI;

namespace DrariDor.Pages;

/// <summary>
/// A page of the site inside the app, on WebView2. Links that belong to the system leave for it;
/// signed in, the site's own pages get the session's credential, the same one Http sends.
/// </summary>
public sealed class WebPage : PageView
{
    readonly string title;

    public override string Title => title;

    public WebPage(string url, string title, bool signedIn)
    {
        this.title = title;
        var web = new WebView2();
        Content = web;
        Open(web, url, signedIn);
    }

    async void Open(WebView2 web, string url, bool signedIn)
    {
        try
        {
            // Waits for the control to be on screen before the engine starts.
            var core = await WebEnv.Prepare(web);
            if (signedIn)
            {
                core.AddWebResourceRequestedFilter(M.Http.SiteUrl + "/*", CoreWebView2WebResourceContext.All);
                core.WebResourceRequested += (_, e) =>
                {
                    if (M.Http.Authorization(e.Request.Uri) is { } credential) e.Request.Headers.SetHeader("Authorization", credential);
                };
            }
            core.NavigationStarting += (_, e) =>
            {
                if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out var target) || !WebEnv.OpensOutside(target)) return;
                e.Cancel = true;
                Ui.OpenExternal(e.Uri);
            };
            core.Navigate(url);
        }
        catch (Exception)
        {
            Content = Ui.EmptyState(Ic.Globe,
                L.T("الصفحة دي محتاجة Microsoft Edge WebView2. ثبّته من موقع مايكروسوفت، أو افتحها في المتصفح.",
                    "This page needs Microsoft Edge WebView2. Install it from Microsoft's website, or open the page in your browser."),
                Ui.Ghost(L.T("افتح في المتصفح", "Open in the browser"), () => Ui.OpenExternal(url), Ic.OpenOut));
        }
    }
}
