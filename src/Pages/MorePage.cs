/*
 * Builds the app's "More" hub, a certificate-verification page and a base for simple list pages.
 * MorePage assembles a signed-in or signed-out account card and four tile groups, and rebuilds
 * only when the session's change counter has moved since the last build. VerifyPage sends a typed
 * number to M.Site.VerifyCertificate and swaps a spinner, a found card, a not-found notice or an
 * error text into one result slot. CheckForShots sets a completion source before calling Check so
 * a caller can await the end of that check. ListPage<T> hands its Load and layout methods to a
 * LoadView, and InstructorsPage and TestimonialsPage fill in the data source, heading and grid
 * sizes.
 */
using System.Windows;
using System.Windows.Controls;
using DrariDor.Data;
using DrariDor.UI;

namespace DrariDor.Pages;

public sealed class MorePage : PageView
{
    /// <summary>
    /// Starts at -1 so that, together with the Content null test in OnShown, the first showing
    /// always goes on to Build.
    /// </summary>
    private int seenChanges = -1;
    public override string Title => L.T("المزيد", "More");

    public override void OnShown()
    {
        // Reuses the built page when nothing in the session counter changed, so returning to this
        // page keeps its scroll state and controls; any change to M.Session.Changes, such as one
        // made by signing in or out, forces a full rebuild of the account card and tiles.
        if (seenChanges == M.Session.Changes && Content != null)
        {
            return;
        }

        seenChanges = M.Session.Changes;
        Build();
    }

