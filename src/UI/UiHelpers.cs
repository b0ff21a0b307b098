using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DrariDor.Data;

namespace DrariDor.UI;

/// <summary>
/// The pieces every page is built from. A brush argument is a Theme resource key, so a theme
/// switch repaints what was built; <c>null</c> leaves the colour to the caller or the parent.
/// </summary>
public static class Ui
{
    /// <summary>Applies a change to an element and hands it back, for building in one expression.</summary>
    public static T With<T>(T element, Action<T> change)
    {
        change(element);
        return element;
    }

    public static T M<T>(this T element, double all) where T : FrameworkElement
    {
        element.Margin = new Thickness(all);
        return element;
    }

    public static T M<T>(this T element, double left, double top, double right, double bottom) where T : FrameworkElement
    {
        element.Margin = new Thickness(left, top, right, bottom);
        return element;
    }

    /// <summary>Body text, in the body font.</summary>
    public static TextBlock Text(string text, double size, string? kind = "Text", bool wrap = true, FontWeight? weight = null) =>
        Block(text, size, kind, wrap, Theme.Body, weight ?? FontWeights.Normal);

    /// <summary>Heading text, in the heading font, bold unless told otherwise.</summary>
    public static TextBlock HeadText(string text, double size, string? brush = "Text", FontWeight? weight = null, bool wrap = true) =>
        Block(text, size, brush, wrap, Theme.Head, weight ?? FontWeights.Bold);

    static TextBlock Block(string text, double size, string? brush, bool wrap, FontFamily font, FontWeight weight)
    {
        var block = new TextBlock
        {
            Text = text, FontSize = size, FontFamily = font, FontWeight = weight,
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
        };
        if (brush is not null) block.SetResourceReference(TextBlock.ForegroundProperty, brush);
        return block;
    }

    /// <summary>An icon from the system's icon font (see <see cref="Ic"/>).</summary>
    public static TextBlock Glyph(string glyph, double size = 16, string? brush = null)
    {
        var block = Block(glyph, size, brush, false, Theme.Icons, FontWeights.Normal);
        // Glyphs are centred vertically so they line up with text of a different size next to
        // them.
        block.VerticalAlignment = VerticalAlignment.Center;
        return block;
    }

    /// <summary>
    /// Without a border key, the thickness is zero, so a border with no brush takes no space.
    /// </summary>
    public static Border Box(UIElement? child, string? background = null, string? border = null,
        double radius = Theme.RadiusMd, Thickness? padding = null, double borderThickness = 1)
    {
        var box = new Border
        {
            Child = child, CornerRadius = new CornerRadius(radius), Padding = padding ?? new Thickness(0),
            BorderThickness = new Thickness(border is null ? 0 : borderThickness),
        };
        if (background is not null) box.SetResourceReference(Border.BackgroundProperty, background);
        if (border is not null) box.SetResourceReference(Border.BorderBrushProperty, border);
        return box;
    }

    public static FrameworkElement Card(UIElement child, double padding = 24) =>
        Box(child, "Card", "Line", Theme.RadiusLg, new Thickness(padding));

    /// <summary>A vertical stack; null children are left out.</summary>
    public static Stack V(double spacing, params UIElement?[] children) => Stacked(Orientation.Vertical, spacing, children);

    /// <summary>A row; children that don't say otherwise are centred on it.</summary>
    public static Stack H(double spacing, params UIElement?[] children)
    {
        // Only children left at the default Stretch are centred. An explicit Top or Bottom is
        // kept. Children added to the row later are not adjusted.
        var row = Stacked(Orientation.Horizontal, spacing, children);
        foreach (var child in row.Children.OfType<FrameworkElement>())
            if (child.VerticalAlignment == VerticalAlignment.Stretch) child.VerticalAlignment = VerticalAlignment.Center;
        return row;
    }

    static Stack Stacked(Orientation orientation, double spacing, UIElement?[] children)
    {
        var stack = new Stack { Orientation = orientation, Spacing = spacing };
        foreach (var child in children)
            if (child is not null) stack.Children.Add(child);
        return stack;
    }

    /// <summary>The site's centred container.</summary>
    public static FrameworkElement Contain(UIElement child, double max = 1180, double side = 32) =>
        new Container { Child = child, Max = max, Side = side };

    /// <summary>
    /// With the horizontal bar disabled, the content is measured to the viewport's width, which
    /// lets text wrap instead of running off to the side.
    /// </summary>
    public static ScrollViewer Scroll(UIElement content) => new()
    {
        Content = content, Focusable = false, PanningMode = PanningMode.VerticalOnly,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
    };

