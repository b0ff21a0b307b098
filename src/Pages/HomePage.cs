/*
 * Builds the home screen from a list of sections fetched from the site, or from a built-in default
 * list when that fetch fails or returns nothing. The rendered result is a scrolling stack with one
 * band per section and a footer at the end. Course-dependent blocks are rendered at once and then
 * re-rendered through shared callbacks each time a course load finishes. That load runs when the
 * page is shown and the session counter has moved since the last load. Slide and carousel timers
 * are registered centrally so they run only while this page is current.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GradientStop = System.Windows.Media.GradientStop;
using LinearGradientBrush = System.Windows.Media.LinearGradientBrush;
using DrariDor.Data;
using DrariDor.UI;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace DrariDor.Pages;

/// <summary>The marketing home — every piece of text, image and link is served
/// by the site, with the live course list beneath it.</summary>
public sealed class HomePage : PageView
{
    public override string Title => L.T("الرئيسية", "Home");

    /// <summary>
    /// Completes only when the sections have loaded and the first course load has finished, whether
    /// that load succeeded or failed.
    /// </summary>
    public override Task Ready => Task.WhenAll(view.Ready, coursesReady.Task);

    /// <summary>
    /// Re-render callbacks from the course-dependent blocks. LoadCourses runs every entry after
    /// each load, so they must read the current courses and coursesError fields rather than
    /// captured copies.
    /// </summary>
    private readonly List<Action> onCourses = [];
    /// <summary>
    /// Every timer created through Every. OnShown starts them all and OnHidden stops them all.
    /// </summary>
    private readonly List<System.Windows.Threading.DispatcherTimer> timers = [];
    private readonly LoadView<IReadOnlyList<HomeSection>> view;
    private readonly TaskCompletionSource coursesReady = new();
    /// <summary>
    /// Replaced as a whole list by LoadCourses, never mutated in place. Renderers that run before
    /// the first load see it empty.
    /// </summary>
    private List<Course> courses = [];
    /// <summary>
    /// Set when the latest load failed and cleared when a later one succeeds. Only CoursesBlock
    /// shows it, and only when it has no courses to list.
    /// </summary>
    private Exception? coursesError;
    /// <summary>
    /// Starts at -1 so the first OnShown differs from the session counter and triggers a load,
    /// unless that counter is itself -1.
    /// </summary>
    private int seenChanges = -1;

    public HomePage()
    {
        // The loader fetches the sections and Build turns them into the visual tree. The second
        // argument of the builder callback is unused here.
        view = new LoadView<IReadOnlyList<HomeSection>>(LoadSections,
            (sections, _) => Build(sections));
        Content = view;
    }

    private static async Task<IReadOnlyList<HomeSection>> LoadSections()
    {
        // Any exception from the site call drops through to the default list below, so the home
        // screen always has content to render.
        try
        {
            var home = await M.Site.Home(L.Lang);
            // An empty list counts as a failure as well, so a blank response still shows the
            // default hero and course block.
            if (home.Count > 0) return home;
        }
        catch { /* see below */ }
        return Fallback();
    }

    /// <summary>A static default, used only if the page could not be had or was empty.</summary>
    private static IReadOnlyList<HomeSection> Fallback() => new HomeSection[]
    {
        new HomeSection.Hero(
            L.T("أكاديمية نورثويند للتدريب البدني",
                "Northwind Academy of Physical Training"),
            L.T("أول وأقوى منصة رخص تدريبية بالوطن العربي",
                "The Arab world's first coaching-licence platform"),
            L.T("منصتك لعالم الاحتراف", "Your gateway to the professional world"),
            new SiteLink(L.T("استعرض الدورات", "Browse courses"), "/courses/"),
            new SiteLink(L.T("سجّل كدارس جديد", "Register as a student"), "/login/?tab=register"),
            Array.Empty<string>(), Array.Empty<string>(), null),
        new HomeSection.Courses(
            new Heading(L.T("الأكثر طلباً", "Most requested"),
                Ui.Parts(L.T("دبلومات وبرامج", "Diplomas and"),
                         L.T("متكاملة", "programmes")),
                ""),
            new SiteLink(L.T("كل الدورات", "All courses"), "/courses/"),
            Array.Empty<string>()),
    };

    public override void OnShown()
    {
        // Reloads only when the session counter has changed since the last load, so returning to
        // the page does not refetch. Signing in or out does trigger a reload, which updates the
        // continue card.
        if (seenChanges != M.Session.Changes)
        {
            seenChanges = M.Session.Changes;
            LoadCourses();
        }
        // Timers were stopped in OnHidden. They resume here, including any created while the page
        // was not current.
        timers.ForEach(t => t.Start());
    }

    public override void OnHidden() => timers.ForEach(t => t.Stop());

    /// <summary>
    /// Declared async void because it is started from OnShown without awaiting. Both outcomes are
    /// caught inside, so no exception escapes it.
    /// </summary>
    private async void LoadCourses()
    {
        // A load overtaken by a later one (the session changed meanwhile) drops its answer, so
        // an older list can't land last.
        var asked = seenChanges;
        // On success the error is cleared, so a later renderer sees a fresh list and no stale
        // failure. For example, if the counter moves from 3 to 4 while the load started at 3 is in
        // flight, the load started at 3 returns here without touching any state.
        try { var list = await M.Courses(); if (asked != seenChanges) return; courses = list; coursesError = null; }
        catch (Exception error) { if (asked != seenChanges) return; coursesError = error; }
        // Runs every renderer that registered in onCourses, in registration order, after the
        // fields have been set. The continue card and course grid therefore update together.
        foreach (var action in onCourses) action();
        // TrySetResult, because this runs on every load while Ready may complete only once. Later
        // loads leave the task alone.
        coursesReady.TrySetResult();
    }

    /// <summary>A ticking timer that stops with the page — the image fade must
    /// not spin while the user is elsewhere.</summary>
    private System.Windows.Threading.DispatcherTimer Every(double seconds, Action tick)
    {
        var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
        timer.Tick += (_, _) => tick();
        timers.Add(timer);
        // Starts the timer at once only if this page is the current one. Otherwise the next
        // OnShown starts it, so a page built off screen does not tick.
        if (R.Current == this) timer.Start();
        return timer;
    }

    // ----------------------------------------------------------- the sections

    /// <summary>Renders every section in the site's order, then the footer.</summary>
    private UIElement Build(IReadOnlyList<HomeSection> sections)
    {
        // Sections are added in the order the site returned them. Unknown section kinds come out
        // of Block as empty placeholders.
        var stack = new Stack();
        foreach (var section in sections)
        {
            stack.Children.Add(Block(section));
            // The continue-learning card is placed directly after each stats section. With no
            // stats section it does not appear at all.
            if (section is HomeSection.Stats) stack.Children.Add(ContinueHost());
        }
        stack.Children.Add(Footer());
        var scroll = Ui.Scroll(stack);
        // Stored in Scroller so the base page can reach the scroll viewer this page uses.
        Scroller = scroll;
        return scroll;
    }

    /// <summary>A section band: padded content, optionally on the surface
    /// colour (the site's alternating background).</summary>
    private static Border Band(UIElement content, bool band = false, double v = 72)
    {
        // The content is constrained in width by Ui.Contain and given v units of margin above and
        // below. The stats bar passes 40, most other bands keep the default 72.
        var border = new Border
        {
            Child = Ui.M(Ui.Contain(content, 1180, 32), 0, v, 0, v),
        };
        // Set as a resource reference rather than a fixed brush, so the band colour follows a
        // later theme switch. Bands built with band false stay transparent and show the page
        // behind.
        if (band) border.SetResourceReference(Border.BackgroundProperty, "Band");
        return border;
    }

    /// <summary>
    /// Maps each section kind to its renderer. Track, instructor, testimonial and stats bands use
    /// the alternate background, so the site's order decides how the colours alternate.
    /// </summary>
    private UIElement Block(HomeSection section) => section switch
    {
        HomeSection.Hero h => Hero(h),
        HomeSection.Stats s => Stats(s.Items),
        HomeSection.Courses c => CoursesBlock(c),
        HomeSection.Tracks t => Band(Ui.V(36,
            Ui.SectionHead(t.Heading, null, null), Grid(300, 3, t.Items.Select(TrackCard))), true),
        HomeSection.Features f => Band(Ui.V(36,
            Ui.SectionHead(f.Heading, null, null), Grid(250, 4, f.Items.Select(FeatureCard)))),
        HomeSection.Album a => Album(a),
        HomeSection.Library l => Band(LibraryDoor(l), false, 40),
        HomeSection.Instructors i => Band(Ui.V(32,
            Ui.SectionHead(i.Heading, i.More?.Label, () => R.Push(new InstructorsPage())),
            Ui.HScroll(Ui.H(16, i.People.Select(p => Ui.With(InstructorCard(p),
                c => c.Width = 230)).ToArray()).With<Stack>(row =>
            {
                // Stretches every instructor card to the height of the tallest one in the
                // horizontal row, so names and roles of different lengths still line up.
                foreach (var c in row.Children.OfType<FrameworkElement>())
                    c.VerticalAlignment = VerticalAlignment.Stretch;
            }))), true),
        HomeSection.Testimonials t => Band(Testimonials(t), true),
        HomeSection.Cta c => Band(Cta(c), false, 56),
        _ => new Grid(),
    };

    private static AdaptiveGrid Grid(double min, int max, IEnumerable<UIElement> items)
    {
        // AdaptiveGrid takes min as the smallest item width and max as the column limit. Course
        // cards use 320 and 3, track cards 300 and 3, feature cards 250 and 4.
        var g = new AdaptiveGrid { MinItemWidth = min, MaxColumns = max, Spacing = 20 };
        foreach (var item in items) g.Children.Add(item);
        return g;
    }

    /// <summary>The hero: the site's images fading behind a page-coloured wash,
    /// the heading, and the logo emblem beside the text on wide windows.</summary>
    private UIElement Hero(HomeSection.Hero h)
    {
        // Clipped so the UniformToFill slides cannot spill past the hero's bounds. The slides sit
        // beneath the wash and the text, which are added after them.
        var plate = new Grid { ClipToBounds = true };
        var slides = new Grid();
        plate.Children.Add(slides);

        // With no images there are no slides, no timer and no wash, and the text stands directly
        // on the page.
        if (h.Images.Count > 0)
        {
            // Counts every slide shown so far. The modulo below turns it into an image index, so
            // with 3 images it cycles 0, 1, 2, 0 and so on.
            int shot = 0;
            void Next()
            {
                // Each new slide starts fully transparent and fades to a low opacity, 0.35 in dark
                // theme and 0.22 otherwise, over 1.2 seconds, on top of the previous slide.
                var img = new RemoteImage(h.Images[shot % h.Images.Count], stretch: System.Windows.Media.Stretch.UniformToFill)
                { Opacity = 0 };
                slides.Children.Add(img);
                img.BeginAnimation(OpacityProperty,
                    new DoubleAnimation(Theme.Dark ? 0.35 : 0.22, TimeSpan.FromSeconds(1.2)));
                while (slides.Children.Count > 2) slides.Children.RemoveAt(0);
                shot++;
            }
            Next();
            // The 5-second rotation exists only when there is more than one image. A single image
            // is shown once and never replaced.
            if (h.Images.Count > 1) Every(5, Next);

            // Reads the page colour once, at build time. The wash keeps that colour even if the
            // theme changes afterwards.
            var page = ((System.Windows.Media.SolidColorBrush)Theme.Get("Page")).Color;
            // A vertical fade of the page colour, partly transparent at the top and more opaque by
            // 60%, then solid at the bottom. The text stays legible and the hero blends into the
            // band below.
            var wash = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0), EndPoint = new Point(0, 1),
                GradientStops =
                {
                    new GradientStop(System.Windows.Media.Color.FromArgb(Theme.Dark ? (byte)0xCC : (byte)0xE6, page.R, page.G, page.B), 0),
                    new GradientStop(System.Windows.Media.Color.FromArgb(Theme.Dark ? (byte)0xE6 : (byte)0xF2, page.R, page.G, page.B), 0.6),
                    new GradientStop(page, 1),
                },
            };
            plate.Children.Add(new Border { Background = wash });
        }

        // The hero title at size 50 with a fixed line height of 72, so wrapped lines stay evenly
        // spaced.
        var text = Ui.HeadText(h.Title, 50, "Text", FontWeights.ExtraBold, true)
            .With<TextBlock>(t => t.LineHeight = 72);

        UIElement? badge = null;
        // The badge pill is built only when the site supplies badge text. Otherwise null goes to
        // the copy column.
        if (h.Badge.Length > 0)
        {
            var dot = new Grid { Width = 28, Height = 28 };
            dot.Children.Add(new System.Windows.Shapes.Ellipse { Fill = Theme.B(Theme.Navy) });
            dot.Children.Add(Ui.Glyph(Ic.Star, 12).With<TextBlock>(g =>
            { g.Foreground = System.Windows.Media.Brushes.White; g.HorizontalAlignment = HorizontalAlignment.Center; }));
            var pill = Ui.HeadText(h.Badge, 15, null);
            pill.Foreground = Theme.B(Theme.NavyDeep);
            badge = new Border
            {
                Child = Ui.H(10, dot, pill),
                Background = new LinearGradientBrush(Theme.Turquoise, Theme.Cyan, 0),
                CornerRadius = new CornerRadius(99),
                Padding = new Thickness(6, 6, 18, 6),
                HorizontalAlignment = HorizontalAlignment.Left,
            };
        }

        // A missing primary or secondary link passes null instead of a button.
        var buttons = Ui.H(12,
            h.Primary is null ? null : Ui.Primary(h.Primary.Label, () => R.Site(h.Primary.Url, h.Primary.Label), Ic.Next, true),
            h.Secondary is null ? null : Ui.Ghost(h.Secondary.Label, () => R.Site(h.Secondary.Url, h.Secondary.Label)));

        var pills = new WrapPanel();
        var icons = new[] { Ic.Shield, Ic.Globe, Ic.MapPin };
        // Only the first pill uses the turquoise tone, and only the first three get icons. With
        // five pills, the fourth and fifth are plain and have no icon.
        for (int i = 0; i < h.Pills.Count; i++)
            pills.Children.Add(Ui.M(Ui.Pill(h.Pills[i], i == 0 ? PillTone.Turq : PillTone.Plain,
                i < icons.Length ? icons[i] : null), 0, 0, 10, 10));

        // Optional parts (badge, subtitle, pills) are passed as null when absent.
        var copy = Ui.V(24,
            text, badge,
            h.Sub.Length > 0 ? Ui.Text(h.Sub, 20, "TextSoft", wrap: true) : null,
            buttons, h.Pills.Count > 0 ? pills : null);
        copy.VerticalAlignment = VerticalAlignment.Center;

        // The emblem sits in the auto-width second column. The text takes the star column and
        // fills whatever space remains.
        var emblem = Emblem(h.Emblem, 340);
        var row = new Grid();
        row.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        row.Children.Add(copy);
        System.Windows.Controls.Grid.SetColumn(emblem, 1);
        emblem.Margin = new Thickness(40, 0, 0, 0);
        row.Children.Add(emblem);
        // Below 900 units of row width the emblem collapses, and the text column takes the full
        // width.
        row.SizeChanged += (_, e) =>
            emblem.Visibility = e.NewSize.Width < 900 ? Visibility.Collapsed : Visibility.Visible;

        // The side padding comes from Ui.Contain, with 56 above and 72 below, on top of the slides
        // and wash.
        plate.Children.Add(Ui.M(Ui.Contain(row, 1180, 32), 0, 56, 0, 72));
        return plate;
    }

    /// <summary>The circular emblem — the logo on a soft cyan glow and ring.</summary>
    private static FrameworkElement Emblem(string? url, double size)
    {
        // A fixed square. The glow, ring and logo are stacked in one Grid cell, so they share the
        // same centre.
        var holder = new Grid { Width = size, Height = size, VerticalAlignment = VerticalAlignment.Center };
        var glow = new System.Windows.Media.RadialGradientBrush(
            Theme.C(0x30BEF0, 0.22), System.Windows.Media.Colors.Transparent);
        holder.Children.Add(new System.Windows.Shapes.Ellipse { Fill = glow });
        holder.Children.Add(new System.Windows.Shapes.Ellipse
        {
            Stroke = Theme.B(0x30BEF0, 0.25), StrokeThickness = 1,
        });
        // Without a URL the bundled logo asset is used. It is forced left-to-right so the Arabic
        // layout does not mirror it.
        FrameworkElement logo = url is null
            ? new System.Windows.Controls.Image { Source = ImageCache.Local("Assets/logo.png"), FlowDirection = FlowDirection.LeftToRight }
            : new RemoteImage(url, stretch: System.Windows.Media.Stretch.Uniform);
        // The logo takes 80% of the holder, 272 of 340 in the hero, leaving the glow and ring
        // visible around it.
        logo.Width = size * 0.8;
        logo.Height = size * 0.8;
        holder.Children.Add(logo);
        return holder;
    }

    /// <summary>The stats bar: one divided cell per figure, at most four to a row.</summary>
    private static UIElement Stats(IReadOnlyList<Stat> stats)
    {
        // The column count is clamped to 1 through 4. Two stats give 2 columns, six stats give 4
        // columns over two rows, and an empty list still yields 1 column.
        var row = new System.Windows.Controls.Primitives.UniformGrid
        {
            Columns = Math.Max(1, Math.Min(4, stats.Count)),
        };
        for (int i = 0; i < stats.Count; i++)
        {
            // The value is forced left-to-right so figures with symbols are not reordered in the
            // Arabic layout.
            var cell = Ui.V(6,
                Ui.Ltr(Ui.HeadText(stats[i].Value, 44, "TurqText", FontWeights.ExtraBold))
                    .With<TextBlock>(t => t.HorizontalAlignment = HorizontalAlignment.Center),
                Ui.Text(stats[i].Label, 17, "Muted", wrap: true)
                    .With<TextBlock>(t => { t.TextAlignment = TextAlignment.Center; t.HorizontalAlignment = HorizontalAlignment.Center; }));
            var border = new Border
            {
                Child = cell,
                Padding = new Thickness(12, 6, 12, 6),
                BorderThickness = new Thickness(i == 0 ? 0 : 1d, 0, 0, 0),
            };
            // Uses a resource reference, so the divider colour follows theme changes.
            border.SetResourceReference(Border.BorderBrushProperty, "Line");
            row.Children.Add(border);
        }
        return Band(row, true, 40);
    }

    /// <summary>The signed-in user's first unfinished enrolled course, as a card
    /// to continue it.</summary>
    private UIElement ContinueHost()
    {
        // Not focusable, so keyboard focus moves straight to the card inside it rather than
        // stopping on the empty host.
        var host = new System.Windows.Controls.ContentControl { Focusable = false };
        void Render()
        {
            // Applies only when a user is signed in. It picks the first enrolled course whose
            // progress exists and is not completed. A course with null progress fails the
            // comparison and is skipped.
            var active = M.Session.User is null ? null : courses.FirstOrDefault(c => c.Enrolled && c.Progress?.IsCompleted == false);
            // Clearing the content makes the card vanish, for example after sign-out or when every
            // enrolled course is finished.
            if (active is null) { host.Content = null; return; }
            var card = Ui.Card(Ui.H(18,
                new RemoteImage(active.Image, System.Windows.Media.Stretch.UniformToFill, 16, true) { Width = 96, Height = 96 },
                Ui.V(8,
                    Ui.Eyebrow(L.T("كمّل التعلّم", "Continue learning")),
                    Ui.HeadText(active.Title, 18, "Text", wrap: true),
                    Ui.ProgressLine(active.Progress?.Percent ?? 0, false)
                        .With<UIElement>(p => ((FrameworkElement)p).Width = 420))), 16);
            host.Content = Ui.M(Ui.Contain(Ui.Plain(card, () => R.Push(new CoursePage(active.Id)), active.Title), 1180, 32), 0, 32, 0, 0);
        }
        // Registered before the first render, so every later course load redraws the card. The
        // first render usually finds an empty list and shows nothing.
        onCourses.Add(Render);
        Render();
        return host;
    }

    private UIElement CoursesBlock(HomeSection.Courses c)
    {
        var host = new System.Windows.Controls.ContentControl { Focusable = false };
        void Render()
        {
            // Matches each link the site lists against the loaded courses by normalised link,
            // keeping the site's order. Links with no loaded course are dropped, and a link listed
            // twice gives two cards.
            var linked = c.Links
                .Select(l => courses.FirstOrDefault(x => AppModel.Norm(x.Link) == AppModel.Norm(l)))
                .OfType<Course>().ToList();
            // If none of the links match, the first nine loaded courses are shown instead.
            var shown = linked.Count > 0 ? linked : courses.Take(9).ToList();
            // Courses already loaded are shown even when the latest load failed. The error text
            // appears only when there is nothing to list, and the spinner appears before the first
            // load answers.
            if (shown.Count > 0)
                host.Content = Grid(320, 3, shown.Select(x => Ui.CourseCard(x, () => R.Push(new CoursePage(x.Id)))));
            else if (coursesError is not null)
                host.Content = Ui.Text(ApiError.Describe(coursesError), 16, "Muted", wrap: true);
            else
                host.Content = new Grid { Height = 200, Children = { new Spinner() } };
        }
        onCourses.Add(Render);
        Render();
        return Band(Ui.V(36,
            Ui.SectionHead(c.Heading, c.More?.Label ?? L.T("كل الدورات", "All courses"),
                () => R.ShowCourses()),
            host));
    }

    /// <summary>
    /// Icons are picked in rotation by card index.
    /// </summary>
    private static readonly string[] TrackIcons = { Ic.Health, Ic.People, "\uE945" };

    /// <summary>A programme-track panel: image behind a legibility gradient, with
    /// the number of courses and the track's name and pitch over it.</summary>
    private UIElement TrackCard(Track t, int index)
    {
        // The panel is a fixed-height Grid. Image, wash, content and outline are stacked in the
        // same cell in that order.
        var panel = new Grid { Height = 390 };
        panel.Children.Add(new RemoteImage(t.Image, System.Windows.Media.Stretch.UniformToFill, 20, true));

        // The page colour is read once at build time. The wash goes from mostly transparent at the
        // top to nearly opaque at the bottom, where the copy sits.
        var page = ((System.Windows.Media.SolidColorBrush)Theme.Get("Page")).Color;
        var wash = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0), EndPoint = new Point(0, 1),
            GradientStops =
            {
                new GradientStop(System.Windows.Media.Color.FromArgb(0x33, page.R, page.G, page.B), 0),
                new GradientStop(System.Windows.Media.Color.FromArgb(0x9E, page.R, page.G, page.B), 0.45),
                new GradientStop(System.Windows.Media.Color.FromArgb(0xF7, page.R, page.G, page.B), 1),
            },
        };
        panel.Children.Add(new Border { Background = wash, CornerRadius = new CornerRadius(20) });

        // The card index selects the icon modulo the table size, so a fourth track (index 3) uses
        // the first icon again.
        var icon = Ui.Box(Ui.Glyph(TrackIcons[index % TrackIcons.Length], 22, "CyanText")
            .With<TextBlock>(x => x.HorizontalAlignment = HorizontalAlignment.Center),
            "CyanSoft", "CyanBorder", 16);
        icon.Width = 54;
        icon.Height = 54;
        // With no count text an empty Grid is used, so the spread row still has a right-hand item
        // and the icon keeps its place.
        var count = t.Count.Length > 0
            ? Ui.Box(Ui.HeadText(t.Count, 13, "CyanText"), "Chip", "LineStrong", 99,
                new Thickness(14, 4, 14, 5))
            : (UIElement)new Grid();

        var top = Ui.Spread(icon, count, VerticalAlignment.Top);
        var copy = Ui.V(10,
            Ui.HeadText(t.Title, 26, "Text", wrap: true),
            Ui.Lines(Ui.Text(t.Blurb, 15, "TextSoft", wrap: true), 4),
            Ui.H(8,
                Ui.HeadText(L.T("استعرض المسار", "Explore the track"), 15, "CyanText"),
                Ui.Glyph(Ic.Next, 12, "CyanText")));
        // Bottom-aligned in the same cell as the top row, so the two sit at opposite ends of the
        // panel.
        copy.VerticalAlignment = VerticalAlignment.Bottom;
        var content = new Grid { Margin = new Thickness(26) };
        content.Children.Add(top);
        content.Children.Add(copy);
        panel.Children.Add(content);
        // A content-free bordered box laid over everything, so the rounded outline is drawn above
        // the image rather than hidden beneath it.
        panel.Children.Add(Ui.Box(null, null, "Line", 20, null));

        return Ui.Plain(panel, () =>
        {
            // A track tied to a category opens the course list filtered to that category.
            // Otherwise it follows the track's site link.
            if (t.CategoryId is int id) R.ShowCourses(id);
            else R.Site(t.Url, t.Title);
        }, t.Title);
    }

    private static readonly string[] FeatureIcons = { Ic.Certificate, Ic.People, Ic.MapPin, Ic.Completed };

    private static UIElement FeatureCard(Feature f, int index)
    {
        // A solid cyan square holding the feature's icon. Icons rotate by index the same way as
        // the track cards.
        var badge = new Border
        {
            Width = 58, Height = 58, CornerRadius = new CornerRadius(16),
            Background = Theme.B(Theme.Cyan),
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = Ui.Glyph(FeatureIcons[index % FeatureIcons.Length], 24)
                .With<TextBlock>(g => { g.Foreground = Theme.B(Theme.DarkPage);
                    g.HorizontalAlignment = HorizontalAlignment.Center; }),
        };
        // The image row is optional and keeps a 5:3 aspect ratio. A null entry is passed when the
        // feature has no image.
        var column = Ui.V(14,
            f.Image is null ? null : new AspectBox
            {
                Ratio = 5.0 / 3,
                Child = new RemoteImage(f.Image, System.Windows.Media.Stretch.UniformToFill, 16, true),
            },
            badge,
            Ui.HeadText(f.Title, 19, "Text", wrap: true),
            Ui.Text(f.Text, 16, "Muted", wrap: true).With<TextBlock>(t => t.LineHeight = 28));
        var border = Ui.Box(column, null, "Line", 20, new Thickness(28));
        // A 45-degree blend from the glass colour to the page colour, read once at build time.
        border.Background = new LinearGradientBrush(
            ((System.Windows.Media.SolidColorBrush)Theme.Get("Glass")).Color,
            ((System.Windows.Media.SolidColorBrush)Theme.Get("Page")).Color, 45);
        return border;
    }

    private UIElement Album(HomeSection.Album a)
    {
        // Every thumbnail opens the gallery page itself rather than the individual photo. The
        // caption is fixed to the thumbnail's 300 width, so long captions do not widen the row.
        var row = Ui.H(14, a.Photos.Select(p => Ui.Plain(Ui.V(8,
            new RemoteImage(p.Thumb, System.Windows.Media.Stretch.UniformToFill, 16, true)
            { Width = 300, Height = 210 },
            Ui.Text(p.Caption, 14, "Muted").With<TextBlock>(t => t.Width = 300)),
            () => R.Push(new GalleryPage()), p.Caption)).ToArray());
        // An empty Grid stands in for the link when the album has no more link, so the spread
        // layout keeps its shape.
        var head = Ui.Spread(
            Ui.HeadText(a.Title, 30, "Text", wrap: true),
            a.More is null ? new Grid() : Ui.LinkArrow(a.More.Label, () => R.Push(new GalleryPage())),
            VerticalAlignment.Center);
        return Band(Ui.V(24, head, Ui.HScroll(row)), false, 56);
    }

    private static UIElement LibraryDoor(HomeSection.Library l)
    {
        var icon = Ui.Box(Ui.Glyph(Ic.Library, 28, "CyanText")
            .With<TextBlock>(g => g.HorizontalAlignment = HorizontalAlignment.Center),
            "CyanSoft", null, 16);
        icon.Width = 64; icon.Height = 64;
        // Optional text and button are passed as null when absent. The button opens the library
        // page itself rather than the label's URL.
        var door = Ui.Box(Ui.V(16,
            Ui.With<Border>(icon, i => i.HorizontalAlignment = HorizontalAlignment.Center),
            Ui.HeadText(l.Title, 30, "Text", wrap: true)
                .With<TextBlock>(t => { t.TextAlignment = TextAlignment.Center;
                    t.HorizontalAlignment = HorizontalAlignment.Center; }),
            l.Text.Length > 0 ? Ui.Text(l.Text, 17, "Muted", wrap: true)
                .With<TextBlock>(t => { t.TextAlignment = TextAlignment.Center;
                    t.HorizontalAlignment = HorizontalAlignment.Center;
                    t.MaxWidth = 700; }) : null,
            l.Button is null ? null : Ui.Primary(l.Button.Label,
                () => R.Push(new LibraryPage()), null, false).With<Button>(b =>
                b.HorizontalAlignment = HorizontalAlignment.Center)), null, "LineStrong",
            20, new Thickness(40));
        // A radial glow anchored at the top centre fades from translucent cyan into the card
        // colour. The centre and radii stretch it downward over the box.
        var card = ((System.Windows.Media.SolidColorBrush)Theme.Get("Card")).Color;
        door.Background = new System.Windows.Media.RadialGradientBrush(
            Theme.C(0x30BEF0, 0.16), card)
        { Center = new Point(0.5, 0), GradientOrigin = new Point(0.5, 0),
          RadiusX = 0.8, RadiusY = 1.2 };
        return door;
    }

    /// <summary>An instructor's panel: photo over the name, the role and a short
    /// cyan rule.</summary>
    public static FrameworkElement InstructorCard(StaffMember m)
    {
        // A short centred accent line under the role text.
        var rule = new System.Windows.Shapes.Rectangle
        {
            Width = 30, Height = 2, Fill = Theme.B(Theme.Cyan),
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 6, 0, 0),
        };
        // Name and role are each limited to two lines, so cards in a row keep similar heights.
        var body = Ui.M(Ui.V(4,
            Ui.Lines(Ui.HeadText(m.Name, 16, "Text", wrap: true)
                .With<TextBlock>(t => { t.TextAlignment = TextAlignment.Center;
                    t.HorizontalAlignment = HorizontalAlignment.Center; }), 2),
            Ui.Lines(Ui.Text(m.Role, 14, "Muted", wrap: true)
                .With<TextBlock>(t => { t.TextAlignment = TextAlignment.Center;
                    t.HorizontalAlignment = HorizontalAlignment.Center; }), 2),
            rule), 14, 14, 14, 16);
        // The photo keeps a 4:5 ratio and is drawn without rounded corners.
        var card = Ui.Box(Ui.V(0,
            new AspectBox { Ratio = 4.0 / 5,
                Child = new RemoteImage(m.Photo, System.Windows.Media.Stretch.UniformToFill, 0, true) },
            body), "Card", "Line", 20);
        // Re-creates the clip on each resize, with the same 20 radius as the card, so the square
        // photo corners are cut to the card's rounded outline.
        card.SizeChanged += (_, e) =>
            card.Clip = new System.Windows.Media.RectangleGeometry(
                new Rect(e.NewSize), 20, 20);
        return card;
    }

    /// <summary>A heading over a column of items.</summary>
    internal static UIElement HomeCol(string title, params UIElement[] items) => Ui.V(12,
        items.Prepend(Ui.HeadText(title, 17, "Text", wrap: true)).ToArray());

    private UIElement Testimonials(HomeSection.Testimonials t)
    {
        // The index of the testimonial on screen. Show, the arrows and the timer all read and
        // write this one captured variable.
        int current = 0;
        var heading = Ui.V(10,
            Ui.Eyebrow(t.Heading.Eyebrow),
            Ui.Accent(t.Heading.Parts, 32, "Text").With<TextBlock>(x => x.TextAlignment = TextAlignment.Center));
        foreach (var child in heading.Children.OfType<FrameworkElement>())
            child.HorizontalAlignment = HorizontalAlignment.Center;
        // With no testimonials only the heading is returned. No carousel, dots or timer are
        // created.
        if (t.Items.Count == 0) return heading;

        var host = new System.Windows.Controls.ContentControl { Focusable = false, MaxWidth = 860 };
        var dots = new Stack { Orientation = System.Windows.Controls.Orientation.Horizontal, Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center };
        void Show(int i)
        {
            // Wraps the index in both directions. With 4 items, Show(-1) shows 3 and Show(4) shows
            // 0. Values below -count would remain negative.
            current = (i + t.Items.Count) % t.Items.Count;
            var item = t.Items[current];
            // The avatar shows the first character of the name, or nothing when the name is empty.
            var avatar = Ui.Box(
                Ui.HeadText(item.Name.Length > 0 ? item.Name.Substring(0, 1) : "", 18, "CyanText", wrap: true)
                .With<TextBlock>(x => { x.HorizontalAlignment = HorizontalAlignment.Center;
                    x.VerticalAlignment = VerticalAlignment.Center; }), "CyanSoft", null, 22);
            avatar.Width = 44; avatar.Height = 44;
            host.Content = Ui.Card(Ui.V(16,
                Ui.Glyph("\uE9B2", 30, "CyanText")
                    .With<TextBlock>(g => g.HorizontalAlignment = HorizontalAlignment.Left),
                Ui.Text(item.Text, 18, "TextSoft", wrap: true)
                    .With<TextBlock>(x => x.LineHeight = 32),
                Ui.H(12, avatar,
                    Ui.V(2, Ui.HeadText(item.Name, 16, "Text", wrap: true),
                        item.Role.Length > 0 ? Ui.Text(item.Role, 14, "Muted", wrap: true) : null))), 32);
            // The dots are rebuilt on every show, so the wide cyan dot always marks the current
            // item.
            dots.Children.Clear();
            for (int index = 0; index < t.Items.Count; index++)
            {
                var on = index == current;
                var dot = new Border { Width = on ? 24 : 9, Height = 9, CornerRadius = new CornerRadius(5) };
                dot.SetResourceReference(Border.BackgroundProperty, on ? "Cyan" : "LineStrong");
                // Copies the loop variable. A lambda capturing index itself would see its final
                // value, and every dot would jump to the same index.
                int target = index;
                dots.Children.Add(Ui.Plain(dot, () => Show(target)));
            }
        }
        Show(0);
        // Advances every 7 seconds. Clicking a dot or arrow does not reset this timer, so the next
        // tick still comes on the original schedule.
        Every(7, () => Show(current + 1));

        // Three columns, with both arrows at auto width and the card in the star column between
        // them.
        var arrows = new Grid();
        arrows.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        arrows.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        arrows.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        var previous = Ui.IconButton(Ic.ChevronLeft, L.T("السابق", "Previous"), () => Show(current - 1), "CyanText", 46);
        var next = Ui.IconButton(Ic.ChevronRight, L.T("التالي", "Next"), () => Show(current + 1), "CyanText", 46);
        // Arrows follow reading direction: start is back in both languages.
        ((TextBlock)((Border)previous.Content!).Child!).Text = L.Ar ? Ic.ChevronRight : Ic.ChevronLeft;
        ((TextBlock)((Border)next.Content!).Child!).Text = L.Ar ? Ic.ChevronLeft : Ic.ChevronRight;
        // previous keeps the default column 0.
        System.Windows.Controls.Grid.SetColumn(host, 1); System.Windows.Controls.Grid.SetColumn(next, 2);
        previous.VerticalAlignment = next.VerticalAlignment = VerticalAlignment.Center;
        host.Margin = new Thickness(20, 0, 20, 0);
        arrows.Children.Add(previous); arrows.Children.Add(host); arrows.Children.Add(next);

        return Ui.V(28, heading, arrows, dots,
            Ui.With<Button>(Ui.LinkArrow(L.T("كل الآراء", "All testimonials"),
                () => R.Push(new TestimonialsPage())),
                b => b.HorizontalAlignment = HorizontalAlignment.Center));
    }

    private static UIElement Cta(HomeSection.Cta c)
    {
        // Fixed light colours are used throughout, since the panel always sits on the navy
        // gradient whatever the theme.
        var title = Ui.With<TextBlock>(Ui.Accent(c.Heading.Parts, 36, "OnBrand"),
            t => { t.TextAlignment = TextAlignment.Center; t.HorizontalAlignment = HorizontalAlignment.Center; });
        var body = c.Heading.Intro.Length > 0 ? Ui.With<TextBlock>(
            Ui.Text(c.Heading.Intro, 18, wrap: true), t =>
            {
                t.Foreground = Theme.B(0xCFE0EE, 1);
                t.TextAlignment = TextAlignment.Center;
                t.HorizontalAlignment = HorizontalAlignment.Center;
                t.MaxWidth = 720;
            }) : null;
        // Both buttons are optional. Their colours are set by hand to suit the dark panel instead
        // of the themed button defaults.
        var primary = c.Primary is null ? null : Ui.With<Button>(
            Ui.Btn("PrimaryButton", Ui.Label(c.Primary.Label, size: 15),
                () => R.Site(c.Primary.Url, c.Primary.Label)),
            b => { b.Background = Theme.B(Theme.Cyan); b.Foreground = Theme.B(Theme.DarkPage); });
        var ghost = c.Secondary is null ? null : Ui.With<Button>(
            Ui.Btn("GhostButton", Ui.Label(c.Secondary.Label, size: 15),
                () => R.Site(c.Secondary.Url, c.Secondary.Label)),
            b => { b.Background = System.Windows.Media.Brushes.Transparent;
                b.Foreground = System.Windows.Media.Brushes.White;
                b.BorderBrush = Theme.B(0xFFFFFF, 0.4); });
        var buttons = Ui.With<Stack>(Ui.H(14, primary, ghost),
            x => x.HorizontalAlignment = HorizontalAlignment.Center);
        var panel = Ui.V(18,
            Ui.Eyebrow(c.Heading.Eyebrow) is FrameworkElement eyebrow ? Ui.With<FrameworkElement>(eyebrow,
                x => x.HorizontalAlignment = HorizontalAlignment.Center) : null,
            title, body, buttons);
        var border = new Border
        {
            Child = panel, Padding = new Thickness(48, 52, 48, 52),
            CornerRadius = new CornerRadius(20),
            Background = new LinearGradientBrush(Theme.Navy, Theme.NavyDeep, 45),
        };
        return border;
    }

    /// <summary>
    /// Entirely local content that does not depend on the site's sections.
    /// </summary>
    private static UIElement Footer()
    {
        // Each footer link is a plain button aligned to the start edge, rather than stretched
        // across its column.
        UIElement Link(string text, Action go) =>
            Ui.With<Button>(Ui.Plain(Ui.Text(text, 15, "Muted"), go),
                f => f.HorizontalAlignment = HorizontalAlignment.Left);
        var brand = Ui.V(14,
            Ui.H(12,
                new System.Windows.Controls.Image { Source = ImageCache.Local("Assets/logo.png"),
                    Width = 54, Height = 54, FlowDirection = FlowDirection.LeftToRight },
                Ui.V(0, Ui.HeadText(L.T("أكاديمية نورثويند", "Northwind Academy"), 17, "Text", wrap: true),
                    Ui.Text(L.T("للتدريب البدني", "of Physical Training"), 13, "Muted", wrap: true))),
            Ui.With<TextBlock>(Ui.Text(L.T(
                "منصة تعليمية متخصصة في علوم الرياضة: الطب الرياضي، تدريب كرة القدم، واللياقة البدنية، بشهادات معتمدة قابلة للتحقق.",
                "A learning platform for sports sciences: sports medicine, football coaching and physical preparation, with verifiable certificates."),
                15, "Muted", wrap: true),
                t => { t.MaxWidth = 380; t.LineHeight = 26; }));
        var quick = HomeCol(L.T("روابط سريعة", "Quick links"),
            Link(L.T("الدورات", "Courses"), () => R.ShowCourses()),
            Link(L.T("التحقق من الشهادات", "Verify a certificate"), () => R.Push(new VerifyPage())),
            Link(L.T("المكتبة", "Library"), () => R.Push(new LibraryPage())),
            Link(L.T("المدربون والمحاضرون", "Instructors"), () => R.Push(new InstructorsPage())),
            Link(L.T("آراء الدارسين", "Testimonials"), () => R.Push(new TestimonialsPage())));
        var contact = HomeCol(L.T("تواصل معنا", "Contact us"),
            Ui.With<UIElement>(Link("+201005550101  " + L.T("واتساب", "WhatsApp"), () => Ui.OpenExternal(Contact.WhatsApp())), l => ((FrameworkElement)l).FlowDirection = FlowDirection.LeftToRight),
            Ui.With<UIElement>(Link("+201005550102", () => Ui.OpenExternal("tel:+201005550102")), l => ((FrameworkElement)l).FlowDirection = FlowDirection.LeftToRight),
            Link(Contact.Email, () => Ui.OpenExternal("mailto:" + Contact.Email)),
            Ui.H(14,
                Link("Facebook", () => Ui.OpenExternal(Contact.Facebook)),
                Link("Instagram", () => Ui.OpenExternal(Contact.Instagram)),
                Link("TikTok", () => Ui.OpenExternal(Contact.TikTok))));

        var grid = new Grid();
        // The brand column gets 1.4 shares and the two link columns one share each.
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(1.4, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        System.Windows.Controls.Grid.SetColumn(quick, 1); System.Windows.Controls.Grid.SetColumn(contact, 2);
        grid.Children.Add(brand); grid.Children.Add(quick); grid.Children.Add(contact);

        // The year is read when the footer is built and does not change while the page stays open.
        var copy = Ui.Text(L.T(
            $"© {DateTime.Now.Year} أكاديمية نورثويند للتدريب البدني. جميع الحقوق محفوظة.",
            $"© {DateTime.Now.Year} Northwind Academy of Physical Training. All rights reserved."),
            13, "Muted", wrap: true);
        var footer = new Border
        {
            Child = Ui.M(Ui.Contain(Ui.V(28, grid, Ui.Divider(), copy), 1180, 32), 0, 56, 0, 40),
            BorderThickness = new Thickness(0, 1, 0, 0),
        };
        // Uses the band colour and line resources, so the footer follows theme changes like the
        // banded sections.
        footer.SetResourceReference(Border.BackgroundProperty, "Band");
        footer.SetResourceReference(Border.BorderBrushProperty, "Line");
        return footer;
    }
}
