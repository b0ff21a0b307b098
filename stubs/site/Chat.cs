// Stands in for the learning centre's website: the assistant at /wp-json/oi-chat/v1/ask, answering
// from the seed data in the language asked.
using System.Text.Json;
using System.Text.RegularExpressions;
using DrariDor.Data;

namespace StandIn;

public static class Chat
{
    public sealed record Turn(string? Role, string? Text);
    public sealed record Ask(string? Q, string? Intent, string? Lang, List<Turn>? History, string? Hp);

    static IEnumerable<string> Words(string text) =>
        Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{Nd}]+").Where(w => w.Length >= 3);

    /// <summary>True when a word of the question is, or starts, one of the keywords (Arabic words take prefixes: ال…).</summary>
    static bool Matches(IEnumerable<string> words, IEnumerable<string> keywords) =>
        words.Any(w => keywords.Any(k => w == k.ToLowerInvariant() || w == "ال" + k || w.StartsWith(k.ToLowerInvariant())));

    public static void Map(WebApplication app, State state)
    {
        var seed = state.Seed;
        app.MapPost("/wp-json/oi-chat/v1/ask", (Ask ask, HttpRequest r) =>
        {
            // The trap field: a person never fills it.
            if (!string.IsNullOrEmpty(ask.Hp)) return Results.Json(new { code = "rejected", message = "", data = new { status = 400 } }, statusCode: 400);
            var ar = ask.Lang != "en";
            var site = $"{r.Scheme}://{r.Host}";
            var words = Words(ask.Q ?? "").ToList();
            var topic = seed.Chat.FirstOrDefault(t => t.Intent == ask.Intent)
                ?? (words.Count > 0 ? seed.Chat.FirstOrDefault(t => Matches(words, t.Keywords)) : null);
            var courses = seed.Courses.Where(c => Matches(words, c.Keywords)).ToList();
            if (courses.Count == 0 && topic?.Intent == "courses") courses = seed.Courses;
            var text = topic is not null ? topic.Text.In(ar)
                : courses.Count > 0 ? (ar ? "دي الدورات اللي تناسب سؤالك:" : "These courses match your question:")
                : ar ? "مش لاقي إجابة لسؤالك ده. اختار موضوع من تحت، أو كلمنا على واتساب."
                : "I couldn't find an answer to that. Pick a topic below, or message us on WhatsApp.";

            var cards = courses.Select(c =>
            {
                var link = $"{site}/courses/{c.Slug}/";
                var lessons = c.Items.Count(i => i.Type == "lesson");
                return new
                {
                    title = c.Title.In(ar), url = link,
                    price = c.Free || c.Price is null ? (ar ? "مجاناً" : "Free") : $"{c.Price:#,0} {(ar ? "ج.م" : "EGP")}",
                    meta = ar ? $"{lessons} دروس · {c.Hours} ساعة" : $"{lessons} lessons · {c.Hours} hours",
                    // The app opens the course itself from this link; enrolment and checkout start there.
                    buy = link + "?enrol=1",
                };
            });
            var links = (topic?.Pages ?? []).Select(Enum.Parse<SitePage>).Select(p => new
            {
                label = seed.Pages.TryGetValue(p.ToString(), out var page) ? page.Title.In(ar) : (ar ? "التحقق من الشهادات" : "Verify a certificate"),
                url = site + (ar ? p.Paths().Ar : p.Paths().En), kind = "page",
            });
            var chips = (topic?.Follow ?? seed.Chat.Select(t => t.Intent).ToList())
                .Select(i => seed.Chat.First(t => t.Intent == i)).Select(t => new { label = t.Label.In(ar), intent = t.Intent, q = "" });
            return Results.Json(new { text, links, cards, chips });
        });
    }
}