    /// <summary>A sideways strip; the mouse wheel still scrolls the page around it.</summary>
    public static UIElement HScroll(UIElement content)
    {
        var strip = new ScrollViewer
        {
            Content = content, Focusable = false, PanningMode = PanningMode.HorizontalOnly,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        // A ScrollViewer handles the wheel even when it can't scroll that way. The event is
        // therefore marked handled and raised again on the parent, so the page around the strip
        // scrolls. A strip with no visual parent lets the event through unchanged.
        strip.PreviewMouseWheel += (_, e) =>
        {
            if (VisualTreeHelper.GetParent(strip) is not UIElement parent) return;
            e.Handled = true;
            parent.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent });
        };
        return strip;
    }

    /// <summary>One element at the start of the line and one at its end.</summary>
    public static UIElement Spread(UIElement start, UIElement end, VerticalAlignment align = VerticalAlignment.Center)
    {
        // The start element takes the star column and the end element takes the Auto column. Under
        // a right-to-left flow, the columns and the Left/Right alignments mirror together, so
        // "start" and "end" still hold.
        var row = new Grid();
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        if (start is FrameworkElement first) { first.HorizontalAlignment = HorizontalAlignment.Left; first.VerticalAlignment = align; }
        if (end is FrameworkElement last) { last.HorizontalAlignment = HorizontalAlignment.Right; last.VerticalAlignment = align; }
        Grid.SetColumn(end, 1);
        row.Children.Add(start);
        row.Children.Add(end);
        return row;
    }

    /// <summary>
    /// A single template is built once and shared by every Plain button. Seal makes it read-only so
    /// it can be shared.
    /// </summary>
    static readonly ControlTemplate PlainTemplate = MakePlainTemplate();

    static ControlTemplate MakePlainTemplate()
    {
        // A transparent face, so the whole area takes the click, around the content as given.
        var face = new FrameworkElementFactory(typeof(Border));
        face.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        // The content alignments are bound through to the presenter, so the Stretch that Plain
        // sets makes the content fill the button.
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, new TemplateBindingExtension(Control.VerticalContentAlignmentProperty));
        face.AppendChild(content);
        var template = new ControlTemplate(typeof(Button)) { VisualTree = face };
        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(UIElement.OpacityProperty, 0.85));
        // The disabled trigger is added after the hover trigger. For the same property the later
        // trigger wins, so a disabled button under the mouse stays at 0.5.
        var off = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
        off.Setters.Add(new Setter(UIElement.OpacityProperty, 0.5));
        template.Triggers.Add(hover);
        template.Triggers.Add(off);
        template.Seal();
        return template;
    }

    /// <summary>Anything made clickable, with no chrome of its own; Content is the element given.</summary>
    public static Button Plain(UIElement content, Action? click, string? label = null)
    {
        var button = new Button
        {
            Content = content, Template = PlainTemplate, Cursor = Cursors.Hand,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
        };
        // Content can be a bare image or glyph, so the label gives screen readers a name.
        if (label is not null) AutomationProperties.SetName(button, label);
        if (click is not null) button.Click += (_, _) => click();
        return button;
    }

    /// <summary>A button in one of App.xaml's styles ("PrimaryButton", "GhostButton").</summary>
    public static Button Btn(string styleKey, UIElement content, Action click)
    {
        var button = new Button { Content = content };
        // The style is a resource reference, so a change to the style in the resources reaches
        // buttons that were already built.
        button.SetResourceReference(FrameworkElement.StyleProperty, styleKey);
        button.Click += (_, _) => click();
        return button;
    }

    /// <param name="width">Whether the button keeps the standard minimum width.</param>
    public static Button Primary(string text, Action click, string? glyph = null, bool width = true)
    {
        // Primary puts the glyph after the text, while Ghost puts it before. The accessible name
        // is set from the text because the content is a stack.
        var button = Btn("PrimaryButton", H(8, new Label(text, 16), glyph is null ? null : Glyph(glyph, 14)), click);
        if (width) button.MinWidth = 160;
        AutomationProperties.SetName(button, text);
        return button;
    }

    public static Button Ghost(string text, Action click, string? glyph = null)
    {
        var button = Btn("GhostButton", H(8, glyph is null ? null : Glyph(glyph, 14), new Label(text, 16)), click);
        AutomationProperties.SetName(button, text);
        return button;
    }

    /// <summary>A round icon button; its Content is a Border holding the glyph's TextBlock.</summary>
    public static Button IconButton(string glyph, string label, Action click, string brush, double size)
    {
        // The glyph is 40% of the button's size. A radius of half the size on a square face makes
        // a circle, so a size of 40 gives a 16-point glyph in a 40 × 40 circle.
        var face = Box(With(Glyph(glyph, size * 0.4, brush), g => g.HorizontalAlignment = HorizontalAlignment.Center),
            "Glass", "Line", size / 2);
        face.Width = face.Height = size;
        return Plain(face, click, label);
    }

    /// <summary>A "see more" link with an arrow pointing onward.</summary>
    public static Button LinkArrow(string text, Action click) =>
        Plain(H(8, HeadText(text, 15, "CyanText", wrap: false), Glyph(Ic.Next, 12, "CyanText")), click, text);

    public static UIElement WhatsAppButton(string text, Action click)
    {
        var icon = WhatsAppIcon(18);
        icon.Fill = Brushes.White;
        var button = Btn("PrimaryButton", H(8, icon, new Label(text, 16)), click);
        // These are local values, so they override the PrimaryButton style's background and
        // foreground and don't follow a theme switch.
        button.Background = Theme.B(Theme.WhatsApp);
        button.Foreground = Brushes.White;
        AutomationProperties.SetName(button, text);
        return button;
    }

    /// <summary>The WhatsApp mark: a round speech bubble holding a handset. Callers set Fill.</summary>
    public static Shape WhatsAppIcon(double size) => new System.Windows.Shapes.Path
    {
        // Outer ring clockwise, its hole counter-clockwise, so the nonzero rule leaves a ring that
        // the tail joins and the handset sits in.
        Data = Geometry.Parse("F1 M 2,11.5 A 10,10 0 1 1 22,11.5 A 10,10 0 1 1 2,11.5 Z " +
            "M 4,11.5 A 8,8 0 1 0 20,11.5 A 8,8 0 1 0 4,11.5 Z M 3.6,16 L 8,20.4 L 2,22 Z " +
            "M 8.6,7 C 8,7 7.5,7.6 7.5,8.4 C 7.5,11.8 11.6,16 15.1,16 C 15.9,16 16.5,15.5 16.5,15 L 16.5,13.8 " +
            "L 14.5,13 L 13.6,14 C 12,13.3 10.7,12 10,10.4 L 11,9.5 L 10.2,7.5 Z"),
        Stretch = Stretch.Uniform, Width = size, Height = size, FlowDirection = FlowDirection.LeftToRight,
    };

    /// <summary>Pins an element left to right: numbers, addresses, Latin names.</summary>
    public static T Ltr<T>(T element) where T : FrameworkElement
    {
        element.FlowDirection = FlowDirection.LeftToRight;
        return element;
    }

    /// <summary>Cuts the text after a number of lines, with an ellipsis.</summary>
    public static UIElement Lines(TextBlock text, int maxLines)
    {
        // A NaN LineHeight means none was set, so 1.6 × FontSize is used instead. For example,
        // size 19 gives 30.4 per line, and two lines cap MaxHeight at 60.8. BlockLineHeight makes
        // each line exactly that tall, so the cut falls between lines.
        var line = double.IsNaN(text.LineHeight) ? text.FontSize * 1.6 : text.LineHeight;
        text.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
        text.LineHeight = line;
        text.MaxHeight = line * maxLines;
        text.TextWrapping = TextWrapping.Wrap;
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        return text;
    }

    public static FrameworkElement Pill(string text, PillTone tone, string? glyph = null)
    {
        var (back, line, ink) = tone switch
        {
            PillTone.Accent => ("CyanSoft", "CyanBorder", "CyanText"),
            PillTone.Turq => ("TurqSoft", "TurqBorder", "TurqText"),
            PillTone.Sale => ("Sale", "Sale", "OnBrand"),
            _ => ("Chip", "LineStrong", "TextSoft"),
        };
        // A radius of 99 rounds the ends fully at any pill height. The pill is aligned Left so a
        // vertical stack doesn't stretch it.
        var pill = Box(H(6, glyph is null ? null : Glyph(glyph, 12, ink), HeadText(text, 13, ink, FontWeights.SemiBold, false)),
            back, line, 99, new Thickness(12, 4, 12, 5));
        pill.HorizontalAlignment = HorizontalAlignment.Left;
        return pill;
    }

    /// <summary>A heading in two parts, the second in the accent colour.</summary>
    public static IReadOnlyList<HeadingPart> Parts(string plain, string accent) => [new(plain, 0), new(accent, 1)];

    public static TextBlock Accent(IReadOnlyList<HeadingPart> parts, double size, string brush = "Text")
    {
        // HeadText starts the block with one empty run, which is cleared before the parts are
        // added. Accent 1 is shown in cyan, any other value above 0 in turquoise, and 0 keeps the
        // block's own brush.
        var block = HeadText("", size, brush, FontWeights.ExtraBold);
        block.Inlines.Clear();
        for (int i = 0; i < parts.Count; i++)
        {
            if (i > 0) block.Inlines.Add(new Run(" "));
            var run = new Run(parts[i].Text);
            if (parts[i].Accent > 0) run.SetResourceReference(TextElement.ForegroundProperty, parts[i].Accent == 1 ? "CyanText" : "TurqText");
            block.Inlines.Add(run);
        }
        return block;
    }

    /// <summary>The small line above a heading; null when there is no text.</summary>
    public static UIElement? Eyebrow(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var rule = new Rectangle { Width = 26, Height = 2, RadiusX = 1, RadiusY = 1 };
        rule.SetResourceReference(Shape.FillProperty, "Cyan");
        var row = H(10, rule, HeadText(text, 14, "CyanText", FontWeights.SemiBold, false));
        row.HorizontalAlignment = HorizontalAlignment.Left;
        return row;
    }

    /// <summary>Eyebrow, heading and intro; with a label and an action, a "more" link at the end.</summary>
    public static UIElement SectionHead(Heading h, string? moreLabel = null, Action? onMore = null)
    {
        var head = V(10, Eyebrow(h.Eyebrow), Accent(h.Parts, 34),
            h.Intro.Length > 0 ? With(Text(h.Intro, 17, "Muted"), t => t.MaxWidth = 760) : null);
        // The "more" link appears only when both a label and an action are given.
        return moreLabel is null || onMore is null ? head : Spread(head, LinkArrow(moreLabel, onMore), VerticalAlignment.Bottom);
    }

    public static UIElement Divider()
    {
        var line = new Rectangle { Height = 1 };
        line.SetResourceReference(Shape.FillProperty, "Line");
        return line;
    }

    /// <summary>A course in the catalogue's grid; progress once enrolled, the price before.</summary>
    public static UIElement CourseCard(Course c, Action open)
    {
        // Empty pieces are dropped so the separator never dangles. A course with 0 lessons shows
        // only its duration, or nothing at all.
        var facts = string.Join(" · ", new[]
        {
            c.Lessons > 0 ? L.T($"{c.Lessons} دروس", $"{c.Lessons} lessons") : "", Format.Hours(c.Duration),
        }.Where(f => f.Length > 0));
        var body = V(12,
            c.Category is { } category ? Pill(category.Name, PillTone.Accent) : null,
            Lines(HeadText(c.Title, 19), 2),
            facts.Length > 0 ? Text(facts, 14, "Muted") : null,
            Divider(),
            c.Enrolled && c.Progress is { } progress ? ProgressLine(progress.Percent, progress.IsCompleted) : PriceBlock(c.Price));
        var card = Box(V(0,
            new AspectBox { Ratio = 16.0 / 9, Child = new RemoteImage(c.Image ?? "", Stretch.UniformToFill) },
            body.M(20)), "Card", "Line", Theme.RadiusLg);
        // A Border doesn't clip its children to its CornerRadius, so the clip is redrawn at every
        // size to round the image's corners too.
        card.SizeChanged += (_, e) => card.Clip = new RectangleGeometry(new Rect(e.NewSize), Theme.RadiusLg, Theme.RadiusLg);
        return Plain(card, open, c.Title);
    }

    public static UIElement ProgressLine(double percent, bool completed)
    {
        // The two star columns split the bar as share : 100 − share, so 35 gives 35* and 65*. The
        // track spans both columns, and the fill sits in the first column only.
        var share = Math.Clamp(percent, 0, 100);
        var bar = new Grid { Height = 8 };
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(share, GridUnitType.Star) });
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100 - share, GridUnitType.Star) });
        var track = Box(null, "Line", null, 4);
        Grid.SetColumnSpan(track, 2);
        bar.Children.Add(track);
        bar.Children.Add(Box(null, completed ? "Turquoise" : "Cyan", null, 4));
        return V(8, Spread(
            Text(completed ? L.T("مكتملة", "Completed") : L.T("التقدّم", "Progress"), 14, "Muted", false),
            Ltr(HeadText(Format.Number(Math.Round(share)) + "%", 14, completed ? "TurqText" : "CyanText", wrap: false))), bar);
    }

    /// <summary>Free, or the price with the price before the discount struck through.</summary>
    public static UIElement PriceBlock(Price? price)
    {
        // A null price is shown as free, the same as a price marked Free.
        if (price is null || price.Free) return HeadText(L.T("مجاناً", "Free"), 22, "TurqText", FontWeights.ExtraBold, false);
        return H(10,
            price.Amount is { } amount ? HeadText(Format.Money(amount, price.Currency), 22, "Text", FontWeights.ExtraBold, false) : null,
            price.Regular is { } regular && regular > (price.Amount ?? 0)
                ? With(Text(Format.Money(regular, price.Currency), 15, "Muted", false), t => t.TextDecorations = TextDecorations.Strikethrough)
                : null,
            price.DiscountPercent is { } percent ? Pill(L.T($"خصم {percent}%", $"{percent}% off"), PillTone.Sale) : null);
    }

    public static UIElement EmptyState(string glyph, string text, UIElement? action)
    {
        if (action is FrameworkElement centred) centred.HorizontalAlignment = HorizontalAlignment.Center;
        var panel = V(16,
            With(Glyph(glyph, 44, "CyanText"), g => g.HorizontalAlignment = HorizontalAlignment.Center),
            With(Text(text, 17, "TextSoft"), t =>
            {
                t.TextAlignment = TextAlignment.Center;
                t.HorizontalAlignment = HorizontalAlignment.Center;
                t.MaxWidth = 560;
            }),
            action);
        panel.HorizontalAlignment = HorizontalAlignment.Center;
        panel.VerticalAlignment = VerticalAlignment.Center;
        panel.Margin = new Thickness(32, 64, 32, 64);
        return panel;
    }

    public static UIElement ErrorView(Exception error, Action retry) =>
        EmptyState(Ic.Info, ApiError.Describe(error), Primary(L.T("حاول تاني", "Try again"), retry, Ic.Refresh, false));

    /// <summary>The person's photo, over the first letter of the name until it arrives.</summary>
    public static UIElement Avatar(string name, string? url, double size)
    {
        var face = new Grid { Width = size, Height = size };
        face.Children.Add(Box(With(HeadText(name.Length > 0 ? name[..1] : "؟", size * 0.4, "CyanText", wrap: false), t =>
        {
            t.HorizontalAlignment = HorizontalAlignment.Center;
            t.VerticalAlignment = VerticalAlignment.Center;
        }), "CyanSoft", "CyanBorder", size / 2));
        // The photo is added after the letter, so it is drawn on top of it and covers it once
        // loaded.
        if (!string.IsNullOrEmpty(url)) face.Children.Add(new RemoteImage(url, Stretch.UniformToFill, size / 2, false));
        return face;
    }

    /// <summary>A button caption that takes the button's own colour.</summary>
    public static UIElement Label(string text, double size = 15) => new Label(text, size);

    public static void Alert(string message)
    {
        // Arabic text gets right-to-left reading and right alignment in the box. Without a loaded
        // window, the box has no owner and an empty caption.
        var options = L.Ar ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : MessageBoxOptions.None;
        if (App.Window is { IsLoaded: true } owner)
            MessageBox.Show(owner, message, owner.Title, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, options);
        else
            MessageBox.Show(message, "", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, options);
    }

    /// <summary>Hands a link (web, mailto:, tel:…) to the system's own handler.</summary>
    public static void OpenExternal(string url)
    {
        // UseShellExecute is what hands a URL or a mailto:/tel: link to its registered handler
        // rather than trying to run it. Only the two failures of a missing handler are caught, and
        // anything else propagates.
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            Alert(L.T("مش قادر أفتح الرابط ده:", "This link couldn't be opened:") + "\n" + url);
        }
    }

    /// <summary>True when the first letter with a direction is Arabic (or Hebrew).</summary>
    public static bool IsRightToLeft(string text)
    {
        foreach (var ch in text)
        {
            // The range check comes before the letter check, so a character in these ranges
            // decides the result even if it isn't a letter. For example, Arabic-Indic ٣ gives
            // true, while '3' is not a letter and is passed over. Text with no letters, or empty
            // text, gives false.
            if (ch is >= '\u0590' and <= '\u08FF' or >= '\uFB1D' and <= '\uFDFF' or >= '\uFE70' and <= '\uFEFC') return true;
            if (char.IsLetter(ch)) return false;
        }
        return false;
    }
}

/// <summary><see cref="Ui.With{T}"/> as an extension, for chains.</summary>
public static class UiChain
{
    public static T With<T>(this T element, Action<T> change) => Ui.With(element, change);
}

/// <summary>A button's caption, in the heading font and the button's own colour.</summary>
public sealed class Label : TextBlock
{
    public Label(string text, double size = 15)
    {
        Text = text;
        FontSize = size;
        FontFamily = Theme.Head;
        FontWeight = FontWeights.Bold;
        VerticalAlignment = VerticalAlignment.Center;
    }
}
