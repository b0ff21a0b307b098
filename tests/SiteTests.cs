/*
 * Reads the site's public pages and JSON through AppModel.Site, each answered by FakeSite from a
 * saved HTML or JSON file. Page registers a page's Arabic or English path from SitePage.Paths(),
 * so each test asks for the page in the language it registered. Assertions pin what the scrapers
 * keep, drop and default: section order, fallbacks for missing pictures or counts, and duplicates
 * skipped. The certificate tests show that the nonce is read from the verify page first and a POST
 * is made only when it is found. The assistant test checks both the reply and the JSON sent.
 */
using System.Text.Json;
using DrariDor.Data;
using Xunit;

namespace DrariDor.Tests;

/// <summary>The pages read from the site's own HTML and JSON, through AppModel.Site.</summary>
public class SiteTests
{
    readonly FakeSite site = new();

    /// <summary>
    /// Picks the page's path for the language out of the Arabic and English pair.
    /// </summary>
    static string Path(SitePage page, Lang lang) => lang == Lang.Ar ? page.Paths().Ar : page.Paths().En;

    FakeSite Page(SitePage page, Lang lang, string file) =>
        site.File("GET " + Uri.UnescapeDataString(Path(page, lang)), file);

    [Fact]
    public async Task Home_reads_every_section_in_the_sites_order()
    {
        Page(SitePage.Home, Lang.Ar, "home.html");

        var sections = await site.App().Site.Home(Lang.Ar);

        // The sections come back in the order the page gives them, one record type per section.
        Assert.Equal(["Hero", "Stats", "Courses", "Tracks", "Features", "Album", "Library", "Instructors", "Testimonials", "Cta"],
            sections.Select(s => s.GetType().Name));
        var hero = Assert.IsType<HomeSection.Hero>(sections[0]);
        Assert.Equal("علوم الرياضة", hero.Title);
        // Image addresses come back absolute, and a picture on another host keeps its own host.
        Assert.Equal(["https://site.test/img/hero-1.jpg", "https://cdn.site.test/hero-2.jpg"], hero.Images);
        Assert.Equal(new SiteLink("سجّل الآن", "https://site.test/login/?tab=register"), hero.Secondary);
        Assert.Equal([new Stat("1,200+", "دارس")], ((HomeSection.Stats)sections[1]).Items);
        var courses = (HomeSection.Courses)sections[2];
        Assert.Equal(["https://site.test/courses/sports-medicine/", "https://site.test/courses/football/"], courses.Links);
        Assert.Equal([new HeadingPart("دبلومات", 0), new HeadingPart("متكاملة", 1)], courses.Heading.Parts);
        Assert.Equal(("الأكثر طلباً", "برامج كاملة"), (courses.Heading.Eyebrow, courses.Heading.Intro));
        // A track with no category link gives a null CategoryId.
        Assert.Equal([7, null], ((HomeSection.Tracks)sections[3]).Items.Select(t => t.CategoryId));
        var album = (HomeSection.Album)sections[5];
        Assert.Equal([new GalleryPhoto("https://site.test/img/full-1.jpg", "https://site.test/img/thumb-1.jpg", "محاضرة"),
            new GalleryPhoto("https://site.test/img/thumb-2.jpg", "https://site.test/img/thumb-2.jpg", "ملعب")], album.Photos);
        Assert.Equal(["دورة ممتازة"], ((HomeSection.Testimonials)sections[8]).Items.Select(t => t.Text));
    }

    [Fact]
    public async Task Home_page_without_main_gives_no_sections()
    {
        site.On("GET /en/", 200, "<html><body><p>Maintenance</p></body></html>");
        // A page without a main element gives an empty list instead of an error.
        Assert.Empty(await site.App().Site.Home(Lang.En));
    }

    [Fact]
    public async Task Instructors_keep_named_cards_with_their_photos()
    {
        Page(SitePage.Instructors, Lang.En, "instructors.html");

        var people = await site.App().Site.Instructors(Lang.En);

        Assert.Equal([new StaffMember("Coach Sam", "Football", "https://site.test/img/coach.jpg"),
            new StaffMember("Dr. Lina", "Sports medicine", null!)], people);
    }

    [Fact]
    public async Task Testimonials_default_to_five_stars_and_drop_empty_quotes()
    {
        Page(SitePage.Testimonials, Lang.Ar, "testimonials.html");

        var reviews = await site.App().Site.Testimonials(Lang.Ar);

        // A quote without a star count gets 5, and an empty course stays "". The expected list has
        // only these two, so a testimonial with no text is left out.
        Assert.Equal([new Review(4, "Clear and practical.", "Omar", "Football coaching"), new Review(5, "Great.", "Huda", "")], reviews);
    }