    private void Build()
    {
        // Section heading: a 4×22 rounded cyan bar beside 20-size heading text, pushed down by a
        // 12 top margin to separate it from the tiles above.
        Element Head(string text) => Ui.M(
            Ui.H(10,
                new Border
                {
                    Width = 4, Height = 22, CornerRadius = new CornerRadius(2),
                    Background = Theme.B(Theme.Cyan),
                },
                Ui.HeadText(text, 20)),
            0, 12, 0, 0);

        var user = M.Session.User;
        // Picks the card from M.Session.User at build time: with a user it shows avatar, name,
        // email and a sign-out button; with null it offers sign-in and a button that pushes a
        // RegisterPage.
        var card = user != null
            ? Ui.Box(
                Ui.Spread(
                    Ui.H(14,
                        Ui.Avatar(user.Name, user.Avatar, 56),
                        Ui.V(2,
                            Ui.HeadText(user.Name, 18),
                            Ui.Ltr(Ui.Text(user.Email, 14, "Muted")))),
                    Ui.Ghost(L.T("تسجيل الخروج", "Sign out"), async () =>
                        await M.Api.Logout(), glyph: "\uF3B1")),
                "CyanSoft", "CyanBorder",
                padding: new Thickness(20))
            : Ui.Box(
                Ui.Spread(
                    Ui.V(4,
                        Ui.HeadText(L.T("ادخل بحسابك", "Sign in to your account"), 19),
                        Ui.Text(L.T("علشان تتابع دروسك واختباراتك وشهاداتك.",
                            "To follow your lessons, quizzes and certificates."), 15, kind: "TextSoft")),
                    Ui.H(10,
                        Ui.Primary(L.T("تسجيل الدخول", "Sign in"), R.Login),
                        Ui.Ghost(L.T("حساب جديد", "New account"), () => R.Push(new RegisterPage())))),
                "CyanSoft", "CyanBorder",
                padding: new Thickness(20));

        // Cycles the stored theme dark → light → system → dark; any other or missing value falls
        // into the default arm and becomes dark. The setting is saved before App.Restyle runs.
        void CycleTheme()
        {
            Settings.Current.Theme = Settings.Current.Theme switch
            {
                "dark" => "light",
                "light" => "system",
                _ => "dark",
            };
            Settings.Current.Save();

            App.Restyle();
        }

        void SwitchLanguage()
        {
            // Flips between "ar" and "en" from the current L.Ar, so two taps return to the
            // starting language; saved before the app is restyled.
            Settings.Current.Lang = L.Ar ? "en" : "ar";
            Settings.Current.Save();

            App.Restyle();
        }

        // Each group is a list of tiles passed to Tiles; tiles either push an in-app page or open
        // a site page through Web with its own title.
        Element services = Tiles(
            Tile(Ic.Certificate, L.T("التحقق من الشهادات", "Verify a certificate"),
                action: () => R.Push(new VerifyPage())),
            Tile(Ic.Library, L.T("المكتبة", "Library"), action: () => R.Push(new LibraryPage())),
            Tile(Ic.Document, L.T("المقالات", "Articles"), action: () => R.Push(new ArticlesPage())),
            Tile(Ic.Contact, L.T("انضم كمحاضر", "Join as a lecturer"),
                action: () => Web(SitePage.BecomeInstructor, L.T("انضم كمحاضر", "Join as a lecturer"))));

        Element institute = Tiles(
            Tile(Ic.People, L.T("المدربون والمحاضرون", "Instructors"),
                action: () => R.Push(new InstructorsPage())),
            Tile(Ic.Star, L.T("آراء الدارسين", "Testimonials"),
                action: () => R.Push(new TestimonialsPage())),
            Tile(Ic.Pictures, L.T("ألبوم الصور", "Photo album"),
                action: () => R.Push(new GalleryPage())),
            Tile(Ic.Info, L.T("من نحن", "About us"),
                action: () => Web(SitePage.About, L.T("من نحن", "About us"))),
            Tile(Ic.People, L.T("مجلس الإدارة", "Board of directors"),
                action: () => Web(SitePage.Board, L.T("مجلس الإدارة", "Board of directors"))),
            Tile(Ic.Certificate, L.T("الشراكات والاعتمادات", "Partnerships"),
                action: () => Web(SitePage.Partnership, L.T("الشراكات", "Partnerships"))),
            Tile(Ic.Settings, L.T("خدماتنا", "Our services"),
                action: () => Web(SitePage.Services, L.T("خدماتنا", "Our services"))));

        // Contact tiles show the number or address as their subtitle and hand a tel:, mailto: or
        // web link to Ui.OpenExternal; the WhatsApp tile builds its link from a prefilled greeting
        // in the current language.
        Element contact = Tiles(
            Tile(Ic.Chat, L.T("واتساب", "WhatsApp"), "+201000000001",
                action: () => Ui.OpenExternal(Contact.WhatsApp(L.T(
                    "السلام عليكم، أريد الاستفسار عن دورات المعهد.",
                    "Hello, I'd like to ask about the institute's courses.")))),
            Tile(Ic.Phone, L.T("اتصل بنا", "Call us"), "+201000000002",
                action: () => Ui.OpenExternal("tel:+201000000002")),
            Tile(Ic.Mail, L.T("البريد الإلكتروني", "Email"), "info@sportsacademy.example",
                action: () => Ui.OpenExternal("mailto:info@sportsacademy.example")),
            Tile(Ic.Globe, "Facebook", action: () => Ui.OpenExternal("https://www.facebook.com/SportsAcademyExample/")),
            Tile(Ic.Chat, "Messenger", action: () => Ui.OpenExternal("https://m.me/SportsAcademyExample")),
            Tile(Ic.Pictures, "Instagram", action: () => Ui.OpenExternal("https://www.instagram.com/sports_academy_example/")),
            Tile(Ic.Video, "TikTok", action: () => Ui.OpenExternal("https://www.tiktok.com/@sportsacademyexample")));

        Element settings = Tiles(
            Tile(Ic.Globe, L.T("اللغة", "Language"),
                sub: L.Ar ? "العربية" : "English", action: SwitchLanguage),
            Tile(Theme.Dark ? Ic.Moon : Ic.Sun, L.T("المظهر", "Appearance"), themeName(), CycleTheme),
            Tile(Ic.Shield, L.T("سياسة الخصوصية", "Privacy policy"),
                action: () => Web(SitePage.Privacy, L.T("سياسة الخصوصية", "Privacy policy"))),
            Tile(Ic.Refresh, L.T("سياسة الاسترداد", "Refund policy"),
                action: () => Web(SitePage.Refund, L.T("سياسة الاسترداد", "Refund policy"))));

        // Declared after its use in the settings tiles, which C# allows for local functions; an
        // unknown value is labelled as dark, matching CycleTheme's default arm.
        string themeName() => Settings.Current.Theme switch
        {
            "light" => L.T("فاتح", "Light"),
            "system" => L.T("حسب الويندوز", "Follow Windows"),
            _ => L.T("داكن (زي الموقع)", "Dark (like the website)"),
        };

        // Stacks the account card and the four headed groups, then a footer line built from the
        // localized name and Http.Version, inside a contained, scrollable column.
        Scroller = Ui.Scroll(
            Ui.M(
                Ui.Contain(
                    Ui.V(18,
                        card,
                        Head(L.T("خدمات", "Services")), services,
                        Head(L.T("عن المعهد", "About the institute")), institute,
                        Head(L.T("تواصل معنا", "Contact us")), contact,
                        Head(L.T("الإعدادات", "Settings")), settings,
                        Ui.M(Ui.Text(L.T("أكاديمية نورثفيلد · الإصدار ",
                            "Northfield Academy · version ") + Http.Version, 13, "Muted"), 0, 8, 0, 0)),
                    1180, 32),
                0, 40, 0, 64));

        // Content is set only after all tile groups exist, so OnShown's Content check sees a
        // finished page.
        Content = Scroller;
    }

