/*
 * Shows one lesson, fetched by id through a LoadView that calls the API, records the title,
 * refreshes the chrome and then builds the page. Build stacks several sections in order: an
 * in-place video or a website link, the title, a completion control for signed-in users, the HTML
 * article, attachment cards and previous/next buttons. It then wraps the stack in a scroller. The
 * video view is kept in a field so it can be stopped when the page is hidden.
 */
using System.Windows;
using System.Windows.Controls;
using DrariDor.Data;
using DrariDor.UI;
using static DrariDor.UI.Ui;

namespace DrariDor.Pages;

/// <summary>A lesson: video on top, then the article with its files and prev/next navigation.</summary>
public sealed class LessonPage : PageView
{
    readonly int id;
    VideoView? video;

    public LessonPage(int id)
    {
        this.id = id;
        // The title is set before ChromeChanged so the refreshed chrome reads the lesson's own
        // title rather than the fallback.
        view = new LoadView<Lesson>(() => M.Api.Lesson(id), (lesson, _) =>
        {
            title = lesson.Title;
            ChromeChanged();
            return Build(lesson);
        });
        Content = view;
    }

    /// <summary>
    /// Until the load finishes, title is empty and the localized "Lesson" label is shown instead.
    /// </summary>
    public override string Title => title.Length > 0 ? title : L.T("الدرس", "Lesson");
    public override Task Ready => view.Ready;

    readonly LoadView<Lesson> view;
    string title = "";

    /// <summary>
    /// Only the playable-video path assigns video, so for other lessons this does nothing.
    /// </summary>
    public override void OnHidden() => video?.Stop();

    UIElement Build(Lesson lesson)
    {
        var stack = new Stack { Spacing = 18 };

        // Video first, played in place when the link allows it, otherwise a link to the website
        if (lesson.Video is { } video)
        {
            // When the link is not playable, a black 16:9 box holds a button that opens the lesson
            // link on the website with signedIn set to true.
            if (VideoLinks.Playable(video))
            {
                this.video = new VideoView(video);
                stack.Children.Add(new AspectBox { Ratio = 16.0 / 9.0, Child = this.video });
            }
            else
            {
                var holder = new Border { Background = System.Windows.Media.Brushes.Black, CornerRadius = new CornerRadius(20) };
                holder.Child = With(Primary(L.T("شاهد الدرس من الموقع", "Watch on the website"), () => R.Web(lesson.Link, lesson.Title, signedIn: true), null, false),
                    b => { b.HorizontalAlignment = HorizontalAlignment.Center; b.VerticalAlignment = VerticalAlignment.Center; });
                stack.Children.Add(new AspectBox { Ratio = 16.0 / 9.0, Child = holder });
            }
        }

        stack.Children.Add(HeadText(lesson.Title, 30));

        // Finished badge, or offer to mark it done
        if (M.Session.User is not null)
        {
            var done = Box(H(8, Glyph(Ic.Completed, 16, "TurqText"), HeadText(L.T("أنهيت الدرس ده", "You finished this lesson"), 15, "TurqText", wrap: false)),
                "TurqSoft", radius: 99, padding: new System.Windows.Thickness(16, 8, 16, 9), borderThickness: 1);
            done.HorizontalAlignment = HorizontalAlignment.Left;

            // The holder lets the button be swapped for the badge in place, without rebuilding the
            // stack.
            var holder = new ContentControl { Focusable = false };
            if (lesson.IsCompleted == true) holder.Content = done;
            else
            {
                // The button is declared before it is assigned so the click handler can capture
                // it. It is disabled during the request to block repeat clicks, and re-enabled
                // with an alert if the call throws.
                System.Windows.Controls.Button? mark = null;
                mark = Primary(L.T("خلّصت الدرس", "Mark as complete"), async () =>
                {
                    mark!.IsEnabled = false;
                    try { await M.Api.CompleteLesson(lesson.Id); holder.Content = done; }
                    catch (Exception ex) { mark.IsEnabled = true; Alert(ApiError.Describe(ex)); }
                }, Ic.Check, false);
                mark.HorizontalAlignment = HorizontalAlignment.Left;
                holder.Content = mark;
            }
            stack.Children.Add(holder);
        }

        if (!string.IsNullOrWhiteSpace(lesson.ContentHtml))
            stack.Children.Add(HtmlView.Build(lesson.ContentHtml!, url => R.Site(url, lesson.Title)));

        if (lesson.Attachments is { Count: > 0 } files)
        {
            stack.Children.Add(Divider());
            stack.Children.Add(HeadText(L.T("ملفات الدرس", "Lesson files"), 19));

            foreach (var file in files)
            {
                // The name falls back from the title to the file name of an absolute URL's path,
                // so a path ending in notes.pdf gives "notes.pdf". If the URL is not absolute, the
                // raw URL is used.
                var name = file.Title.Length > 0 ? file.Title
                    : Uri.TryCreate(file.Url, UriKind.Absolute, out var uri) ? Path.GetFileName(uri.LocalPath) : file.Url;

                // Empty parts are dropped, so ext "pdf" and size "2 MB" give "PDF · 2 MB", while
                // only one of them gives that part alone, with no separator.
                var meta = string.Join(" · ",
                    new[] { file.Ext?.ToUpperInvariant() ?? "", file.Size ?? "" }.Where(x => x.Length > 0));

                var badge = Box(With(Glyph(Ic.Attach, 16, "CyanText"), g => g.HorizontalAlignment = HorizontalAlignment.Center),
                    "Glass", radius: 12);
                badge.Width = badge.Height = 44;

                stack.Children.Add(Plain(Card(Spread(H(14, badge,
                    V(2, HeadText(name, 16), meta.Length > 0 ? Text(meta, 13, "Muted") : null)),
                    Glyph(Ic.Download, 18, "CyanText"))), () => OpenExternal(file.Url), name));
            }
        }

        if (lesson.Previous is not null || lesson.Next is not null)
        {
            stack.Children.Add(Divider());
            // An empty Grid takes the place of a missing neighbour, so Spread always receives two
            // children.
            stack.Children.Add(Spread(
                lesson.Previous is { } p ? Ghost(L.T("السابق", "Previous"), () => { R.Back(); R.Open(p); }, Ic.Prev) : new Grid(),
                lesson.Next is { } n ? Primary(n.Type == "quiz" ? L.T("الاختبار التالي", "Next quiz") : L.T("الدرس التالي", "Next lesson"),
                    () => { R.Back(); R.Open(n); }, Ic.Next) : new Grid()));
        }

        // The scroll viewer is stored in Scroller and also returned as the LoadView's content.
        return Scroller = Scroll(Contain(stack).M(0, 32, 0, 64));
    }
}