    [Fact]
    public async Task Gallery_skips_repeated_pictures_and_falls_back_to_the_thumbnail()
    {
        Page(SitePage.Gallery, Lang.En, "gallery.html");

        var photos = await site.App().Site.Gallery(Lang.En);

        Assert.Equal([new GalleryPhoto("https://site.test/img/big-1.jpg", "https://site.test/img/small-1.jpg", "Graduation"),
            new GalleryPhoto("https://site.test/img/only-thumb.jpg", "https://site.test/img/only-thumb.jpg", "Pitch")], photos);
    }

    [Fact]
    public async Task Library_lists_each_pdf_in_main_once()
    {
        Page(SitePage.Library, Lang.Ar, "library.html");

        var books = await site.App().Site.Library(Lang.Ar);

        Assert.Equal([
            new Book("Recovery", "https://site.test/img/cover-1.jpg", "https://site.test/files/recovery.PDF?v=2", "120 pages", true),
            new Book("Nutrition", "https://site.test/img/cover-2.jpg", "https://site.test/files/nutrition.pdf", "", false)], books);
    }

    [Fact]
    public async Task Articles_come_from_the_posts_with_their_featured_picture()
    {
        // The route includes the exact query the posts request uses.
        site.File("GET /wp-json/wp/v2/posts?per_page=30&_embed=wp:featuredmedia", "posts.json");

        var posts = await site.App().Site.Posts();

        Assert.Equal(new Post(11, "Season & plans", "2025-10-02", "What is next", "https://site.test/large.jpg",
            "https://site.test/news/season/", "<p>Body</p>"), posts[0]);
        // A post without featured media gets a null Image.
        Assert.Null(posts[1].Image);
    }

    [Fact]
    public async Task Certificate_found_posts_the_pages_nonce_and_the_trimmed_number()
    {
        Page(SitePage.Verify, Lang.En, "verify.html");
        site.On("POST /wp-admin/admin-ajax.php", 200,
            """{"success": true, "data": {"certificate_number": "AB-12", "name_ar": "منى", "name_en": "Mona", "specialization": "Coaching", "statement": "Passed"}}""");

        var check = await site.App().Site.VerifyCertificate("  AB-12 ", Lang.En);

        Assert.Equal(new CertificateCheck.Found(new Certificate("AB-12", "منى", "Mona", "Coaching", "Passed")), check);
        // The body is form-encoded, with the number trimmed and the nonce taken from the verify
        // page.
        Assert.Equal("action=verify_certificate&certificate_number=AB-12&nonce=abc123", site.Requests[^1].Body);
    }

    [Fact]
    public async Task Certificate_not_found_carries_the_sites_message()
    {
        Page(SitePage.Verify, Lang.Ar, "verify.html");
        site.On("POST /wp-admin/admin-ajax.php", 200, """{"success": false, "data": {"message": "No such certificate"}}""");

        var check = await site.App().Site.VerifyCertificate("ZZ-0", Lang.Ar);

        // success false gives NotFound with the site's message instead of throwing.
        Assert.Equal(new CertificateCheck.NotFound("No such certificate"), check);
    }

    [Fact]
    public async Task Certificate_check_posts_nothing_when_the_page_has_no_nonce()
    {
        // A page with no nonce; the English path is registered as is, without Page's unescaping.
        site.On("GET " + Path(SitePage.Verify, Lang.En), 200, "<html><body>closed</body></html>");

        var error = await Assert.ThrowsAsync<ApiError>(() => site.App().Site.VerifyCertificate("AB-12", Lang.En));

        Assert.Equal("certificate_form", error.Code);
        // The check fails with certificate_form before any POST is sent.
        Assert.DoesNotContain(site.Requests, r => r.Method == "POST");
    }

    [Fact]
    public async Task Assistant_sends_the_question_with_history_and_reads_the_reply()
    {
        site.File("POST /wp-json/oi-chat/v1/ask", "chat.json");

        // History goes in as role and text pairs, oldest first.
        var reply = await site.App().Site.Ask("football?", "", [("user", "hi"), ("assistant", "hello")], Lang.En);

        Assert.Equal("Our football diploma starts soon.", reply.Text);
        Assert.Equal(new ChatCard("Football coaching", "https://site.test/courses/football/", "1,200 EGP", "8 lessons",
            "https://site.test/checkout/?course=2"), Assert.Single(reply.Cards));
        Assert.Equal(new ChatChip("Prices", "courses", ""), Assert.Single(reply.Chips));
        using var sent = JsonDocument.Parse(site.Requests[^1].Body);
        Assert.Equal("en", sent.RootElement.GetProperty("lang").GetString());
        // History is sent as an array of objects in the order given, so index 1 is the assistant's
        // "hello".
        Assert.Equal("hello", sent.RootElement.GetProperty("history")[1].GetProperty("text").GetString());
    }
}
