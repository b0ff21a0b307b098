// Stands in for the learning centre's website: its HTML pages, in both languages, with the markup
// that the program reads; the pages that belong to a signed-in user; placeholder pictures and PDFs.
using System.Net;
using System.Text;
using DrariDor.Data;

namespace StandIn;

public static class Pages
{
    static string E(string text) => WebUtility.HtmlEncode(text);

    static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";

    /// <summary>Arabic unless the request asks for English first.</summary>
    public static bool Ar(HttpRequest r) => !r.Headers.AcceptLanguage.ToString().TrimStart().StartsWith("en", StringComparison.OrdinalIgnoreCase);

    static string Href(SitePage page, bool ar) => ar ? page.Paths().Ar : page.Paths().En;

    static IResult Html(string body, int status = 200) =>
        Results.Content(body, "text/html; charset=utf-8", Encoding.UTF8, status);

    static string Layout(Seed seed, bool ar, string title, string main) =>
        $"<!doctype html><html lang=\"{(ar ? "ar" : "en")}\" dir=\"{(ar ? "rtl" : "ltr")}\"><head><meta charset=\"utf-8\">" +
        $"<title>{E(title)} · {E(seed.Name.In(ar))}</title><style>body{{font-family:Tahoma,sans-serif;margin:0;color:#0b2545}}" +
        "header,main,footer{max-width:960px;margin:auto;padding:16px}img{max-width:100%}</style></head><body>" +
        $"<header><a href=\"{Href(SitePage.Home, ar)}\">{E(seed.Name.In(ar))}</a></header><main>{main}</main>" +
        $"<footer><a href=\"{Href(SitePage.Privacy, ar)}\">{E(seed.Pages["Privacy"].Title.In(ar))}</a></footer></body></html>";

    static string Head(Heading h, bool ar, string more = "") =>
        $"<div class=\"section-head\"><span class=\"eyebrow\">{E(h.Eyebrow.In(ar))}</span>" +
        $"<h2>{E(h.Plain.In(ar))} <span class=\"accent\">{E(h.Accent.In(ar))}</span></h2>" +
        (h.Intro.In(ar).Length > 0 ? $"<p>{E(h.Intro.In(ar))}</p>" : "") + more + "</div>";

    static string Link(string css, string href, string label) => $"<a class=\"{css}\" href=\"{E(href)}\">{E(label)}</a>";

    static string Card(SeedPerson p, bool ar) =>
        $"<article class=\"inst-card\"><div class=\"inst-card__photo\"><img src=\"{p.Photo}\" alt=\"\"></div>" +
        $"<h3 class=\"inst-card__name\">{E(p.Name.In(ar))}</h3><p class=\"inst-card__role\">{E(p.Role.In(ar))}</p></article>";

