/*
 * Plays course videos inside the app using one shared WebView2 environment. WebEnv creates that
 * environment lazily and prepares each WebView2 control; the preparation tags the user agent and
 * sends pop-up links either back into the same view or out to the system. VideoLinks turns a Video
 * record into a self-contained HTML player page, or null when no playable source can be read from
 * it. VideoView starts as a poster with a play button. Start swaps in a WebView2 and serves that
 * page from memory at an address under the site's URL, and Stop disposes the browser and restores
 * the cover.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using DrariDor.Data;

namespace DrariDor.UI;

/// <summary>
/// بيئة WebView2 واحدة للبرنامج كله.
/// و Edge runtime موجود أصلاً على ويندوز 10/11.
/// </summary>
public static class WebEnv
{
    /// <summary>
    /// The task itself is cached, so callers arriving before creation finishes all await the same
    /// creation instead of starting another.
    /// </summary>
    static Task<CoreWebView2Environment>? env;

    /// <summary>بيئة واحدة لكل العمر: ذاكرة التخزين والكوكيز تبقى بين الجلسات.</summary>
    public static Task<CoreWebView2Environment> Get()
        => env ??= CoreWebView2Environment.CreateAsync(null, Path.Combine(Settings.Folder, "WebView2"));

    /// <summary>منصات اجتماعية وملفات تحميل تفتح في برنامج ويندوز الخاص بها لا داخل صفحة التسجيل.</summary>
    static readonly string[] External = ["whatsapp.com", "wa.me", "m.me", "facebook.com", "instagram.com", "tiktok.com", "youtube.com", "youtu.be", "t.me"];

    public static bool OpensOutside(Uri u) =>
        u.Scheme is not ("http" or "https" or "about" or "data") ||
        External.Any(h => u.Host == h || u.Host.EndsWith("." + h)) ||
        u.AbsolutePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The Contains check keeps the tag from being appended a second time if Prepare runs again on
    /// a control that already has it.
    /// </summary>
    public static async Task<CoreWebView2> Prepare(WebView2 web)
    {
        await web.EnsureCoreWebView2Async(await Get());
        var core = web.CoreWebView2;
        // المنصة تعرف أن المضيف هو البرنامج من user-agent.
        if (!core.Settings.UserAgent.Contains("CampusApp/"))
            core.Settings.UserAgent = core.Settings.UserAgent + " CampusApp/" + Http.Version;
        core.Settings.IsStatusBarEnabled = false;
        core.Settings.AreDevToolsEnabled = false;
        // روابط الشركاء وواتساب يُعالجها النظام؛ لا تُفتَح داخل الصفحة.
        core.NewWindowRequested += (_, e) =>
        {
            // Marking the request handled stops WebView2 from opening its own window. The link
            // then either loads in this same view or is handed to Ui.OpenExternal, including when
            // it cannot be parsed as an absolute URI.
            e.Handled = true;
            if (Uri.TryCreate(e.Uri, UriKind.Absolute, out var u) && !OpensOutside(u)) core.Navigate(e.Uri);
            else Ui.OpenExternal(e.Uri);
        };
        return core;
    }
}

/// <summary>
/// تضمين رابط الفيديو: يُقبل الرابط نفسه ثم يُولَّد المصدر المضمّن.
/// </summary>
public static class VideoLinks
{
    public static string? YoutubeId(string? url)
    {
        if (url is null) return null;
        // Captures the 11-character id from youtu.be, watch, embed, shorts, live and v links; the
        // optional "(?:.*&)?" allows v to come after other query parameters, as in
        // "watch?list=x&v=abcdefghijk".
        var m = Regex.Match(url, @"(?:youtu\.be/|youtube(?:-nocookie)?\.com/(?:watch\?(?:.*&)?v=|embed/|shorts/|live/|v/))([A-Za-z0-9_-]{11})");
        return m.Success ? m.Groups[1].Value : null;
    }

    public static string? VimeoEmbed(string? url)
    {
        if (url is null) return null;
        var m = Regex.Match(url, @"vimeo\.com/(?:video/)?(\d+)(?:/([0-9a-f]+))?");
        if (!m.Success) return null;
        var h = m.Groups[2].Success ? m.Groups[2].Value : "";
        if (h.Length == 0)
        {
            var q = Regex.Match(url, @"[?&]h=([0-9a-f]+)");
            if (q.Success) h = q.Groups[1].Value;               // private vimeo.com/<id>?h=
        }
        return "https://player.vimeo.com/video/" + m.Groups[1].Value + (h.Length == 0 ? "" : "?h=" + h);
    }

    /// <summary>هل للفيديو مصدر يمكن تشغيله؟</summary>
    public static bool Playable(Video v) => v.Kind switch
    {
        "youtube" => YoutubeId(v.Url) is not null,
        "vimeo" => VimeoEmbed(v.Url) is not null,
        "embed" => !string.IsNullOrEmpty(v.Html),
        "file" => !string.IsNullOrEmpty(v.Url),
        _ => false,
    };

    /// <summary>
    /// صفحة تشغيل الفيديو.
    /// </summary>
    public static string? Page(Video v)
    {
        // The when guards repeat Playable's checks case by case, so Page returns null exactly when
        // Playable is false.
        string? body = v.Kind switch
        {
            "youtube" when YoutubeId(v.Url) is { } id =>
                Frame("https://www.youtube.com/embed/" + id + "?autoplay=1&playsinline=1&rel=0&modestbranding=1"),
            "vimeo" when VimeoEmbed(v.Url) is { } embed =>
                Frame(embed + (embed.Contains('?') ? "&" : "?") + "autoplay=1"),
            "file" when !string.IsNullOrEmpty(v.Url) =>
                "<video src=\"" + WebUtility.HtmlEncode(v.Url) + "\" controls autoplay playsinline></video>",
            "embed" when !string.IsNullOrEmpty(v.Html) => v.Html,
            _ => null,
        };
        // The styles stretch whichever iframe or video element was produced to fill the black
        // frame.
        return body is null ? null : "<!doctype html><html><head><meta charset=\"utf-8\">" +
            "<meta name=\"viewport\" content=\"width=device-width,initial-scale=1\">" +
            "<style>html,body{margin:0;height:100%;background:#000;overflow:hidden}" +
            "iframe,video{position:absolute;inset:0;width:100%!important;height:100%!important;border:0}</style></head><body>" +
            body + "</body></html>";
    }

    static string Frame(string src) =>
        "<iframe src=\"" + src + "\" allow=\"autoplay; fullscreen; picture-in-picture; encrypted-media\" allowfullscreen></iframe>";
}

/// <summary>صورة الغلاف الجاهزة قبل التشغيل، ثم المشغّل نفسه عند الضغط.</summary>
public sealed class VideoView : Border
{
    readonly Video video;
    readonly string? poster;

    public VideoView(Video video, string? poster = null)
    {
        this.video = video;
        // An explicit poster argument takes precedence over the video's own poster.
        this.poster = poster ?? video.Poster;
        Background = System.Windows.Media.Brushes.Black;
        CornerRadius = new CornerRadius(20);
        ClipToBounds = true;
        ShowCover();
    }

    void ShowCover()
    {
        // Layers the poster, at 0.8 opacity when present, beneath a centred play button that calls
        // Start.
        var pad = new Grid();
        if (!string.IsNullOrEmpty(poster))
            pad.Children.Add(new RemoteImage(poster, System.Windows.Media.Stretch.UniformToFill, 20) { Opacity = 0.8 });
        var play = new Grid { Width = 78, Height = 78 };
        play.Children.Add(new System.Windows.Shapes.Ellipse { Fill = Theme.B(Theme.Cyan) });
        play.Children.Add(Ui.With(Ui.Glyph(Ic.Play, 28, null),
            t => { t.Foreground = Theme.B(Theme.DarkPage); t.HorizontalAlignment = HorizontalAlignment.Center; t.Margin = new Thickness(4, 0, 0, 0); t.FlowDirection = FlowDirection.LeftToRight; }));
        var b = Ui.Plain(play, Start, L.T("شغّل الفيديو", "Play the video"));
        b.HorizontalAlignment = HorizontalAlignment.Center;
        b.VerticalAlignment = VerticalAlignment.Center;
        pad.Children.Add(b);
        Child = pad;
    }

    async void Start()
    {
        var html = VideoLinks.Page(video);
        // With no page, clicking leaves the cover in place.
        if (html is null) return;

        var web = new WebView2 { DefaultBackgroundColor = System.Drawing.Color.Black };
        Child = web;
        try
        {
            var core = await WebEnv.Prepare(web);
            var env = await WebEnv.Get();
            // Document requests to this address are answered from memory, so the player page loads
            // under the site's origin. The event handler is attached before Navigate so that it
            // can answer the very first request.
            var address = App.Model.Http.SiteUrl + "/__oi_app_player__";
            core.AddWebResourceRequestedFilter(address, CoreWebView2WebResourceContext.Document);
            core.WebResourceRequested += (_, e) =>
            {
                if (!e.Request.Uri.StartsWith(address)) return;
                // A new stream is built for each matching request, so reloading the page serves
                // the HTML again.
                e.Response = env.CreateWebResourceResponse(
                    new MemoryStream(Encoding.UTF8.GetBytes(html)), 200, "OK",
                    "Content-Type: text/html; charset=utf-8");
            };
            core.Navigate(address);
        }
        catch (Exception) // إذا لم يُثبّت النظام Edge WebView2 — ندر لكنه يحدث على نسخ ويندوز القديمة
        {
            // Stop disposed the browser during setup and has already put the cover back.
            if (Child != web) return;
            Child = Ui.With(Ui.Text(L.T("مش قادر أشغّل الفيديو هنا. ثبّت Microsoft Edge WebView2 من موقع مايكروسوفت.",
                "The video player needs Microsoft Edge WebView2."), 15, null, wrap: true), t =>
            { t.Foreground = System.Windows.Media.Brushes.White; t.Margin = new Thickness(24); t.VerticalAlignment = VerticalAlignment.Center; t.TextAlignment = TextAlignment.Center; });
        }
    }

    public void Stop()
    {
        // Only acts while the player is showing; on the cover it does nothing, so repeated calls
        // are harmless.
        if (Child is WebView2 w) { w.Dispose(); ShowCover(); }
    }
}
