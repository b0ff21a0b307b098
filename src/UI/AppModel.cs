using DrariDor.Data;

namespace DrariDor.UI;

/// <summary>
/// The application's shared state: the live session, the HTTP client built on it and the typed wrappers around each
/// endpoint. Held once on <see cref="App"/> so every page reads the same session and course list. The HTTP handler
/// can be supplied by the caller.
/// </summary>
public sealed class AppModel
{
    public Session Session { get; }
    public Http Http { get; }
    public AppApi Api { get; }
    public SiteApi Site { get; }

    /// <summary>
    /// The courses the last list returned; used to turn a site link into a course. Empty until something has
    /// loaded it.
    /// </summary>
    public List<Course> KnownCourses { get; private set; } = [];

    public List<ChatMessage> Chat { get; } = [];

    public List<Post> KnownPosts { get; set; } = [];

    /// <summary>
    /// Each call replaces the catalogue that link lookups match against.
    /// </summary>
    public async Task<List<Course>> Courses() => KnownCourses = await Api.Courses();

    /// <summary>Path identity for matching a site URL against <see cref="KnownCourses"/>.</summary>
    public static string Norm(string url) => url.Split('?')[0].Trim('/').ToLowerInvariant();

    /// <summary>The course a site link points at, from the loaded catalogue; null when it isn't one of them.</summary>
    public int? CourseIdForLink(string url) => KnownCourses.FirstOrDefault(c => Norm(c.Link) == Norm(url))?.Id;

    public AppModel(string siteUrl, HttpMessageHandler? handler = null, bool restoreSession = true)
    {
        // Http is built from this session, so it must exist first.
        Session = new Session(restoreSession);
        Http = new Http(siteUrl, Session, handler);
        Api = new AppApi(Http);
        Site = new SiteApi(Http);
    }
}