    static string Home(State state, HttpRequest r, bool ar)
    {
        var seed = state.Seed;
        var h = seed.Home;
        var t = (string a, string e) => ar ? a : e;
        var courses = ar ? "/courses/" : "/en-courses/";
        var main = new StringBuilder();
        main.Append("<section class=\"hero\"><div class=\"hero__bg\">")
            .AppendJoin("", h.Slides.Select(s => $"<img src=\"{s}\" alt=\"\">"))
            .Append("</div><h1>").AppendJoin(" ", h.Title[ar ? 0 : 1].Select(l => $"<span class=\"line\">{E(l)}</span>")).Append("</h1>")
            .Append($"<span class=\"hero__seal\">{E(h.Badge.In(ar))}</span><p class=\"hero__sub\">{E(h.Sub.In(ar))}</p>")
            .Append(Link("btn btn--primary", courses, t("استعرض الدورات", "Browse courses")))
            .Append(Link("btn btn--ghost", "/login/?tab=register", t("سجّل كدارس جديد", "Register as a student")))
            .Append("<div class=\"hero__trust\">").AppendJoin("", h.Pills.Select(p => $"<span class=\"pill\">{E(p.In(ar))}</span>")).Append("</div></section>");
        main.Append("<section class=\"stats\">").AppendJoin("", h.Stats.Select(s =>
            $"<div class=\"stat\"><span class=\"stat__num\" data-count=\"{s.Value}\" data-suffix=\"{E(s.Suffix)}\">{s.Value}</span>" +
            $"<span class=\"stat__label\">{E(s.Label.In(ar))}</span></div>")).Append("</section>");
        main.Append("<section>").Append(Head(h.Courses, ar, Link("link-arrow", courses, t("كل الدورات", "All courses"))))
            .AppendJoin("", h.Featured.Select(seed.Course).OfType<SeedCourse>().Select(c =>
                $"<article class=\"course-card\"><a class=\"course-card__media\" href=\"{Base(r)}/courses/{c.Slug}/\"><img src=\"/img/course-{c.Id}.png\" alt=\"\"></a>" +
                $"<h3 class=\"course-card__title\"><a href=\"{Base(r)}/courses/{c.Slug}/\">{E(c.Title.In(ar))}</a></h3></article>"))
            .Append("</section>");
        main.Append("<section>").Append(Head(h.Tracks, ar)).AppendJoin("", seed.Categories.Select(c =>
            $"<a class=\"cat-card\" href=\"/courses/?tutor-course-filter-category={c.Id}\"><img class=\"cat-card__bg\" src=\"{c.Image}\" alt=\"\">" +
            $"<span class=\"cat-card__count\">{t($"{Count(seed, c.Id)} دورات", $"{Count(seed, c.Id)} courses")}</span>" +
            $"<h3 class=\"cat-card__title\">{E(c.Name.In(ar))}</h3><p class=\"cat-card__blurb\">{E(c.Blurb.In(ar))}</p></a>")).Append("</section>");
        main.Append("<section>").Append(Head(h.Features, ar)).AppendJoin("", h.FeatureItems.Select(f =>
            $"<div class=\"feature-card\"><img src=\"{f.Image}\" alt=\"\"><h3>{E(f.Title.In(ar))}</h3><p>{E(f.Text.In(ar))}</p></div>")).Append("</section>");
        main.Append($"<section class=\"album-band\"><h2 class=\"album-band__title\">{E(h.Album.In(ar))}</h2>")
            .Append(Link("album-band__more", Href(SitePage.Gallery, ar), t("كل الصور", "All photos")))
            .AppendJoin("", seed.Gallery.Select(p => $"<figure class=\"shot\"><a data-lightbox=\"{p.Image}\"><img src=\"{p.Image}\" alt=\"{E(p.Caption.In(ar))}\"></a>" +
                $"<figcaption class=\"shot__cap\">{E(p.Caption.In(ar))}</figcaption></figure>")).Append("</section>");
        main.Append($"<section><div class=\"library-door\"><h2>{E(h.Library.Title.In(ar))}</h2><p>{E(h.Library.Text.In(ar))}</p>")
            .Append(Link("btn", Href(SitePage.Library, ar), h.Library.Button.In(ar))).Append("</div></section>");
        main.Append("<section>").Append(Head(h.Team, ar, Link("link-arrow", Href(SitePage.Instructors, ar), t("كل الفريق", "The whole team"))))
            .AppendJoin("", seed.Instructors.Select(p => Card(p, ar))).Append("</section>");
        main.Append("<section>").Append(Head(h.Voices, ar)).AppendJoin("", seed.Testimonials.Select(v =>
            $"<div class=\"tst__slide\"><p class=\"tst__quote\">{E(v.Text.In(ar))}</p><span class=\"tst__name\">{E(v.Name.In(ar))}</span>" +
            $"<span class=\"tst__role\">{E(v.Role.In(ar))}</span></div>")).Append("</section>");
        main.Append("<section><div class=\"cta\">").Append(Head(h.Cta, ar))
            .Append(Link("btn btn--primary", "/login/?tab=register", t("أنشئ حسابك", "Create your account")))
            .Append(Link("btn btn--ghost", Href(SitePage.Contact, ar), t("تواصل معنا", "Contact us"))).Append("</div></section>");
        return Layout(seed, ar, t("الرئيسية", "Home"), main.ToString());
    }

    static int Count(Seed seed, int category) => seed.Courses.Count(c => c.Categories.Contains(category));

