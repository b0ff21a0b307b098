using System.Windows.Controls;
using DrariDor.Data;

namespace DrariDor.UI;

/// <summary>The base of every page the router shows.</summary>
public abstract class PageView : UserControl
{
    public abstract string Title { get; }

    public ScrollViewer? Scroller { get; protected set; }
    protected static AppModel M => App.Model;
    protected static Router R => App.Router;

    /// <summary>Per-page opt-out for the corner action.</summary>
    public virtual bool ShowWhatsApp => true;

    public virtual void OnShown() { }
    public virtual void OnHidden() { }

    /// <summary>Awaited before the window uncovers a page.</summary>
    public virtual System.Threading.Tasks.Task Ready => System.Threading.Tasks.Task.CompletedTask;

    protected void ChromeChanged()
    {
        // Only the visible page may redraw the window chrome; a page hidden under the stack is
        // ignored.
        if (App.Router.Current == this) App.Window?.RefreshChrome();
    }
}

public sealed class Router
{
    readonly Dictionary<Section, PageView> roots = [];
    readonly List<PageView> stack = [];

    public Section Section { get; private set; }
    /// <summary>
    /// Throws until the first Show has put a page on the stack.
    /// </summary>
    public PageView Current => stack[^1];
    public bool CanGoBack => stack.Count > 1;
    public event Action? Changed;

    /// <summary>
    /// Section roots are built once and reused, so they keep their state across section switches
    /// until Reset.
    /// </summary>
    PageView Root(Section s) => roots.TryGetValue(s, out var p) ? p : roots[s] = s switch
    {
        Section.Courses => new Pages.CoursesPage(),
        Section.Learning => new Pages.LearningPage(),
        Section.Assistant => new Pages.AssistantPage(),
        Section.More => new Pages.MorePage(),
        _ => new Pages.HomePage(),
    };

    public void Show(Section s)
    {
        // Skipped on the very first Show, when there is no page to hide.
        if (stack.Count > 0) Current.OnHidden();
        Section = s;
        // Switching section discards every pushed page.
        stack.Clear();
        stack.Add(Root(s));
        Current.OnShown();
        Changed?.Invoke();
    }

    public void Push(PageView page)
    {
        if (stack.Count > 0) Current.OnHidden();
        stack.Add(page);
        page.OnShown();
        Changed?.Invoke();
    }

    public void Back()
    {
        // At a root page Back does nothing.
        if (stack.Count < 2) return;
        Current.OnHidden();
        stack.RemoveAt(stack.Count - 1);
        Current.OnShown();
        Changed?.Invoke();
    }

    /// <summary>After signing in, drop back past the page that asked to be signed in.</summary>
    public void AfterSignIn()
    {
        while (stack.Count > 1 && Current is Pages.LoginPage or Pages.RegisterPage) stack.RemoveAt(stack.Count - 1);
        // The page uncovered by the sign-in pages is told it is shown again. The last page is
        // never popped, even if it is a sign-in page.
        Current.OnShown();
        Changed?.Invoke();
    }

    /// <summary>
    /// Back to the home section with every section's root page rebuilt and nothing pushed.
    /// </summary>
    public void Reset()
    {
        // Cleared roots force fresh pages. Show hides the page on screen and clears the stack, as
        // for every other way of leaving a page.
        roots.Clear();
        Show(Section.Home);
    }

    public int? CoursesCategory { get; set; }

    public void ShowCourses(int? category = null)
    {
        // Set before Show, so it is already in place when the courses page is shown.
        CoursesCategory = category;
        Show(Section.Courses);
    }

    public void Open(CurriculumItem item) => Open(item.Type, item.Id, item.Link, item.Title);
    public void Open(ItemRef r) => Open(r.Type, r.Id, r.Link, r.Title);

    void Open(string type, int id, string link, string title)
    {
        switch (type)
        {
            case "lesson": Push(new Pages.LessonPage(id)); break;
            case "quiz": Push(new Pages.QuizPage(id)); break;
            default: Web(link, title, signedIn: true); break;     // courses, assignments, discussions
        }
    }

    public void Web(string url, string title, bool signedIn = false) =>
        Push(new Pages.WebPage(url, title, signedIn));

    public void Login() => Push(new Pages.LoginPage());

    /// <summary>
    /// Follow a link on a page — into the app's own view when the address maps to one, otherwise into the in-app
    /// web view; addresses off the site open externally. A course-category filter in the query opens the courses
    /// page on that category.
    /// </summary>
    public void Site(string url, string label)
    {
        string root = App.Model.Http.SiteUrl;
        // A root-relative link such as "/login/" is put under the site root.
        string site = url.StartsWith("/") ? root + url : url;
        if (!site.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !Uri.TryCreate(site, UriKind.Absolute, out Uri? absolute))
        {
            Ui.OpenExternal(site);
            return;
        }

        string path = absolute.AbsolutePath.ToLowerInvariant().Trim('/');
        // For example, path "Courses" becomes "/courses/", and the site root becomes "/".
        string slash = "/" + path + (path.Length == 0 ? "" : "/");
        var query = System.Web.HttpUtility.ParseQueryString(absolute.Query);

        // A category filter wins over whatever path the link has.
        if (int.TryParse(query["tutor-course-filter-category"], out int category)) { ShowCourses(category); return; }

        (SitePage Page, Func<PageView> Make)[] pages =
        [
            (SitePage.Instructors, () => new Pages.InstructorsPage()),
            (SitePage.Testimonials, () => new Pages.TestimonialsPage()),
            (SitePage.Gallery, () => new Pages.GalleryPage()),
            (SitePage.Library, () => new Pages.LibraryPage()),
            (SitePage.Verify, () => new Pages.VerifyPage()),
        ];
        (SitePage _, Func<PageView>? make) = pages.FirstOrDefault(p =>
            slash == SitePages.Paths(p.Page).Ar.ToLowerInvariant() || slash == SitePages.Paths(p.Page).En.ToLowerInvariant());
        // Fixed paths are matched first, then site pages, then known courses. Anything left opens
        // in the web view, not signed in.
        switch (slash)
        {
            case "/courses/" or "/en-courses/": ShowCourses(); break;
            // The same login address opens the registration page when tab=register.
            case "/login/": Push(query["tab"] == "register" ? new Pages.RegisterPage() : new Pages.LoginPage()); break;
            default:
                if (make is not null) Push(make());
                else if (App.Model.CourseIdForLink(site) is int courseId) Push(new Pages.CoursePage(courseId));
                else Web(site, label);
                break;
        }
    }
}