    /// <summary>
    /// One tappable tile: a fixed 48×48 soft cyan circle holding the glyph, the title, an optional
    /// subtitle and a trailing chevron. A null sub puts null in place of the subtitle; when shown
    /// it is laid out left to right and left aligned, which keeps phone numbers and emails readable
    /// in Arabic mode.
    /// </summary>
    internal static Element Tile(string glyph, string title, string? sub = null, Action? action = null)
    {
        var circle = Ui.Box(
            Ui.With(Ui.Glyph(glyph, 20, "CyanText"), g => g.HorizontalAlignment = HorizontalAlignment.Center),
            "CyanSoft", null, 14, null);
        circle.Width = 48;
        circle.Height = 48;

        Element body = Ui.V(2,
            Ui.HeadText(title, 16, weight: FontWeights.SemiBold),
            sub != null
                ? Ui.With(Ui.Ltr(Ui.Text(sub, 13, "Muted")), t => t.HorizontalAlignment = HorizontalAlignment.Left)
                : null);

        return Ui.Plain(
            Ui.Card(
                Ui.Spread(Ui.H(14, circle, body), Ui.Glyph(Ic.ChevronNext, 13, "Muted")),
                16),
            action, title);
    }

    internal static AdaptiveGrid Tiles(params Element[] tiles)
    {
        // Tiles are at least 300 wide, at most 3 per row, with 14 spacing; callers add them in
        // order.
        var grid = new AdaptiveGrid { MinItemWidth = 300, MaxColumns = 3, Spacing = 14 };
        foreach (var tile in tiles)
        {
            grid.Children.Add(tile);
        }

        return grid;
    }

    /// <summary>
    /// Resolves the site URL for the given page from M.Site and opens it through R.Web under the
    /// given title.
    /// </summary>
    internal static void Web(SitePage page, string title) =>
        R.Web(M.Site.Url(page), title);
}

/// <summary>Is a certificate real? Gives back whose it is, and for what.</summary>
public sealed class VerifyPage : PageView
{
    public override string Title => L.T("التحقق من الشهادات", "Verify a certificate");

    /// <summary>
    /// Upper-casing at entry means the number sent to the site is always upper case, whatever was
    /// typed or set.
    /// </summary>
    internal readonly TextBox Number = new() { CharacterCasing = CharacterCasing.Upper };
    private readonly Button check;
    private readonly ContentControl result = new() { Focusable = false };
    private TaskCompletionSource? done;