    static string Page(State state, HttpRequest r, SitePage page, bool ar)
    {
        var seed = state.Seed;
        var t = (string a, string e) => ar ? a : e;
        switch (page)
        {
            case SitePage.Home: return Home(state, r, ar);
            case SitePage.Instructors:
                return Layout(seed, ar, t("المدربون", "Instructors"), string.Concat(seed.Instructors.Select(p => Card(p, ar))));
            case SitePage.Testimonials:
                return Layout(seed, ar, t("آراء الدارسين", "Testimonials"), string.Concat(seed.Testimonials.Select(v =>
                    $"<article class=\"review-card\"><span class=\"stars__val\">{v.Stars}</span><blockquote>{E(v.Text.In(ar))}</blockquote>" +
                    $"<span class=\"review-card__name\">{E(v.Name.In(ar))}</span><span class=\"review-card__course\">{E(v.Course.In(ar))}</span></article>")));
            case SitePage.Gallery:
                return Layout(seed, ar, t("ألبوم الصور", "Photo album"), string.Concat(seed.Gallery.Select(p =>
                    $"<a data-lightbox=\"{p.Image}\" data-alt=\"{E(p.Caption.In(ar))}\"><img src=\"{p.Image}\" alt=\"{E(p.Caption.In(ar))}\"></a>")));
            case SitePage.Library:
                return Layout(seed, ar, t("المكتبة", "Library"), string.Concat(seed.Books.Select(b =>
                    $"<div class=\"book{(b.Featured ? " book-lead" : "")}\"><img src=\"{b.Cover}\" alt=\"\"><h3>{E(b.Title.In(ar))}</h3>" +
                    $"<p class=\"book__meta\">{E(b.Meta.In(ar))}</p><a href=\"{b.File}\">{t("تحميل", "Download")}</a></div>")));
            case SitePage.Verify:
                return Layout(seed, ar, t("التحقق من الشهادات", "Verify a certificate"),
                    $"<script>var cvAjax = {{\"url\":\"/wp-admin/admin-ajax.php\",\"nonce\":\"{state.Nonce(ar)}\"}};</script>" +
                    $"<h1>{t("التحقق من الشهادات", "Verify a certificate")}</h1><form><input name=\"certificate_number\"></form>");
            default:
                var text = seed.Pages[page.ToString()];
                return Layout(seed, ar, text.Title.In(ar), $"<h1>{E(text.Title.In(ar))}</h1><p>{E(text.Body.In(ar))}</p>");
        }
    }

    /// <summary>The page's own content for a signed-in user, or why it can't be shown.</summary>
    static IResult Private(State state, HttpRequest r, Func<Account, bool, (int Status, string Title, string Body)> show)
    {
        var ar = Ar(r);
        var who = state.Who(r);
        var (status, title, body) = who is null
            ? (401, ar ? "تسجيل الدخول" : "Sign in", ar ? "سجّل الدخول من البرنامج علشان تفتح الصفحة دي." : "Sign in from the app to open this page.")
            : show(who, ar);
        return Html(Layout(state.Seed, ar, title, $"<h1>{E(title)}</h1>{body}"), status);
    }

