/*
 * Shows the course catalogue with a search box and category chips. Courses load through a LoadView
 * whose build callback stores the list and builds the page. Categories load separately and trigger
 * a Refresh when they arrive. Refresh applies the search text and the selected category, then
 * rebuilds the chips, the count line, the card grid and the empty state inside controls that are
 * kept across loads. OnShown restores the category from R and reloads when the session's change
 * counter has moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DrariDor.Data;
using DrariDor.UI;
using static DrariDor.Data.L;
using static DrariDor.UI.Ui;

namespace DrariDor.Pages;

public sealed class CoursesPage : PageView
{
    /// <summary>
    /// The current load view; Ready forwards to it, and the build callback compares against it so a
    /// replaced load builds nothing.
    /// </summary>
    private LoadView<List<Course>>? view;
    private List<Category> categories = new();
    private List<Course> list = new();

    public override string Title => T("الدورات والدبلومات", "Courses & diplomas");

    /// <summary>
    /// The constructor calls Load, so view is set before anything can ask for Ready.
    /// </summary>
    public override Task Ready => view!.Ready;

    private readonly TextBox search = new();
    private readonly WrapPanel filters = new();
    private readonly TextBlock count = Text("", 16, "Muted");
    private readonly AdaptiveGrid grid = new() { MinItemWidth = 320, MaxColumns = 3, Spacing = 20 };
    private readonly ContentControl empty = new() { Focusable = false };
    /// <summary>
    /// Holds a category Id; null means all courses are shown.
    /// </summary>
    private int? category;
    /// <summary>
    /// Stays -1 until the first OnShown, so the first showing does not reload what the constructor
    /// already loaded.
    /// </summary>
    private int seenChanges = -1;

    public CoursesPage()
    {
        search.TextChanged += (_, _) => Refresh();
        Load();
        LoadCategories();
    }

    private void Load()
    {
        // The build callback stores the courses before building, because Build calls Refresh and
        // Refresh filters this list. A view replaced by a later load builds nothing, so its older
        // courses can't land last or take back the kept controls.
        LoadView<List<Course>>? mine = null;
        view = mine = new LoadView<List<Course>>(() => M.Courses(), (courses, _) => { if (view != mine) return new Grid(); list = courses; return Build(); });
        Content = view;
    }

    private async void LoadCategories()
    {
        // If the request fails, categories stay empty and the filter row shows only the
        // all-courses chip.
        try { categories = await M.Api.Categories(); Refresh(); } catch { }
    }

    public override void OnShown()
    {
        category = R.CoursesCategory;
        // For example, if Changes has gone from 3 to 4 since the page was last shown, a new view
        // replaces the old one.
        if (seenChanges != -1 && seenChanges != M.Session.Changes) Load();
        seenChanges = M.Session.Changes;
        // The category may have been changed elsewhere through R, so the list is filtered again
        // even without a reload.
        Refresh();
    }

    private UIElement Build()
    {
        // The kept controls leave the previous load's tree first, so a reload can place them again.
        foreach (var kept in new FrameworkElement[] { search, filters, count, grid, empty }) (kept.Parent as Panel)?.Children.Remove(kept);
        var sub = Ui.Parts(T("الدورات", "Courses &"), T("والدبلومات", "Diplomas"));
        var head = SectionHead(new Heading(T("الكتالوج الكامل", "The full catalogue"), sub,
            T("اختر المسار الذي يناسب تخصصك — الطب الرياضي، أو تدريب كرة القدم، أو اللياقة البدنية والإعداد البدني. كل دورة تنتهي بشهادة من المعهد يمكن التحقق من صحتها إلكترونياً.",
              "Programmes across sports medicine, football coaching and analysis, and physical preparation. Each ends in a certificate from the institute that can be verified online.")));
        var field = Ui.With(Forms.Field(search, T("ابحث باسم الدورة", "Search by course name"), Ic.Search, false), f => f.Width = 520);
        field.HorizontalAlignment = HorizontalAlignment.Left;
        var page = Ui.M(Ui.V(24, head, field, filters, count, grid, empty), 0, 48, 0, 56);

        var whole = Ui.V(0, Ui.Contain(page, 1180), HelpBand());
        Refresh();
        var scroller = Scroll(whole);
        Scroller = scroller;
        return scroller;
    }

    private void Refresh()
    {
        var needle = search.Text.Trim();
        // A course passes when no category is chosen or any of its categories has that Id, where
        // null categories count as none. The search text must also be empty or appear in the title
        // or excerpt, ignoring case. For example, "fit" matches "Fitness coaching".
        var shown = list.Where(c => (category is not { } cat || (c.Categories ?? new()).Any(x => x.Id == cat)) &&
            (needle.Length == 0 || c.Title.Contains(needle, StringComparison.OrdinalIgnoreCase) ||
             (c.Excerpt ?? "").Contains(needle, StringComparison.OrdinalIgnoreCase))).ToList();
        filters.Children.Clear();
        // This chip counts the whole list, not the filtered one.
        filters.Children.Add(Filter(T("كل الدورات", "All courses"), list.Count, category is null, () => category = null));
        foreach (var c in categories)
            filters.Children.Add(Filter(c.Name, c.Count ?? 0, category == c.Id, () => category = category == c.Id ? null : c.Id));
        count.Inlines.Clear();
        count.Inlines.Add(new Run(T("عرض ", "Showing ")));
        var shownCount = new Bold(new Run(shown.Count.ToString()));
        shownCount.SetResourceReference(TextElement.ForegroundProperty, "CyanText");
        count.Inlines.Add(shownCount);
        count.Inlines.Add(new Run(T(" من إجمالي ", " of ")));
        count.Inlines.Add(new Bold(new Run(list.Count.ToString())));
        count.Inlines.Add(new Run(T(" دورة", " courses")));
        grid.Children.Clear();
        foreach (var c in shown) grid.Children.Add(CourseCard(c, () => R.Push(new CoursePage(c.Id))));
        // The empty state appears only when courses exist but none match; an empty catalogue shows
        // no message.
        empty.Content = shown.Count == 0 && list.Count > 0
            ? EmptyState(Ic.Search, T("مفيش دورات بالشكل ده.", "No courses match."), null)
            : null;
    }

    private UIElement Filter(string label, int n, bool active, Action pick)
    {
        var text = HeadText(label, 15, active ? null : "Text");
        // The count badge is a rounded box around the number; when the chip is not active it uses
        // the card background.
        var count = Box(HeadText(n.ToString(), 12, active ? null : "Muted", FontWeights.SemiBold), active ? null : "Card", null, 99, new(8, 1, 8, 2), 1);
        if (active)
        {
            text.Foreground = Theme.B(Theme.DarkPage);
            ((TextBlock)count.Child).Foreground = Theme.B(Theme.DarkPage);
            count.Background = Theme.B(0x04182Fu, 0.12);
        }
        return Ui.M(Plain(Box(Ui.H(8, text, count), active ? "Cyan" : "Glass", active ? "Cyan" : "Line", 99, new(18, 8, 14, 8)), () =>
        {
            // The chip first applies its choice, then stores it in R so OnShown can restore it,
            // then rebuilds every chip so the active styling moves.
            pick();
            R.CoursesCategory = category;
            Refresh();
        }, label), 0, 0, 10, 10);
    }

    private static UIElement HelpBand()
    {
        var head = SectionHead(new Heading(T("لم تجد ما تبحث عنه؟", "Not sure which one fits you?"),
            Ui.Parts(T("نساعدك في اختيار", "We'll help you pick"), T("المسار المناسب", "the right track")),
            T("راسلنا على واتساب أو اتصل بنا، وسنرشدك إلى الدورة الأنسب لمستواك وهدفك المهني، ومواعيد أقرب مجموعة.",
              "Tell us your background and what you want to do, and we will point you at the right track and the next group's dates.")));
        var actions = H(12, WhatsAppButton(T("استفسر على واتساب", "Ask on WhatsApp"),
            () => OpenExternal(Contact.WhatsApp(T("السلام عليكم، محتاج مساعدة في اختيار الدورة المناسبة.", "Hello, I need help choosing a course.")))),
            Ghost(T("صفحة التواصل", "Contact page"), () => R.Web(M.Site.Url(SitePage.Contact), T("تواصل معنا", "Contact us"))));
        var band = new Border
        {
            Child = Ui.M(Contain(Ui.V(24, head, actions), 1180), 0, 56, 0, 56),
        };
        // A resource reference rather than a fixed brush, so the band follows later changes to the
        // resource.
        band.SetResourceReference(Border.BackgroundProperty, "Band");
        return band;
    }
}