    public VerifyPage()
    {
        check = Ui.Primary(L.T("تحقّق", "Verify"), Check, width: false);
        check.MinWidth = 180;

        // Certificate numbers hold only letters, digits and dashes.
        Number.PreviewTextInput += (_, e) =>
            e.Handled = !e.Text.All(c => char.IsAsciiLetterOrDigit(c) || c == '-');

        // Enter in the field runs the same Check as the button, so the in-progress guard in Check
        // covers both paths.
        Forms.OnEnter(Number, Check);

        // Two columns: the field takes the remaining width and the button column sizes to the
        // button, which has a 180 minimum width and a 12 left gap.
        var row = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition { Width = GridLength.Auto } },
        };

        var field = Forms.Field(Number, L.T("رقم الشهادة", "Certificate number"), Ic.Certificate, ltr: true);
        Grid.SetColumn(check, 1);
        check.Margin = new Thickness(12, 0, 0, 0);

        row.Children.Add(field);
        row.Children.Add(check);

        Scroller = Ui.Scroll(
            Ui.M(
                Ui.Contain(
                    Ui.V(16,
                        Ui.SectionHead(new Heading(
                            L.T("خدمة إلكترونية", "Online service"),
                            Ui.Parts(L.T("التحقق من", "Verify a"), L.T("الشهادات", "certificate")),
                            L.T("كل شهادة صادرة من المعهد ليها رقم. اكتبه هنا علشان تتأكد إنها أصلية وتشوف بياناتها.",
                                "Every certificate the institute issues has a number. Enter it to confirm it is genuine."))),
                        row,
                        Ui.Text(L.T("حروف إنجليزية وأرقام وشرطة فقط",
                            "Latin letters, digits and dashes only"), 13, "Muted"),
                        result),
                    760, 32),
                0, 48, 0, 64));

        Content = Scroller;
    }

    /// <summary>
    /// Replaces the completion source before setting the text and calling Check, so the returned
    /// task belongs to this call; Check completes it at the end of a check that actually runs.
    /// </summary>
    internal Task CheckForShots(string number)
    {
        done = new TaskCompletionSource();
        Number.Text = number;

        Check();

        return done.Task;
    }

    /// <summary>
    /// Trims the input and does nothing if it is blank or a check is still running, leaving the
    /// previous result in place.
    /// </summary>
    private async void Check()
    {
        var number = Number.Text.Trim();
        if (number.Length == 0 || !check.IsEnabled)
        {
            return;
        }

        // Disabling the button before any await is what makes the IsEnabled test above block a
        // second check from Enter while one is running.
        check.IsEnabled = false;

        // The spinner replaces any previous result right away, so an old answer never stands
        // beside a new number.
        result.Content = Ui.M(new Spinner(34), 0, 20, 0, 0);

        try
        {
            // Found shows the certificate card; NotFound shows the server's message or, when that
            // is empty, a built-in text; any other outcome sets null and clears the slot.
            result.Content = await M.Site.VerifyCertificate(number, L.Lang) switch
            {
                CertificateCheck.Found found => Found(found.Certificate),

                CertificateCheck.NotFound nope => Ui.Box(
                    Ui.H(10, Ui.Glyph(Ic.Info, 18, "Sale"),
                        Ui.Text(nope.Message.Length > 0 ? nope.Message : L.T("مفيش شهادة بالرقم ده.",
                            "No certificate with this number."), 16, "Sale")),
                    null, "Sale", padding: new Thickness(18)),

                _ => null,
            };
        }
        catch (Exception ex)
        {
            // Any failure, including a network error, becomes readable text in the result slot
            // instead of escaping the async void method.
            result.Content = Ui.Text(ApiError.Describe(ex), 16, "Sale");
        }

        // Sits after try/catch so the button is re-enabled on success, not-found and failure
        // alike.
        check.IsEnabled = true;
        // done is null unless CheckForShots set it; TrySetResult does not throw if the task was
        // already completed.
        done?.TrySetResult();
    }

    /// <summary>
    /// Verified card: icon and heading, divider, then one row per non-empty field (Row skips empty
    /// ones) and the statement only when it has text.
    /// </summary>
    private static Element Found(Certificate c) => Ui.M(
        Ui.Box(
            Ui.V(14,
                Ui.H(10, Ui.Glyph(Ic.Completed, 24, "TurqText"),
                    Ui.HeadText(L.T("شهادة موثّقة", "Verified certificate"), 24, "TurqText")),
                Ui.Divider(),
                Row(L.T("الاسم", "Name"), c.NameAr),
                Row(L.T("الاسم بالإنجليزية", "Name (English)"), c.NameEn),
                Row(L.T("رقم الشهادة", "Number"), c.Number),
                Row(L.T("التخصص", "Specialization"), c.Specialization),
                c.Statement.Length > 0
                    ? Ui.Text(c.Statement, 16, "TextSoft")
                    : null),
            "TurqSoft", "TurqBorder", padding: new Thickness(24)),
        0, 8, 0, 0);

    /// <summary>
    /// Returns null for an empty value so the row is left out; the value's flow direction comes
    /// from its own script, so an Arabic name reads right to left even in the English interface.
    /// </summary>
    internal static Element? Row(string label, string value) => value.Length == 0
        ? null
        : Ui.Spread(
            Ui.Text(label, 16, "Muted"),
            Ui.With(Ui.HeadText(value, 17), t => t.FlowDirection = Ui.IsRightToLeft(value)
                ? FlowDirection.RightToLeft : FlowDirection.LeftToRight));
}

