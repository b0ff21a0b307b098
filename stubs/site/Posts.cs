// Stands in for the learning centre's website: the WordPress posts and the certificate check that
// the program reads (wp-json/wp/v2/posts and admin-ajax.php).
using DrariDor.Data;

namespace StandIn;

public static class Posts
{
    public static void Map(WebApplication app, State state)
    {
        var seed = state.Seed;
        app.MapGet("/wp-json/wp/v2/posts", (HttpRequest r, int? per_page, string? _embed) =>
        {
            var site = $"{r.Scheme}://{r.Host}";
            return Results.Json(seed.Posts.OrderByDescending(p => p.Date).Take(Math.Clamp(per_page ?? 10, 1, 100)).Select(p =>
            {
                var post = new Dictionary<string, object>
                {
                    ["id"] = p.Id, ["date"] = p.Date, ["link"] = $"{site}/news/{p.Slug}/",
                    ["title"] = new { rendered = p.Title }, ["excerpt"] = new { rendered = p.Excerpt }, ["content"] = new { rendered = p.Content },
                };
                // Embedded only when asked for, and only for a post that has a picture.
                if (p.Image is not null && _embed is not null)
                    post["_embedded"] = new Dictionary<string, object>
                    {
                        ["wp:featuredmedia"] = new[] { new { source_url = site + p.Image,
                            media_details = new { sizes = new { medium_large = new { source_url = site + p.Image } } } } },
                    };
                return post;
            }));
        });

        // The certificate check takes only a nonce that a verify page issued, and answers in that page's language.
        app.MapPost("/wp-admin/admin-ajax.php", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            if (form["action"] != "verify_certificate") return Results.Text("0", statusCode: 400);
            if (state.NonceLanguage(form["nonce"].ToString()) is not { } ar)
                return Results.Json(new { success = false, data = new { message = "انتهت صلاحية الصفحة، افتحها تاني. / The page has expired; open it again." } });
            return state.Certificate(form["certificate_number"].ToString()) is { } c
                ? Results.Json(new
                {
                    success = true,
                    data = new { certificate_number = c.Number, name_ar = c.NameAr, name_en = c.NameEn, specialization = c.Specialization, statement = c.Statement },
                })
                : Results.Json(new { success = false, data = new { message = ar ? "مفيش شهادة بالرقم ده." : "No certificate with this number." } });
        });
    }
}