    public static void Map(WebApplication app, State state)
    {
        var seed = state.Seed;
        // Every SitePage at its Arabic and English addresses; a page with one address follows Accept-Language.
        var routes = new Dictionary<string, (SitePage Page, bool? Ar)>(StringComparer.OrdinalIgnoreCase);
        foreach (var page in Enum.GetValues<SitePage>())
        {
            var (arPath, enPath) = page.Paths();
            string Key(string path) => Uri.UnescapeDataString(path.Split('?')[0]);
            routes[Key(arPath)] = (page, arPath == enPath ? null : true);
            routes[Key(enPath)] = (page, arPath == enPath ? null : false);
        }

        // Any name under /img/ gets status 200 and the same fixed PNG bytes, even a name with no
        // picture behind it. A site that serves real files returns the named file, or a 404 when
        // there is none.
        app.MapGet("/img/{**name}", () => Results.Bytes(Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGM4cekOAATcAncvoGGLAAAAAElFTkSuQmCC"), "image/png"));
        // Any name under /files/ likewise gets the one blank page from BlankPdf with status 200,
        // whereas a real download returns the named file or a 404.
        app.MapGet("/files/{**name}", () => Results.Bytes(BlankPdf(), "application/pdf"));

        app.MapGet("/courses/{slug}/", (string slug, HttpRequest r) =>
        {
            var ar = Ar(r);
            return seed.Courses.FirstOrDefault(c => c.Slug == slug) is { } c
                ? Html(Layout(seed, ar, c.Title.In(ar), $"<h1>{E(c.Title.In(ar))}</h1><p>{E(c.Excerpt.In(ar))}</p>{c.Content}"))
                : Results.NotFound();
        });

        app.MapGet("/news/{slug}/", (string slug, HttpRequest r) =>
            seed.Posts.FirstOrDefault(p => p.Slug == slug) is { } post
                ? Html(Layout(seed, Ar(r), post.Title, $"<h1>{E(post.Title)}</h1>{post.Content}"))
                : Results.NotFound());

        // A curriculum item on the site: for the enrolled, or anyone signed in where it is a preview.
        app.MapGet("/{type:regex(^(lesson|quiz|assignment|live)$)}/{slug}/", (string type, string slug, HttpRequest r) =>
            seed.Courses.SelectMany(c => c.Items.Select(i => (Course: c, Item: i))).FirstOrDefault(x => x.Item.Type == type && x.Item.Slug == slug) is { Item: not null } found
                ? Private(state, r, (who, ar) => state.Enrolled(who, found.Course.Id) || found.Item.Preview
                    ? (200, found.Item.Title, (found.Item.Content ?? "") + (type == "quiz" ? $"<p>{(ar ? "الاختبار ده بيتحل من البرنامج." : "This quiz is taken in the app.")}</p>" : ""))
                    : (403, found.Item.Title, $"<p>{(ar ? "اشترك في الدورة الأول." : "Enrol in the course first.")}</p>"))
                : Results.NotFound());

        app.MapGet("/certificate/{course:int}/", (int course, HttpRequest r) => Private(state, r, (who, ar) =>
            state.Certificate(who, course) is { } c
                ? (200, ar ? "شهادتي" : "My certificate", $"<p>{E(c.NameAr)} · {E(c.NameEn)}</p><p>{E(c.Specialization)}</p><p>{E(c.Statement)}</p><p><b>{E(c.Number)}</b></p>")
                : (404, ar ? "شهادتي" : "My certificate", $"<p>{(ar ? "الشهادة بتصدر لما تخلّص الدورة." : "The certificate is issued once you finish the course.")}</p>")));

        // Stands in for billing: shows the order, takes no payment and never enrols.
        app.MapGet("/checkout/", (int course, HttpRequest r) => Private(state, r, (who, ar) =>
            seed.Course(course) is { Free: false } c
                ? (200, ar ? "إتمام الاشتراك" : "Checkout",
                    $"<p>{E(c.Title.In(ar))}: <b>{c.Price:0.##} EGP</b></p><form method=\"post\" action=\"/checkout/\"><input type=\"hidden\" name=\"course\" value=\"{c.Id}\">" +
                    $"<button>{(ar ? "ادفع" : "Pay")}</button></form>")
                : (404, ar ? "إتمام الاشتراك" : "Checkout", $"<p>{(ar ? "مفيش حاجة للدفع هنا." : "There is nothing to pay here.")}</p>")));
        app.MapPost("/checkout/", (HttpRequest r) => Private(state, r, (who, ar) =>
            (402, ar ? "لم يتم الدفع" : "Not paid", $"<p>{(ar ? "الموقع البديل ده مش بيستقبل مدفوعات، ومفيش اشتراك اتعمل." : "This stand-in takes no payments; you have not been enrolled.")}</p>")));

        app.MapGet("/{**path}", (string? path, HttpRequest r) =>
        {
            var key = "/" + (path ?? "").Trim('/') + (string.IsNullOrEmpty(path?.Trim('/')) || path.EndsWith(".php") ? "" : "/");
            return routes.TryGetValue(key, out var found)
                ? Html(Page(state, r, found.Page, found.Ar ?? Ar(r)))
                : Html(Layout(seed, Ar(r), "404", "<h1>404</h1>"), 404);
        });
    }

    /// <summary>A valid PDF of one blank page.</summary>
    static byte[] BlankPdf()
    {
        string[] objects = ["<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] >>"];
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets) pdf.Append($"{offset:0000000000} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