/// <summary>A plain list page: instructors and testimonials.</summary>
public abstract class ListPage<T> : PageView
{
    private readonly LoadView<IReadOnlyList<T>> view;

    /// <summary>
    /// Callers waiting on page readiness wait for the LoadView's load and first build.
    /// </summary>
    public sealed override Task Ready => view.Ready;

    protected ListPage()
    {
        // The builder ignores its second argument and assigns Scroller each time it builds, so
        // Scroller always points at the scroll view currently shown.
        view = new LoadView<IReadOnlyList<T>>(Load, (items, _) =>
        {
            var scroller = Ui.Scroll(
                Ui.M(Ui.Contain(Ui.V(28, Head(), Body(items)), 1180, 32), 0, 48, 0, 64));
            Scroller = scroller;

            return scroller;
        });

        Content = view;
    }

    protected abstract Task<IReadOnlyList<T>> Load();

    protected abstract Element Head();

    protected abstract Element Body(IReadOnlyList<T> items);

    /// <summary>
    /// Same filling pattern as MorePage.Tiles, but subclasses choose minimum width and column cap,
    /// and spacing is 18.
    /// </summary>
    protected static AdaptiveGrid Grid(double min, int max, IEnumerable<Element> items)
    {
        var grid = new AdaptiveGrid { MinItemWidth = min, MaxColumns = max, Spacing = 18 };
        foreach (var item in items)
        {
            grid.Children.Add(item);
        }

        return grid;
    }
}

public sealed class InstructorsPage() : ListPage<StaffMember>
{
    public override string Title => L.T("المدربون والمحاضرون", "Instructors");

    protected override Task<IReadOnlyList<StaffMember>> Load() => M.Site.Instructors(L.Lang);

    protected override Element Head() => Ui.SectionHead(new Heading(L.T("فريق المعهد", "Our team"),
        Ui.Parts(L.T("المدربون", "Instructors &"), L.T("والمحاضرون", "lecturers")), ""));

    /// <summary>
    /// Instructor cards are at least 220 wide, up to 5 per row, built with HomePage's card so both
    /// pages look alike.
    /// </summary>
    protected override Element Body(IReadOnlyList<StaffMember> items) =>
        Grid(220, 5, items.Select(HomePage.InstructorCard));
}

public sealed class TestimonialsPage() : ListPage<Review>
{
    public override string Title => L.T("آراء الدارسين", "Testimonials");

    protected override Task<IReadOnlyList<Review>> Load() => M.Site.Testimonials(L.Lang);

    protected override Element Head() => Ui.SectionHead(new Heading(L.T("قالوا عنا", "What they say"),
        Ui.Parts(L.T("آراء", "Student"), L.T("الدارسين", "testimonials")), ""));

    /// <summary>
    /// Review cards are at least 320 wide, up to 3 per row; each review's stars, text, name and
    /// course map onto CoursePage's review card.
    /// </summary>
    protected override Element Body(IReadOnlyList<Review> items) =>
        Grid(320, 3, items.Select(r => CoursePage.ReviewCard(r.Stars, r.Text, r.Name, r.Course)));
}
