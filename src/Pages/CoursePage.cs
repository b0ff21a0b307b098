/*
 * Shows one course: a LoadView fetches the course by id, and its builder sets the page title and
 * lays out a header, a content column, an enrollment card and related courses inside one scroll
 * viewer. The page stores the session change counter when it is created, and reloads the whole
 * view when it is shown again after that counter has moved. A width handler moves the enrollment
 * card between a side column and a row under the header. The curriculum keeps a set of open topic
 * ids and rebuilds its list after every toggle. Action picks the card's main button from
 * enrollment, progress, sign-in and price.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using DrariDor.Data;
using DrariDor.UI;

namespace DrariDor.Pages;

/// <summary>Course details: intro video, highlights, curriculum, audience and enrollment flow.</summary>
public sealed class CoursePage : PageView
{
    /// <summary>
    /// Course id used for the API fetch.
    /// </summary>
    private readonly int id;
    private LoadView<Course>? view;
    /// <summary>
    /// Counter value at the last load, compared in OnShown to decide whether to reload.
    /// </summary>
    private int seenChanges = M.Session.Changes;
    /// <summary>
    /// Empty until the course arrives, so Title shows the generic label while loading.
    /// </summary>
    private string title = "";

    public override string Title => title.Length > 0 ? title : L.T("الدورة", "Course");
    /// <summary>
    /// Set in the constructor through Load, so it is non-null once the page exists; after a reload
    /// it is the new view's task.
    /// </summary>
    public override Task Ready => view!.Ready;

    /// <summary>
    /// Set only when the header builds a playable intro video; OnHidden stops it.
    /// </summary>
    private VideoView? intro;

    public CoursePage(int id)
    {
        this.id = id;
        // Loading in the constructor gives Ready and Content a value immediately.
        Load();
    }

    private void Load()
    {
        // The builder stores the title before ChromeChanged so the chrome reads the course title,
        // then returns the built tree; the retry argument is not used here.
        view = new LoadView<Course>(() => M.Api.Course(id), (c, retry) =>
        {
            title = c.Title;
            ChromeChanged();
            return Build(c);
        });
        // Replacing Content drops any tree built by an earlier load.
        Content = view;
    }

    public override void OnShown()
    {
        // For example, stored 3 and session 3 returns with no work; session 4 stores 4 and
        // reloads.
        if (seenChanges == M.Session.Changes) return;
        seenChanges = M.Session.Changes;
        Load();
    }

    public override void OnHidden() => intro?.Stop();

    /// <summary>
    /// Header stays in row 0 column 0 and the body in row 2; row 1 is only used by the card in
    /// narrow mode, and the card's placement is set entirely by the size handler.
    /// </summary>
    private UIElement Build(Course c)
    {
        var header = Header(c);
        var body = Body(c);
        var buy = BuyCard(c);

        var page = new Grid();
        page.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Kept as a variable so the size handler can collapse it to zero width.
        var side = new ColumnDefinition { Width = new GridLength(380) };
        page.ColumnDefinitions.Add(side);
        for (var i = 0; i < 3; i++) page.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        Grid.SetRow(body, 2);
        page.Children.Add(header);
        page.Children.Add(body);
        page.Children.Add(buy);

        // From 980px on, the enrollment card gets its own column beside the header and
        // content; narrower, it sits in the first column right below the header.
        page.SizeChanged += (_, e) =>
        {
            // For example, 1200 wide gives a 380 side column with the card in column 1 spanning
            // all three rows; 800 wide collapses that column and puts the card in row 1 under the
            // header.
            var wide = e.NewSize.Width >= 980;
            side.Width = wide ? new GridLength(380) : new GridLength(0);
            Grid.SetColumn(buy, wide ? 1 : 0);
            Grid.SetRow(buy, wide ? 0 : 1);
            Grid.SetRowSpan(buy, wide ? 3 : 1);
            buy.Margin = wide ? new Thickness(32, 0, 0, 0) : new Thickness(0, 28, 0, 0);
            buy.VerticalAlignment = VerticalAlignment.Top;
        };

        // Related courses sit outside the width-limited container; Scroller is set so the base
        // page can reach the scroll viewer.
        var scroll = Ui.Scroll(Ui.V(0, Ui.M(Ui.Contain(page), 0, 32, 0, 0), Related(c)));
        Scroller = scroll;
        return scroll;
    }

    private UIElement Header(Course c)
    {
        const double gap = 10;
        // The separator and the category crumb both depend on Category, so a course with no
        // category ends at "Courses" with no trailing slash.
        var crumb = Ui.H(gap,
            Crumb(L.T("الرئيسية", "Home"), () => R.Show(Section.Home)),
            Ui.Text("/", 14, "Muted"),
            Crumb(L.T("الدورات", "Courses"), () => R.ShowCourses()),
            c.Category is null ? null : Ui.Text("/", 14, "Muted"),
            c.Category is { } cat ? Crumb(cat.Name, () => R.ShowCourses(cat.Id), "CyanText") : null);

        var tags = Ui.H(8,
            c.Category is { } category ? Ui.Pill(category.Name, PillTone.Accent) : null,
            c.Price?.DiscountPercent is { } pct ? Ui.Pill(L.T($"خصم {pct}%", $"{pct}% off"), PillTone.Sale) : null);

        // Entries with an empty value are dropped: a null or zero student count becomes "" and
        // loses its cell. The lesson cell adds quizzes, e.g. 12 lessons and 3 quizzes show 15.
        var facts = new List<(string V, string L)>
        {
            (Format.Hours(c.Duration), L.T("المدة", "Duration")),
            ($"{c.Lessons + c.Quizzes}", L.T("درساً واختباراً", "lessons & quizzes")),
            ($"{c.TopicsCount ?? 0}", L.T("وحدة تدريبية", "units")),
            ((c.StudentsCount ?? 0) > 0 ? $"{c.StudentsCount}" : "", L.T("دارس ملتحق", "students")),
            (L.T("شهادة دولية", "International"), L.T("قابلة للتحقق", "verifiable certificate")),
        }.Where(f => f.V.Length > 0).ToList();

        // One column per remaining fact keeps all stats on a single row.
        var stats = new UniformGrid { Columns = facts.Count };
        for (var i = 0; i < facts.Count; i++)
        {
            // Every cell but the first gets a left border, which draws dividers between cells.
            var cell = new Border { Padding = new Thickness(10, 16, 10, 16), BorderThickness = new Thickness(i == 0 ? 0 : 1, 0, 0, 0) };
            cell.SetResourceReference(Border.BorderBrushProperty, "Line");
            cell.Child = Ui.V(4, Ui.With(Ui.HeadText(facts[i].V, 18, "Text", FontWeights.ExtraBold, wrap: false), t => t.HorizontalAlignment = HorizontalAlignment.Center),
                Ui.With(Ui.Text(facts[i].L, 13, "Muted"), t => t.HorizontalAlignment = HorizontalAlignment.Center));
            stats.Children.Add(cell);
        }

        var stat = Ui.Box(stats, "Elevated", "Line");

        FrameworkElement picture;
        // Falls back to the course image when there is no intro clip or VideoLinks rejects it.
        if (c.IntroVideo is { } clip && VideoLinks.Playable(clip))
        {
            intro = new VideoView(clip, c.Image);
            picture = intro;
        }
        else
        {
            picture = new RemoteImage(c.Image, Stretch.UniformToFill, 20);
        }
        // A 16:9 frame.
        var media = new AspectBox { Ratio = 16.0 / 9, Child = picture };
        return Ui.V(18,
            crumb,
            tags,
            Ui.With(Ui.HeadText(c.Title, 36, "Text", FontWeights.ExtraBold), t => t.LineHeight = 52),
            string.IsNullOrWhiteSpace(c.Excerpt) ? null : Ui.Text(c.Excerpt, 18, "TextSoft", wrap: true),
            stat,
            media);
    }

    /// <summary>
    /// Two-part section heading with a 36 top margin that separates sections.
    /// </summary>
    private static TextBlock SectionTitle(string plain, string accent) =>
        Ui.M(Ui.Accent(Ui.Parts(plain, accent), 28, "Text"), 0, 36, 0, 0);

    /// <summary>
    /// Each section is added only when its data is present; a null list counts as empty.
    /// </summary>
    private UIElement Body(Course c)
    {
        var col = new Stack { Spacing = 18 };

        // Notices about this course are shown inline at the top of the content column.
        foreach (var note in c.Announcements ?? [])
            col.Children.Add(Ui.M(Ui.Box(Ui.H(12,
                Ui.With(Ui.Glyph(Ic.Info, 18, "CyanText"), g => g.VerticalAlignment = VerticalAlignment.Top),
                Ui.V(4, Ui.HeadText(note.Title, 16, "Text"), Ui.Text(note.Text, 14, "TextSoft", wrap: true))), "CyanSoft", "CyanBorder", 16, new Thickness(16), 1), 0, 18, 0, 0));

        if ((c.Benefits ?? []).Count > 0)
        {
            col.Children.Add(SectionTitle(L.T("ماذا", "What you'll"), L.T("ستتعلّم", "learn")));
            var goals = new AdaptiveGrid { MinItemWidth = 280, MaxColumns = 2, Spacing = 14 };
            // The null-forgiving access is safe because the count check above already passed.
            foreach (var item in c.Benefits!)
                goals.Children.Add(Ui.H(10,
                    Ui.With(Ui.Glyph(Ic.Completed, 16, "TurqText"), g => g.VerticalAlignment = VerticalAlignment.Top),
                    Ui.With(Ui.Text(item, 16, "TextSoft", wrap: true), t => t.MaxWidth = 340)));
            col.Children.Add(Ui.Card(goals, 24));
        }

        if (!string.IsNullOrWhiteSpace(c.ContentHtml))
        {
            col.Children.Add(SectionTitle(L.T("نظرة عامة على", "Course"), L.T("الدورة", "overview")));
            // Links inside the HTML open through R.Site with the course title.
            col.Children.Add(HtmlView.Build(c.ContentHtml!, url => R.Site(url, c.Title)));
        }

        if (c.Curriculum is { Count: > 0 })
            col.Children.Add(Curriculum(c));

        if ((c.Audience ?? []).Count > 0)
        {
            col.Children.Add(Ui.M(Ui.HeadText(L.T("لمن هذه الدورة", "Who it's for"), 26, "Text"), 0, 36, 0, 0));
            foreach (var p in c.Audience!)
                col.Children.Add(Ui.H(12, new Ellipse { Width = 8, Height = 8, Fill = Theme.B(Theme.Cyan) }, Ui.Text(p, 17, "TextSoft", wrap: true)));
        }

        if ((c.Reviews ?? []).Count > 0)
        {
            col.Children.Add(SectionTitle(L.T("آراء", "Student"), L.T("الدارسين", "reviews")));
            var reviews = new AdaptiveGrid { MinItemWidth = 300, MaxColumns = 2, Spacing = 16 };
            foreach (var rv in c.Reviews!)
                reviews.Children.Add(ReviewCard((int)Math.Round(rv.Rating), rv.Text, rv.Name));
            col.Children.Add(reviews);
        }

        return col;
    }

    /// <summary>
    /// A student's review: up to five stars, the quoted text, an initial avatar and the
    /// writer's name, with an optional course line under the name.
    /// </summary>
    public static UIElement ReviewCard(int stars, string text, string name, string course = "")
    {
        // The avatar shows the first character of the name; an empty name leaves it blank instead
        // of throwing.
        var avatar = Ui.Box(Ui.With(Ui.HeadText(name.Length > 0 ? name.Substring(0, 1) : "", 16, "CyanText"), t =>
        {
            t.HorizontalAlignment = HorizontalAlignment.Center;
            t.VerticalAlignment = VerticalAlignment.Center;
        }), "CyanSoft", null, 20);
        avatar.Width = 40;
        avatar.Height = 40;

        return Ui.Card(Ui.V(12,
            Ui.H(3, Enumerable.Range(0, Math.Clamp(stars, 0, 5)).Select(_ => (UIElement)Ui.Glyph(Ic.Star, 14, "TurqText")).ToArray()),
            Ui.Lines(Ui.With(Ui.Text(text, 16, "TextSoft", wrap: true), t => { t.LineHeight = 28; t.FlowDirection = Ui.IsRightToLeft(text) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }), 7),
            Ui.H(12, avatar, Ui.V(2, Ui.HeadText(name, 16, "Text", wrap: true), course.Length > 0 ? Ui.Text(course, 14, "CyanText", wrap: true) : null))), 22);
    }

    private UIElement Curriculum(Course c)
    {
        // Null when there is no next item, and then no topic matches it.
        var next = c.NextItem?.Id;
        var topics = c.Curriculum ?? [];
        // The first topic starts open, and so does the topic holding the next item; if that item
        // sits in the third topic, topics one and three open.
        var open = new HashSet<int>();
        for (var i = 0; i < topics.Count; i++)
            if (i == 0 || topics[i].Items.Any(x => x.Id == next)) open.Add(topics[i].Id);

        var list = new Stack { Spacing = 12 };
        // Created with a no-op action; the real handler is attached through Click once Render
        // exists.
        var toggleAll = Ui.Plain(Ui.HeadText("", 15, "CyanText", wrap: false), () => { });
        // Rebuilds the whole list from the open set on every call, so the set is the only state
        // that survives a toggle.
        void Render()
        {
            // The label says collapse when every topic is open and expand otherwise.
            var openAll = topics.All(t => open.Contains(t.Id));
            ((TextBlock)toggleAll.Content).Text = openAll ? L.T("اقفل الكل", "Collapse all") : L.T("افتح الكل", "Expand all");

            list.Children.Clear();
            for (var index = 0; index < topics.Count; index++)
            {
                var topic = topics[index];
                var isOpen = open.Contains(topic.Id);

                var number = Ui.Box(Ui.With(Ui.HeadText($"{index + 1}", 15, "CyanText", wrap: true), t => t.HorizontalAlignment = HorizontalAlignment.Center),
                    "CyanSoft", "CyanBorder", 16);
                number.Width = 38; number.Height = 38;

                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var title = Ui.M(Ui.HeadText(topic.Title, 17, "Text", wrap: true), 14, 0, 14, 0);
                title.VerticalAlignment = VerticalAlignment.Center;
                var meta = Ui.H(12,
                    Ui.Box(Ui.HeadText($"{topic.Items.Count}", 13, "Muted", FontWeights.SemiBold, false), "Glass", null, 99, new Thickness(10, 1, 10, 2)),
                    Ui.With(Ui.Glyph(Ic.ChevronDown, 13, "Muted"), g =>
                    {
                        g.RenderTransformOrigin = new Point(.5, .5);
                        // The chevron flips 180 degrees around its centre when the topic is open.
                        g.RenderTransform = new RotateTransform(isOpen ? 180 : 0);
                    }));
                Grid.SetColumn(title, 1);
                Grid.SetColumn(meta, 2);
                grid.Children.Add(number);
                grid.Children.Add(title);
                grid.Children.Add(meta);

                var row = Ui.Plain(Ui.M(grid, 18, 16, 18, 16), () =>
                {
                    // Remove returns false when the id is absent, so this one line toggles the
                    // topic.
                    if (!open.Remove(topic.Id)) open.Add(topic.Id);
                    Render();
                }, topic.Title);

                var group = new Stack();
                group.Children.Add(row);
                if (isOpen)
                {
                    var lessons = new Stack { Margin = new Thickness(12, 0, 12, 12) };
                    foreach (var item in topic.Items) lessons.Children.Add(LessonRow(item, c.Enrolled));
                    group.Children.Add(lessons);
                }

                var box = Ui.Box(group, border: "Line");
                // The casts assume the Glass and Page resources are solid brushes.
                box.Background = new LinearGradientBrush(
                    ((SolidColorBrush)Theme.Get("Glass")).Color,
                    ((SolidColorBrush)Theme.Get("Page")).Color, 45);
                list.Children.Add(box);
            }
        }

        toggleAll.Click += (_, _) =>
        {
            // All open closes everything; any closed topic opens all of them.
            if (topics.All(t => open.Contains(t.Id))) open.Clear();
            else foreach (var t in topics) open.Add(t.Id);
            Render();
        };
        Render();

        // Counts only course items typed "lesson", so quizzes and other types are left out of the
        // lessons figure.
        var items = c.Items.Where(i => i.Type == "lesson").ToList();
        var heading = Ui.Spread(Ui.V(6,
            Ui.Accent(Ui.Parts(L.T("محتوى", "Course"), L.T("الدورة", "content")), 28, "Text"),
            Ui.Text(L.T($"{topics.Count} وحدة · {items.Count} دروس", $"{topics.Count} units · {items.Count} lessons"), 14, "Muted", wrap: true)),
            toggleAll, VerticalAlignment.Center);
        return Ui.M(Ui.V(18, heading, list), 0, 36, 0, 0);
    }

    private UIElement LessonRow(CurriculumItem item, bool enrolled)
    {
        // Unknown item types fall back to the library icon.
        var icon = item.Type switch
        {
            "lesson" => Ic.Play,
            "quiz" => Ic.Help,
            "assignment" => Ic.Document,
            "live" => Ic.Video,
            _ => Ic.Library,
        };

        var dot = Ui.Box(Ui.With(Ui.Glyph(icon, 12, "CyanText"), g => g.HorizontalAlignment = HorizontalAlignment.Center), "Glass", null, 15);
        dot.Width = 30; dot.Height = 30;

        // A quiz gets its label; other items show their running time when they have one.
        UIElement? detail = item.Type == "quiz"
            ? Ui.Box(Ui.HeadText(L.T("اختبار", "Quiz"), 12, "TurqText", wrap: false), "TurqSoft", null, 99, new Thickness(10, 2, 10, 3))
            : item.DurationSeconds is > 0 and var seconds ? Ui.Ltr(Ui.Text(Format.Clock(seconds), 14, "Muted", wrap: false)) : null;

        // Done wins over locked, and locked over preview; the preview pill only appears to users
        // who are not enrolled.
        UIElement? marker = item.Done
            ? Ui.Glyph(Ic.Completed, 16, "TurqText")
            : item.Locked
                ? Ui.Glyph(Ic.Lock, 14, "Muted")
                : item.IsPreview == true && !enrolled ? Ui.Pill(L.T("معاينة", "Preview"), PillTone.Accent) : null;

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var title = Ui.M(Ui.Text(item.Title, 16, "TextSoft", wrap: true), 12, 0, 12, 0);
        title.VerticalAlignment = VerticalAlignment.Center;
        var right = Ui.H(12, detail, marker);
        Grid.SetColumn(title, 1);
        Grid.SetColumn(right, 2);
        grid.Children.Add(dot);
        grid.Children.Add(title);
        grid.Children.Add(right);

        // A transparent background, unlike a null one, lets the whole row take clicks, not just
        // its text and icons.
        var row = new Border
        {
            Child = grid,
            Padding = new Thickness(10, 11, 10, 11),
            Background = Brushes.Transparent,
        };

        // Locked items show an enrollment notice instead of opening.
        return Ui.Plain(row, () =>
        {
            if (item.Locked)
                Ui.Alert(L.T("اشترك في الدورة علشان تفتح المحتوى ده.", "Enroll in the course to open this."));
            else
                R.Open(item);
        }, item.Title);
    }

    private sealed record CourseAction(string Label, string? Glyph, Func<Task> Run);

    /// <summary>
    /// Checks run in order and the first match wins: certificate when completed, finish when
    /// allowed at 100 percent, start or continue when a next item exists, nothing for other
    /// enrolled cases, sign-in for guests, free enrollment when there is no price or it is free,
    /// checkout when a buy link exists, otherwise nothing.
    /// </summary>
    private CourseAction? Action(Course c)
    {
        var user = M.Session.User;
        if (c.Enrolled && c.Progress?.IsCompleted == true)
            return new CourseAction(L.T("شهادتي", "My certificate"), Ic.Certificate, () => { R.Web(c.CertificateUrl ?? c.Link, L.T("شهادتي", "My certificate"), signedIn: true); return Task.CompletedTask; });
        if (c.Enrolled && c.CanComplete == true && (c.Progress?.Percent ?? 0) >= 100)
            return new CourseAction(L.T("إنهاء الدورة", "Finish course"), Ic.Completed, () => M.Api.CompleteCourse(c.Id));
        if (c.Enrolled && c.NextItem is { } next)
            return new CourseAction((c.Progress?.Percent ?? 0) == 0 ? L.T("ابدأ التعلّم", "Start learning") : L.T("كمّل التعلّم", "Continue learning"),
                Ic.Play, () => { R.Open(next); return Task.CompletedTask; });
        if (c.Enrolled) return null;

        if (user is null)
            return new CourseAction(L.T("سجّل في الدورة", "Enroll in the course"), null, () => { R.Login(); return Task.CompletedTask; });
        if (c.Price is null || c.Price.Free)
            return new CourseAction(L.T("سجّل في الدورة مجاناً", "Enroll for free"), null, () => M.Api.Enroll(c.Id));
        return c.Price.BuyUrl is { } u ? new CourseAction(L.T("سجّل في الدورة", "Enroll in the course"), null, () => { R.Web(u, L.T("إتمام الاشتراك", "Checkout"), signedIn: true); return Task.CompletedTask; }) : null;
    }

    /// <summary>
    /// Empty text yields an empty Grid, so a blank duration leaves no icon row.
    /// </summary>
    private static UIElement Included(string glyph, string text) => text.Length == 0 ? new Grid() : Ui.H(12,
        Ui.With(Ui.Glyph(glyph, 15, "CyanText"), g => g.Width = 20),
        Ui.Text(text, 16, "TextSoft", wrap: true));

    private FrameworkElement BuyCard(Course c)
    {
        // Enrolled users with progress see their progress line; everyone else sees the price and,
        // when set, the saving in the price's currency.
        UIElement action = c.Enrolled && c.Progress is { } done
            ? Ui.V(10, Ui.HeadText(L.T("أنت مشترك في الدورة", "You're enrolled"), 18, "TurqText"), Ui.ProgressLine(done.Percent, done.IsCompleted))
            : Ui.V(8, Ui.PriceBlock(c.Price), c.Price?.Saving is { } saving ? Ui.HeadText(L.T("وفّر ", "Save ") + Format.Money(saving, c.Price!.Currency), 15, "TurqText") : null);

        var offer = new Border { Child = action, Padding = new Thickness(24) };
        // The tinted glow is anchored at the top-right corner of the offer area.
        offer.Background = new RadialGradientBrush(Theme.C(0x30BEF0, .14), Colors.Transparent)
        {
            Center = new Point(1, 0), GradientOrigin = new Point(1, 0), RadiusX = 1, RadiusY = 1.4
        };
        var buttons = new Stack { Spacing = 12 };
        var cta = Action(c);
        if (cta is not null)
        {
            // Declared before assignment so the click handler can refer to its own button.
            Button? button = null;
            button = Ui.Primary(cta.Label, async () =>
            {
                // Disabling during the run prevents a second click from starting the action twice;
                // failures are reported through ApiError.Describe and the button is enabled again
                // either way.
                button!.IsEnabled = false;
                try { await cta.Run(); } catch (Exception e) { Ui.Alert(ApiError.Describe(e)); }
                button.IsEnabled = true;
            }, glyph: cta.Glyph);
            buttons.Children.Add(button);
        }
        buttons.Children.Add(Ui.WhatsAppButton(L.T("اسأل عن الدورة", "Ask about the course"),
            () => Ui.OpenExternal(Contact.WhatsApp(L.T("السلام عليكم، أرغب في الاستفسار عن: " + c.Title, "Hello, I'd like to ask about: " + c.Title)))));
        buttons.Children.Add(Ui.M(Ui.V(10,
            Included(Ic.Play, L.T($"{c.Lessons} دروس", $"{c.Lessons} lessons")),
            Included(Ic.Clock, Format.Hours(c.Duration)),
            Included(Ic.Certificate, L.T("شهادة معتمدة قابلة للتحقق", "Accredited, verifiable certificate")),
            Included(Ic.Globe, L.T("وصول من أي جهاز", "Access from any device"))), 0, 6, 0, 0));
        buttons.Children.Add(Ui.With(Ui.Text(L.T("للاستفسار عن مواعيد المجموعات القادمة تواصل معنا.", "Contact us for the next groups' dates."), 13, "Muted", wrap: true),
            t => { t.TextAlignment = TextAlignment.Center; t.HorizontalAlignment = HorizontalAlignment.Center; }));

        var card = Ui.Box(Ui.V(0, offer, Ui.Divider(), Ui.M(buttons, 24)), "Card", "LineStrong", 20);
        // The clip follows each resize and uses the box's 20 radius, so the gradient does not
        // spill past the rounded corners.
        card.SizeChanged += (_, e) => card.Clip = new RectangleGeometry(new Rect(e.NewSize), 20, 20);
        return card;
    }

    private UIElement Related(Course c)
    {
        // At most three known courses sharing the current category, excluding this course; with no
        // category, the null id matches nothing.
        var items = M.KnownCourses.Where(o => o.Id != c.Id && (o.Categories ?? []).Any(x => x.Id == c.Category?.Id)).Take(3).ToList();
        // Without related courses the band is replaced by a 56-high spacer that keeps bottom
        // spacing.
        if (c.Category is not { } cat || items.Count == 0) return new Grid { Height = 56 };
        var grid = new AdaptiveGrid { MinItemWidth = 320, MaxColumns = 3, Spacing = 20 };
        // Each card pushes a fresh CoursePage for that course.
        foreach (var r in items) grid.Children.Add(Ui.CourseCard(r, () => R.Push(new CoursePage(r.Id))));

        var border = new Border { Child = Ui.M(Ui.Contain(Ui.V(28,
            Ui.SectionHead(new(L.T("من نفس المسار", "From the same track"), Ui.Parts(L.T("دورات", "Related"), L.T("ذات صلة", "courses"))),
                L.T("كل دورات المسار", "All courses in this track"), () => R.ShowCourses(cat.Id)),
            grid)), 0, 56, 0, 64), Margin = new Thickness(0, 56, 0, 0) };
        // A resource reference, so the band follows theme changes.
        border.SetResourceReference(Border.BackgroundProperty, "Band");
        return border;
    }

    /// <summary>
    /// Breadcrumb link; muted unless another brush name is given.
    /// </summary>
    internal static UIElement Crumb(string text, Action go, string brush = "Muted") => Ui.Plain(Ui.Text(text, 14, brush, wrap: false), go);
}
