/*
 * Turns the site's fetched HTML pages and JSON responses into the records the app displays. Html
 * wraps a parsed document with its address in a Page, and the extension helpers (First, All,
 * Plain, Attr, Abs) are what every section reader uses to query elements, flatten text and resolve
 * addresses against that page. Home walks the direct children of main and hands each one to the
 * first reader whose marker classes it carries. Posts and Certificate catch JsonException
 * themselves, while Chat lets it reach the caller. One static HtmlParser is shared by Html and
 * PlainText.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using AngleSharp.Text;

namespace DrariDor.Data;

/// <summary>
/// Pulls structured content out of the site's rendered HTML and JSON answers.
/// </summary>
public static class Parse
{
    /// <summary>
    /// Built once and reused for every document this class parses.
    /// </summary>
    static readonly HtmlParser Parser = new();

    /// <summary>
    /// The address is stored with the document so that Abs can later resolve relative src and href
    /// values against it.
    /// </summary>
    public static Page Html(string html, string address) => new(Parser.ParseDocument(html), address);

    // ---- Low-level queries ---------------------------------------------

    public static IElement? First(this IElement e, string css) => e.QuerySelector(css);

    /// <summary>
    /// The matches are copied into a list so callers can index them and enumerate them more than
    /// once.
    /// </summary>
    public static IReadOnlyList<IElement> All(this IElement e, string css) =>
        e.QuerySelectorAll(css).ToList();

    /// <summary>
    /// Every run of whitespace, including tabs and newlines, becomes one space before trimming, so
    /// "  Intro\n\t to   C# " reads "Intro to C#". Null text content yields "".
    /// </summary>
    public static string Plain(this INode e) =>
        Regex.Replace(e.TextContent ?? "", @"\s+", " ").Trim();

    /// <summary>
    /// A missing attribute reads as "", so callers test Length rather than null.
    /// </summary>
    public static string Attr(this IElement e, string name) => e.GetAttribute(name) ?? "";

    public static bool HasClass(this IElement e, string name) => e.ClassList.Contains(name);

    public static string Abs(this IElement e, string attribute, string address)
    {
        var raw = e.Attr(attribute).Trim();
        // An absent or whitespace-only attribute gives "", which callers treat as "no value".
        if (raw.Length == 0) return "";
        // If the value cannot be combined with the base, the trimmed raw text is returned
        // unchanged.
        return Uri.TryCreate(new Uri(address), raw, out var u) ? u.ToString() : raw;
    }

    /// <summary>
    /// Returns the first match of css as a label and address pair. It is null when nothing matches
    /// or the href resolves to "", so a section gets no button instead of one with no target.
    /// </summary>
    static SiteLink? Link(IElement root, string css, string address)
    {
        var a = root.First(css);
        if (a == null) return null;
        var href = a.Abs("href", address);
        return href.Length == 0 ? null : new SiteLink(a.Plain(), href);
    }

    /// <summary>
    /// Strips markup from a rendered HTML fragment, leaving the words behind.
    /// </summary>
	public static string PlainText(string html)
    {
        // Wrapping the fragment in body makes it parse as body content, and the parser decodes
        // entities such as &amp; along the way. HtmlDecode is used only if no body comes back.
        var text = Parser.ParseDocument("<body>" + html + "</body>").Body?.Plain() ?? WebUtility.HtmlDecode(html);
        return text.Trim();
    }

	/// <summary>
	/// Walks up the tree rather than assuming a fixed nesting, nearest ancestor first.
	/// </summary>
	static IEnumerable<IElement> Ancestors(IElement e)
    {
        // Starts at the parent, so e itself is never yielded, and walks lazily up to the root.
        for (var p = e.ParentElement; p != null; p = p.ParentElement)
            yield return p;
    }

    /// <summary>
    /// Items without a .stat__num produce null and are removed by OfType.
    /// </summary>
    public static IReadOnlyList<Stat> Stats(IElement root) =>
        root.All(".stat").Select(s =>
        {
            var num = s.First(".stat__num");
            if (num == null) return null;
            // data-count is the true figure: the visible text can carry display styling.
            var raw = num.Attr("data-count").Length == 0 ? num.Plain() : num.Attr("data-count");
            // An integer is regrouped with invariant separators: data-count "1500" with
            // data-suffix "+" becomes "1,500+". Text that is not an integer, such as "1.5k",
            // passes through as it is.
            var fmt = int.TryParse(raw, out var n) ? n.ToString("N0", System.Globalization.CultureInfo.InvariantCulture) : raw;
            return new Stat(fmt + num.Attr("data-suffix"), s.First(".stat__label")?.Plain() ?? "");
        }).OfType<Stat>().ToList();

    /// <summary>
    /// Cards without a name are dropped, and an empty portrait becomes null. Home passes the page's
    /// own address instead of the default.
    /// </summary>
    public static IReadOnlyList<StaffMember> Instructors(IElement root, string address = "https://training-school.example/") =>
        root.All("article.inst-card").Select(c =>
        {
            var photo = c.First(".inst-card__photo img");
            var portrait = photo?.Abs("src", address) ?? "";
            return new StaffMember(
                c.First(".inst-card__name")?.Plain() ?? "",
                c.First(".inst-card__role")?.Plain() ?? "",
                portrait.Length == 0 ? null : portrait);
        }).Where(m => m.Name.Length > 0).ToList();

    /// <summary>
    /// A rating that is missing or not an integer counts as 5 stars, and reviews with no quote text
    /// are dropped.
    /// </summary>
    public static IReadOnlyList<Review> Reviews(Page page) =>
        page.Root.All("article.review-card").Select(c => new Review(
            int.TryParse(c.First(".stars__val")?.Plain(), out var stars) ? stars : 5,
            c.First("blockquote")?.Plain() ?? "",
            c.First(".review-card__name")?.Plain() ?? "",
            c.First(".review-card__course")?.Plain() ?? ""))
            .Where(r => r.Text.Length > 0).ToList();

    public static IReadOnlyList<GalleryPhoto> Gallery(Page page)
    {
        // Photos are deduplicated by their full-size address, so the same image tiled twice
        // appears once.
        var seen = new HashSet<string>();
        var photos = new List<GalleryPhoto>();
        foreach (var tile in page.Root.All("[data-lightbox]"))
        {
            var thumb = tile.First("img")?.Abs("src", page.Address) ?? "";
            var full = tile.Abs("data-lightbox", page.Address);
            // With no data-lightbox target the thumbnail doubles as the full image, and in the
            // other direction a missing thumbnail reuses the full image. Tiles with neither are
            // skipped.
            if (full.Length == 0) full = thumb;
            if (full.Length == 0 || !seen.Add(full)) continue;
            // data-alt on the tile takes priority over the img alt text.
            var alt = tile.Attr("data-alt").Length > 0 ? tile.Attr("data-alt") : tile.First("img")?.Attr("alt") ?? "";
            photos.Add(new GalleryPhoto(full, thumb.Length == 0 ? full : thumb, alt));
        }
        return photos;
    }

    // ---- Library -------------------------------------------------------

    public static IReadOnlyList<Book> Library(Page page)
    {
        // Scoping to <main> keeps the header's and footer's own links out of the results.
        var main = page.Root.First("main") ?? page.Document.Body ?? page.Root;
        var seen = new HashSet<string>();
        var books = new List<Book>();

        foreach (var anchor in main.All("a[href]"))
        {
            // The query string is cut off and the case lowered before the test, so "Guide.PDF?v=2"
            // counts as a PDF. The test runs on the raw href, but duplicates are checked on the
            // resolved address, so two relative spellings of one file collapse into one entry.
            if (!anchor.Attr("href").Split('?')[0].ToLowerInvariant().EndsWith(".pdf")) continue;
            var url = anchor.Abs("href", page.Address);
            if (!seen.Add(url)) continue;

            // The card is the nearest ancestor of the link that carries both a heading and an image.
            var ancestors = Ancestors(anchor).ToList();
            // With no such ancestor, the link's parent and then the link itself serve as the card.
            var card = ancestors.FirstOrDefault(p => p.First("h1, h2, h3, h4") != null && p.First("img") != null)
                       ?? anchor.ParentElement ?? anchor;

            var title = card.First("h1, h2, h3, h4")?.Plain() ?? "";
            var meta = Regex.Replace(card.First(".book__meta")?.Plain() ?? "", @"\s+", " ");
            var cover = card.First("img")?.Abs("src", page.Address) ?? "";
            // A book is marked lead when the class is on the card, on anything inside it, or on
            // any ancestor of the link.
            var lead = card.HasClass("book-lead") || card.First(".book-lead") != null
                       || ancestors.Any(p => p.HasClass("book-lead"));
            // A card without a heading takes the link text as its title, and an empty cover
            // becomes null.
            books.Add(new Book(title.Length == 0 ? anchor.Plain() : title,
                               cover.Length == 0 ? null : cover, url, meta, lead));
        }
        return books;
    }

    // ---- News ----------------------------------------------------------

    /// <summary>
    /// Reads posts out of a <c>/wp-json/wp/v2/posts</c> response — a bare JSON array.
    /// Malformed input yields the posts read before the fault rather than throwing.
    /// </summary>
	public static IReadOnlyList<Post> Posts(byte[] data)
    {
        var posts = new List<Post>();
        try
        {
            using var json = JsonDocument.Parse(data);
            // A root that is not an array gives an empty list.
            if (json.RootElement.ValueKind != JsonValueKind.Array) return posts;

            foreach (var item in json.RootElement.EnumerateArray())
            {
                // Reads key.rendered, the shape WordPress uses for title, excerpt and content.
                // Anything else gives "".
                string Rendered(string key) =>
                    item.TryGetProperty(key, out var o) && o.ValueKind == JsonValueKind.Object
                    && o.TryGetProperty("rendered", out var r) ? r.GetString() ?? "" : "";

                string? image = null;
                // The first embedded featured-media entry is tried at medium_large, then large,
                // then its full source_url. The image stays null when nothing is embedded.
                if (item.TryGetProperty("_embedded", out var em)
                    && em.TryGetProperty("wp:featuredmedia", out var media)
                    && media.ValueKind == JsonValueKind.Array && media.GetArrayLength() > 0)
                {
                    var first = media[0];
                    // Prefer a scaled size over the full original.
                    if (first.TryGetProperty("media_details", out var details)
                        && details.TryGetProperty("sizes", out var sizes))
                        foreach (var name in new[] { "medium_large", "large" })
                            if (image == null && sizes.TryGetProperty(name, out var size)
                                && size.TryGetProperty("source_url", out var u))
                                image = u.GetString();
                    if (image == null && first.TryGetProperty("source_url", out var full))
                        image = full.GetString();
                }

                // A missing or non-integer id becomes 0. Title and excerpt are stripped to plain
                // text, while content keeps its HTML.
                posts.Add(new Post(
                    item.TryGetProperty("id", out var id) && id.TryGetInt32(out var n) ? n : 0,
                    PlainText(Rendered("title")),
                    // "2025-10-02T12:00:24" → the date only.
                    item.TryGetProperty("date", out var d) ? new string((d.GetString() ?? "").Take(10).ToArray()) : "",
                    PlainText(Rendered("excerpt")),
                    image,
                    item.TryGetProperty("link", out var l) ? l.GetString() ?? "" : "",
                    Rendered("content")));
            }
        }
        catch (JsonException) { /* Return whatever was read before the fault. */ }
        return posts;
    }

    // ---- Certificate verification --------------------------------------

    /// <summary>
    /// Pulls the nonce out of the verification page (<c>cvAjax.nonce</c>),
    /// or failing that from the fallback hidden field. <c>null</c> if neither shape is present.
    /// </summary>
	public static string? CertificateNonce(string html)
    {
        // Patterns are tried in order and the first capture wins. The first needs the nonce inside
        // the cvAjax object literal with no closing brace before it. The second needs name to come
        // before value on the hidden input. Only alphanumeric nonces match.
        foreach (var pattern in new[]
                 {
                     "cvAjax\\s*=\\s*\\{[^}]*\"nonce\"\\s*:\\s*\"([A-Za-z0-9]+)\"",
                     "name=\"cv_nonce\"\\s+value=\"([A-Za-z0-9]+)\"",
                 })
        {
            var m = Regex.Match(html, pattern);
            if (m.Success) return m.Groups[1].Value;
        }
        return null;
    }

    /// <summary>Reads the plugin's JSON answer: either the record's fields or a refusal message.</summary>
    public static CertificateCheck Certificate(byte[] data)
    {
        try
        {
            using var json = JsonDocument.Parse(data);
            var root = json.RootElement;

            // success must be the JSON literal true. A string such as "true" counts as failure.
            var ok = root.TryGetProperty("success", out var s) && s.ValueKind == JsonValueKind.True;
            string Str(string k)
            {
                // Fields are read only from a data object and only when they are strings. Anything
                // else reads as "".
                var d = root.TryGetProperty("data", out var v) ? v : (JsonElement?)null;
                return d is { ValueKind: JsonValueKind.Object } && d.Value.TryGetProperty(k, out var p)
                    && p.ValueKind == JsonValueKind.String ? p.GetString()! : "";
            }

            // A success answer without a certificate number is still treated as not found,
            // carrying data.message as the refusal text.
            if (!ok || Str("certificate_number").Length == 0)
                return new CertificateCheck.NotFound(Str("message"));

            return new CertificateCheck.Found(new Certificate(
                Str("certificate_number"), Str("name_ar"), Str("name_en"),
                Str("specialization"), Str("statement")));
        }
        catch (JsonException)
        {
            // Unparseable JSON becomes a refusal with an empty message.
            return new CertificateCheck.NotFound("");
        }
    }

    /// <summary>
    /// Builds the assistant's reply from the site's answer-building endpoint.
    /// Missing lists become empty ones, so plain-text replies render the same way.
    /// </summary>
    public static ChatMessage Chat(byte[] data)
    {
        // Unlike Posts and Certificate, a JsonException here propagates to the caller.
        using var json = JsonDocument.Parse(data);

        // A missing or non-array list becomes empty. Each entry's fields default to "" through
        // Field.
        IEnumerable<JsonElement> List(JsonElement e, string k) =>
            e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.Array
                ? v.EnumerateArray().ToList() : [];

        var root = json.RootElement;
        return new ChatMessage(false, Field(root, "text"))
        {
            Links = List(root, "links")
                .Select(l => new ChatLink(Field(l, "label"), Field(l, "url"), Field(l, "kind"))).ToList(),
            Cards = List(root, "cards")
                .Select(c => new ChatCard(Field(c, "title"), Field(c, "url"), Field(c, "price"), Field(c, "meta"), Field(c, "buy")))
                .ToList(),
            Chips = List(root, "chips")
                .Select(c => new ChatChip(Field(c, "label"), Field(c, "intent"), Field(c, "q"))).ToList(),
        };
    }

    /// <summary>A string property of a JSON object, or "" when it is absent or not a string.</summary>
    internal static string Field(JsonElement e, string k) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(k, out var v)
        && v.ValueKind == JsonValueKind.String ? v.GetString()! : "";

    // ---- Composite sections --------------------------------------------

    /// <summary>Reads the title as runs — plain, accent-highlighted, second-accent-highlighted.</summary>
    public static Heading Heading(IElement section)
    {
        // The selector returns whichever h2 or h1 comes first in document order, not an h2 by
        // preference.
        var title = section.First("h2, h1");
        var parts = new List<HeadingPart>();
        string subtitle = "";

        if (title != null)
        {
            // Only the title's direct children are read. Text nodes get level 0, and elements get
            // 1 for accent, 2 for accent-2, otherwise 0, with accent winning if both are present.
            // So Learn <span class="accent">faster</span> gives ("Learn", 0) and ("faster", 1).
            // Empty pieces are skipped.
            foreach (var child in title.ChildNodes)
            {
                if (child.NodeType == NodeType.Text)
                {
                    var t = child.Plain();
                    if (t.Length > 0) parts.Add(new HeadingPart(t, 0));
                }
                else if (child is IElement el)
                {
                    var t = el.Plain();
                    if (t.Length == 0) continue;
                    parts.Add(new HeadingPart(t,
                        el.HasClass("accent") ? 1 : el.HasClass("accent-2") ? 2 : 0));
                }
            }
        }

        // The lead is the first <p> among the title's following siblings.
        for (var s = title?.NextElementSibling; s != null; s = s.NextElementSibling)
            if (s.LocalName == "p") { subtitle = s.Plain(); break; }

        // The eyebrow can be anywhere in the section, and a missing title leaves parts empty and
        // subtitle "".
        return new Heading(section.First(".eyebrow")?.Plain() ?? "", parts, subtitle);
    }

    static int? CategoryId(string url)
    {
        // "/courses/?tutor-course-filter-category=42" gives 42. An href without the parameter
        // gives null.
        var m = Regex.Match(url, @"tutor-course-filter-category=(\d+)");
        return m.Success ? int.Parse(m.Groups[1].Value) : null;
    }

    public static IReadOnlyList<HomeSection> Home(Page page)
    {
        var main = page.Root.First("main");
        // A page without main yields no sections.
        if (main == null) return [];
        var addr = page.Address;
        var sections = new List<HomeSection>();

        // Only direct children of main are examined, in document order.
        foreach (var el in main.Children)
        {
            // The branches are tested in order and the first match wins, so a child holding both
            // .course-card and .cat-card becomes Courses. A child matching none stays null and is
            // skipped.
            HomeSection? section = null;

            if (el.HasClass("hero"))
            {
                // Join the h1's .line spans on one line.
                var headline = string.Join(" ", el.All("h1 .line").Select(l => l.Plain()));
                // An empty or missing emblem source becomes a null banner.
                var banner = el.First(".hero__emblem img")?.Abs("src", addr);
                section = new HomeSection.Hero(
                    headline.Length > 0 ? headline : el.First("h1")?.Plain() ?? "",
                    el.First(".hero__seal")?.Plain() ?? "",
                    el.First(".hero__sub")?.Plain() ?? "",
                    Link(el, "a.btn--primary", addr),
                    Link(el, "a.btn--ghost", addr),
                    el.All(".hero__trust .pill").Select(p => p.Plain()).ToList(),
                    // Keep only slides that resolve to an address.
                    el.All(".hero__bg img").Select(i => i.Abs("src", addr)).Where(u => u.Length > 0).ToList(),
                    string.IsNullOrEmpty(banner) ? null : banner);
            }
            else if (el.HasClass("stats"))
                section = new HomeSection.Stats(Stats(el));
            else if (el.First(".course-card") != null)
            {
                // Each card's address comes from its media link, else its title link. Cards with
                // neither are dropped.
                var ids = el.All(".course-card")
                    .Select(c => c.First(".course-card__media") ?? c.First(".course-card__title a"))
                    .Select(a => a?.Abs("href", addr) ?? "")
                    .Where(u => u.Length > 0).ToList();
                // The comma selector takes the first element in document order matching either
                // form.
                section = new HomeSection.Courses(Heading(el), Link(el, ".section-head a.link-arrow, a.link-arrow", addr), ids);
            }
            else if (el.First(".cat-card") != null)
            {
                // The branch is entered for any .cat-card, but only anchor cards are read.
                var tracks = el.All("a.cat-card").Select(c =>
                {
                    var href = c.Abs("href", addr);
                    var photo = c.First("img.cat-card__bg")?.Abs("src", addr) ?? "";
                    // The category id is null when the href carries no filter parameter.
                    return new Track(CategoryId(href), c.First(".cat-card__title")?.Plain() ?? "",
                                     c.First(".cat-card__count")?.Plain() ?? "",
                                     c.First(".cat-card__blurb")?.Plain() ?? "",
                                     photo.Length == 0 ? null : photo, href);
                }).ToList();
                section = new HomeSection.Tracks(Heading(el), tracks);
            }
            else if (el.First(".feature-card") != null)
                section = new HomeSection.Features(Heading(el), el.All(".feature-card").Select(f =>
                {
                    var icon = f.First("img")?.Abs("src", addr) ?? "";
                    return new Feature(f.First("h3")?.Plain() ?? "", f.First("p")?.Plain() ?? "",
                                       icon.Length == 0 ? null : icon);
                }).ToList());
            else if (el.HasClass("album-band"))
            {
                var shots = new List<GalleryPhoto>();
                foreach (var s in el.All(".shot"))
                {
                    var img = s.First("img");
                    if (img == null) continue;
                    // The full image comes from a data-lightbox target inside the shot, else from
                    // the img src.
                    var full = s.First("[data-lightbox]")?.Abs("data-lightbox", addr) ?? "";
                    // Shots without an img are skipped. The caption comes from .shot__cap or
                    // figcaption, and the img alt text is used only when neither exists.
                    shots.Add(new GalleryPhoto(full.Length == 0 ? img.Abs("src", addr) : full,
                        img.Abs("src", addr), s.First(".shot__cap, figcaption")?.Plain() ?? img.Attr("alt")));
                }
                // The title falls back to the band's h2.
                section = new HomeSection.Album(
                    el.First(".album-band__title, h2")?.Plain() ?? "",
                    Link(el, "a.album-band__more", addr), shots);
            }
            else if (el.First(".library-door") != null)
                section = new HomeSection.Library(
                    el.First("h2")?.Plain() ?? "", el.First("p")?.Plain() ?? "",
                    Link(el, "a.btn", addr));
            else if (el.First(".inst-card") != null)
                section = new HomeSection.Instructors(Heading(el),
                    Link(el, ".section-head a.link-arrow, a.link-arrow", addr), Instructors(el, addr));
            else if (el.First(".tst__slide") != null)
                section = new HomeSection.Testimonials(
                    Heading(el),
                    el.All(".tst__slide").Select(t => new Testimonial(
                        t.First(".tst__quote")?.Plain() ?? "",
                        t.First(".tst__name")?.Plain() ?? "",
                        t.First(".tst__role")?.Plain() ?? ""))
                      .Where(t => t.Text.Length > 0).ToList());
            else if (el.First(".cta") != null)
                section = new HomeSection.Cta(Heading(el),
                    Link(el, "a.btn--primary", addr), Link(el, "a.btn--ghost", addr));

            // Sections keep the order of their elements in main.
            if (section != null) sections.Add(section);
        }
        return sections;
    }
}
