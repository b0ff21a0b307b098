/*
 * Three pages: a grid of blog posts, a detail page for one post, and the signed-in user's course
 * list. The post grid stores what it fetched in M.KnownPosts, so the detail page can usually find
 * its post by id without another request. A detail page opened with only an id refetches the list
 * and refreshes that same cache. The learning page rebuilds only when M.Session.Changes differs
 * from the value it last saw, showing a sign-in prompt when there is no user and a loader for the
 * user's courses otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DrariDor.Data;
using DrariDor.UI;

namespace DrariDor.Pages;

public sealed class ArticlesPage : ListPage<Post>
{
    public override string Title => L.T("المقالات", "Articles");
    protected override async Task<IReadOnlyList<Post>> Load()
    {
        var posts = await M.Site.Posts();
        // Keeping the fetched list lets ArticlePage resolve a post by id straight from memory.
        M.KnownPosts = posts.ToList();
        return posts;
    }

    protected override UIElement Head() => Ui.SectionHead(new Heading(
        L.T("المدونة", "Blog"),
        Ui.Parts(L.T("مقالات", "Articles"), L.T("المعهد", "& news"))));

    protected override UIElement Body(IReadOnlyList<Post> items) =>
        Grid(320, 3, items.Select(p =>
        {
            // A post with no image gets no 16:9 banner, and an empty excerpt adds no excerpt text,
            // so each card only holds the fields the post actually has.
            var card = Ui.Box(Ui.V(0,
                p.Image == null ? null : new AspectBox
                {
                    Ratio = 16.0 / 9,
                    Child = new RemoteImage(p.Image, System.Windows.Media.Stretch.UniformToFill, 0),
                },
                Ui.M(Ui.V(8,
                    Ui.With(Ui.Ltr(Ui.Text(p.Date, 13, "Muted")),
                        t => t.HorizontalAlignment = System.Windows.HorizontalAlignment.Left),
                    Ui.Lines(Ui.HeadText(p.Title, 18), 3),
                    p.Excerpt.Length > 0 ? Ui.Lines(Ui.Text(p.Excerpt, 15, "Muted"), 3) : null), 18)),
                "Card", "Line", 20, null, 1);
            // clip the box so the image follows the card's rounded corners
            card.SizeChanged += (_, e) => card.Clip = new System.Windows.Media.RectangleGeometry(
                new System.Windows.Rect(e.NewSize), 20, 20);
            // Clicking a card pushes a new ArticlePage built from this post's id, which then looks
            // the post up again through the cache.
            return Ui.Plain(card, () => PageView.R.Push(new ArticlePage(p.Id)), p.Title);
        }));
}

/// <summary>
/// Shows one post identified only by its id. The Title getter falls back to the generic label while
/// the post is still loading.
/// </summary>
public sealed class ArticlePage : PageView
{
    public override string Title => title.Length > 0 ? title : L.T("المقالات", "Articles");
    public override Task Ready => view.Ready;

    readonly LoadView<Post> view;
    string title = "";

    public ArticlePage(int id)
    {
        // deep links arrive as bare ids, so the list is fetched when the post isn't known yet
        view = new LoadView<Post>(async () =>
            {
                // The cache filled by ArticlesPage or by an earlier detail page avoids any request
                // when the id is already known.
                var known = M.KnownPosts.FirstOrDefault(p => p.Id == id);
                if (known != null) return known;
                var posts = await M.Site.Posts();
                M.KnownPosts = posts.ToList();
                // If even the freshly fetched list lacks the id, the loader fails with a not_found
                // ApiError carrying status 404.
                return posts.FirstOrDefault(p => p.Id == id)
                    ?? throw new ApiError("not_found", L.T("المقال مش موجود.", "Article not found."), 404);
            },
            (post, _) =>
            {
                // The title is stored before ChromeChanged() is called, so the Title getter
                // already returns the post's title by the time that call runs.
                title = post.Title;
                ChromeChanged();
                // Links inside the post HTML are routed to PageView.R.Site together with the post
                // title.
                var panel = Ui.V(16,
                    post.Image == null ? null : new AspectBox
                    {
                        Ratio = 16.0 / 9,
                        Child = new RemoteImage(post.Image, System.Windows.Media.Stretch.UniformToFill, 20),
                    },
                    Ui.HeadText(post.Title, 32),
                    Ui.With(Ui.Ltr(Ui.Text(post.Date, 14, "Muted")),
                        t => t.HorizontalAlignment = System.Windows.HorizontalAlignment.Left),
                    HtmlView.Build(post.ContentHtml, url => PageView.R.Site(url, post.Title)));
                // The scroll view is assigned to Scroller as well as returned as the loaded
                // content.
                return Scroller = Ui.Scroll(Ui.M(Ui.Contain(panel, 860, 32), 0, 40, 0, 64));
            });
        Content = view;
    }
}

public sealed class LearningPage : PageView
{
    public override string Title => L.T("دوراتي", "My learning");

    /// <summary>
    /// It starts at -1 so the first OnShown builds the page, unless M.Session.Changes is itself -1.
    /// </summary>
    int seenChanges = -1;
    public override Task Ready => ready;
    Task ready = Task.CompletedTask;

    public override void OnShown()
    {
        // Showing the page again with an unchanged session keeps the existing content and the
        // existing Ready task.
        if (seenChanges == M.Session.Changes) return;
        seenChanges = M.Session.Changes;
        if (M.Session.User is not { } me)
        {
            Content = Ui.EmptyState(Ic.Contact,
                L.T("سجّل الدخول بحساب الموقع علشان تشوف دوراتك وتكمّل من مكان ما وقفت.",
                    "Sign in with your website account to see your courses."),
                Ui.H(12, Ui.Primary(L.T("تسجيل الدخول", "Sign in"), PageView.R.Login),
                    Ui.Ghost(L.T("حساب جديد", "Create an account"),
                        () => PageView.R.Push(new RegisterPage()))));
            // Ready is reset here so it no longer points at a loader from an earlier signed-in
            // build.
            ready = Task.CompletedTask;
            return;
        }
        var view = new LoadView<System.Collections.Generic.List<Course>>(
            M.Api.MyCourses,
            (list, reload) =>
            {
                var head = Ui.Spread(
                    Ui.V(10, Ui.Eyebrow(L.T("حسابي", "My account")),
                        Ui.Accent(Ui.Parts(L.T("أهلاً،", "Hello,"), me.Name), 32)),
                    Ui.Ghost(L.T("تسجيل الخروج", "Sign out"),
                        async () => await M.Api.Logout(), "\uF3B1"),
                    System.Windows.VerticalAlignment.Center);
                UIElement body;
                if (list.Count == 0)
                    body = Ui.EmptyState(Ic.Courses,
                        L.T("لسه مشتركتش في أي دورة.", "You haven't enrolled in a course yet."),
                        Ui.Primary(L.T("تصفّح الدورات", "Browse courses"),
                            () => PageView.R.ShowCourses()));
                else
                {
                    var grid = new AdaptiveGrid { MinItemWidth = 320, MaxColumns = 3, Spacing = 20 };
                    // OrderBy is stable, so unfinished courses come first and each group keeps the
                    // API's order. A null Progress counts as unfinished. Example: [A done, B, C
                    // done] becomes B, A, C.
                    foreach (var c in list.OrderBy(c => c.Progress?.IsCompleted == true ? 1 : 0))
                        grid.Children.Add(Ui.CourseCard(c, () => PageView.R.Push(new CoursePage(c.Id))));
                    body = grid;
                }
                var scroll = Ui.Scroll(Ui.M(Ui.Contain(Ui.V(32, head, body), 1180, 32), 0, 48, 0, 64));
                Scroller = scroll;
                return scroll;
            });
        // Ready now waits on the course fetch rather than the completed task.
        ready = view.Ready;
        Content = view;
    }
}
