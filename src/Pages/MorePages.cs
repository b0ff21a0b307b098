/*
 * Two list pages, a photo gallery and a book library, both loaded for the current language L.Lang.
 * Clicking a gallery tile opens Viewer, which adds a full-window overlay grid to App.Window.Root.
 * The overlay holds the image frame, the caption, the previous and next arrows and a close button.
 * The arrows, the key handler and Switch all share one local index, and Switch is the only place
 * that changes it. Library cards show a cover, an optional featured pill, meta text and a download
 * button that opens the book URL externally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DrariDor.Data;
using DrariDor.UI;

namespace DrariDor.Pages;

public sealed class GalleryPage : ListPage<GalleryPhoto>
{
    public override string Title => L.T("ألبوم الصور", "Photo album");
    protected override Task<IReadOnlyList<GalleryPhoto>> Load() => M.Site.Gallery(L.Lang);

    protected override UIElement Head() => Ui.SectionHead(new Heading(
        L.T("من قلب المعهد", "Life at the institute"),
        Ui.Parts(L.T("ألبوم", "Photo"), L.T("الصور", "album"))));

    protected override UIElement Body(IReadOnlyList<GalleryPhoto> items) =>
        Grid(200, 6, items.Select<GalleryPhoto, UIElement>((p, i) => Ui.Plain(new AspectBox
        {
            // square tiles cost nothing and keep mixed aspects looking like one wall
            Ratio = 1,
            Child = new RemoteImage(p.Thumb, System.Windows.Media.Stretch.UniformToFill, 12),
        }, () => Viewer(items, i), p.Caption)));

    // A lightbox over the whole window: arrows, arrow keys, Esc.
    void Viewer(IReadOnlyList<GalleryPhoto> photos, int start)
    {
        // This is shared state for the whole viewer. The closures read it, and only Switch assigns
        // it.
        int index = start;
        var frame = new System.Windows.Controls.ContentControl
        {
            Focusable = false,
            Margin = new System.Windows.Thickness(80, 40, 80, 90),
        };
        var caption = Ui.With(Ui.Text("", 16), t =>
        {
            t.Foreground = System.Windows.Media.Brushes.White;
            t.TextAlignment = System.Windows.TextAlignment.Center;
            t.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            t.Margin = new System.Windows.Thickness(80, 0, 80, 36);
        });

        // Builds a round 52px button with a translucent white fill, centred vertically with an
        // 18px margin. It is reused for previous, next and close.
        System.Windows.Controls.Button Arrow(string glyph, Action go, System.Windows.HorizontalAlignment side) =>
            Ui.With(Ui.Plain(new System.Windows.Controls.Border
            {
                Width = 52, Height = 52, CornerRadius = new System.Windows.CornerRadius(26),
                Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(0x5A, 0xFF, 0xFF, 0xFF)),
                Child = Ui.With(Ui.Glyph(glyph, 18), g =>
                {
                    g.Foreground = System.Windows.Media.Brushes.White;
                    g.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }),
            }, go), b =>
            {
                b.HorizontalAlignment = side;
                b.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                b.Margin = new System.Windows.Thickness(18);
            });

        // The layer has a nearly opaque black fill and is focusable, so it can take keyboard focus
        // and receive the KeyDown events below.
        var layer = new System.Windows.Controls.Grid
        {
            Background = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(0xF0, 0x00, 0x00, 0x00)),
            Focusable = true,
        };
        // Closing just removes the layer from Root, and the viewer keeps no other state.
        var close = Arrow(Ic.Cancel,
            () => App.Window.Root.Children.Remove(layer),
            System.Windows.HorizontalAlignment.Right);
        // Arrow centres every button vertically, so the close button is moved to the top here.
        close.VerticalAlignment = System.Windows.VerticalAlignment.Top;
        layer.Children.Add(frame);
        layer.Children.Add(caption);
        // Under L.Ar the chevron glyphs swap, but the left button still steps to index - 1 and the
        // right button to index + 1.
        layer.Children.Add(Arrow(L.Ar ? Ic.ChevronRight : Ic.ChevronLeft,
            () => Switch(index - 1), System.Windows.HorizontalAlignment.Left));
        layer.Children.Add(Arrow(L.Ar ? Ic.ChevronLeft : Ic.ChevronRight,
            () => Switch(index + 1), System.Windows.HorizontalAlignment.Right));
        layer.Children.Add(close);
        layer.KeyDown += (_, e) =>
        {
            // Under L.Ar the arrow keys are reversed, so Right steps to index - 1 and Left to
            // index + 1.
            if (e.Key == System.Windows.Input.Key.Escape)
                App.Window.Root.Children.Remove(layer);
            else if (e.Key == System.Windows.Input.Key.Right) Switch(index + (L.Ar ? -1 : 1));
            else if (e.Key == System.Windows.Input.Key.Left) Switch(index + (L.Ar ? 1 : -1));
        };

        void Switch(int i)
        {
            // Adding Count before the modulo keeps the result in range at both ends. With 5
            // photos, i = -1 gives (4) % 5 = 4, and i = 5 gives 10 % 5 = 0.
            index = (i + photos.Count) % photos.Count; // wrapping reads better than stopping
            // The viewer loads the full image instead of the thumbnail and uses Uniform stretch,
            // so the whole photo fits inside the frame.
            frame.Content = new RemoteImage(photos[index].Full,
                System.Windows.Media.Stretch.Uniform, 0, false);
            caption.Text = photos[index].Caption;
        }

        Switch(start);
        // Spanning three rows lets the overlay cover all of Root's rows instead of only the first
        // one.
        System.Windows.Controls.Grid.SetRowSpan(layer, 3);
        App.Window.Root.Children.Add(layer);
        // Focus has to move to the layer so its KeyDown handler receives Escape and the arrow
        // keys.
        layer.Focus();
    }
}

public sealed class LibraryPage : ListPage<Book>
{
    public override string Title => L.T("مكتبة المعهد", "Library");
    protected override Task<IReadOnlyList<Book>> Load() => M.Site.Library(L.Lang);

    protected override UIElement Head() => Ui.SectionHead(new Heading(
        L.T("تحميل مجاني", "Free downloads"),
        Ui.Parts(L.T("مكتبة", "The institute"), L.T("المعهد", "library")),
        L.T("كتاب جديد كل أسبوع، والتحميل مجاني ومن غير تسجيل.",
            "A new book every week, free to download.")));

    protected override UIElement Body(IReadOnlyList<Book> items) =>
        Grid(420, 2, items.Select(b => Ui.Card(Ui.H(18,
            new RemoteImage(b.Cover, System.Windows.Media.Stretch.UniformToFill, 10)
            {
                Width = 120, Height = 160,
            },
            Ui.V(8,
                b.Featured ? Ui.Pill(L.T("كتاب الأسبوع", "Book of the week"), PillTone.Accent) : null,
                Ui.With(Ui.HeadText(b.Title, 19), t => t.MaxWidth = 380),
                b.Meta.Length > 0 ? Ui.With(Ui.Text(b.Meta, 14, "Muted"), t => t.MaxWidth = 380) : null,
                Ui.With(Ui.Ghost(L.T("حمّل الكتاب", "Download"),
                    () => Ui.OpenExternal(b.Url), Ic.Download),
                    x => x.HorizontalAlignment = System.Windows.HorizontalAlignment.Left))), 18)));
}
