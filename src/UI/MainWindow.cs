/*
 * Builds the main window shell in code: a three-row grid with a header, a back-navigation sub-bar
 * and a content host, plus a floating WhatsApp button laid over the content row. Window geometry
 * is restored from settings when it still fits the screens, and saved again on closing. The header
 * is rebuilt from scratch on page changes, session changes, language changes and when the width
 * crosses 1180 px. Page changes also rebuild the sub-bar and set the button's visibility, reading
 * the router each time. Colours are bound as resource references, so a theme switch repaints
 * without a rebuild.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using DrariDor.Data;

namespace DrariDor.UI;

/// <summary>Application shell: header + sub-bar + content host + floating WhatsApp.</summary>
public sealed class MainWindow : Window
{
    public Grid Root { get; } = new();
    readonly Border header = new(), subBar = new();
    /// <summary>
    /// Not focusable, so the host adds no tab stop of its own, and both alignments stretch so the
    /// current page fills the star row.
    /// </summary>
    readonly ContentControl host = new()
    {
        Focusable = false,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
    };
    /// <summary>
    /// Assigned once in the constructor; RefreshChrome only toggles its visibility per page.
    /// </summary>
    readonly Button whatsapp;

    public MainWindow()
    {
        Title = L.T("أكاديمية نورثفيلد للتدريب البدني", "Northfield Academy of Athletic Training");
        Icon = ImageCache.Local("Assets/app.ico");
        // Runs before any content is built, so size, position and maximized state are set before
        // the window first shows; Remember on Closing stores them for the next start.
        Place();
        Closing += (_, _) => Remember();

        // Layout rounding and ideal text formatting, set once and inherited by
        // every control and every future page.
        UseLayoutRounding = true;
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Ideal);
        // Always Western digits, even in Arabic UI.
        NumberSubstitution.SetCultureSource(this, NumberCultureSource.Override);
        NumberSubstitution.SetSubstitution(this, NumberSubstitutionMethod.European);

        // A resource reference, not a copied brush: when Theme.Apply replaces the "Page" entry,
        // the window repaints with the new one.
        SetResourceReference(BackgroundProperty, "Page");

        // Row 0 holds the header and row 1 the sub-bar; both are Auto, so a collapsed sub-bar
        // takes no height.
        Root.RowDefinitions.Add(new() { Height = GridLength.Auto });
        Root.RowDefinitions.Add(new() { Height = GridLength.Auto });
        // The content row takes all remaining height and is shared by the host and the floating
        // button.
        Root.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });
        Root.SetResourceReference(Panel.BackgroundProperty, "Page");

        Grid.SetRow(subBar, 1);
        Grid.SetRow(host, 2);
        Root.Children.Add(header);
        Root.Children.Add(subBar);
        Root.Children.Add(host);

        // Floating WhatsApp — bottom corner ABOVE the page, so it is always reachable,
        // with a uniform 24 px inset from the corner.
        var waBack = new Grid { Width = 58, Height = 58 };
        waBack.Children.Add(new System.Windows.Shapes.Ellipse
        {
            Fill = Theme.B(Theme.WhatsApp),
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                BlurRadius = 16, ShadowDepth = 4, Opacity = 0.35,
            },
        });
        var waGlyph = Ui.WhatsAppIcon(28);
        waGlyph.Fill = Brushes.White;
        waGlyph.HorizontalAlignment = HorizontalAlignment.Center;
        waGlyph.VerticalAlignment = VerticalAlignment.Center;
        waBack.Children.Add(waGlyph);
        whatsapp = Ui.Plain(waBack,
            () => Ui.OpenExternal(Contact.WhatsApp(L.T(
                "السلام عليكم، أريد الاستفسار عن دورات المعهد.",
                "Hello, I'd like to ask about the institute's courses."))),
            L.T("تواصل على واتساب", "WhatsApp"));
        // Alignment is mirrored by Root's flow direction, so the button sits bottom-left in
        // English and bottom-right in the right-to-left Arabic layout.
        whatsapp.HorizontalAlignment = HorizontalAlignment.Left;
        whatsapp.VerticalAlignment = VerticalAlignment.Bottom;
        whatsapp.Margin = new Thickness(24);
        Grid.SetRow(whatsapp, 2);
        // Added after host in the same row, so it is drawn over the page content.
        Root.Children.Add(whatsapp);

        Content = Root;
        // Sets flow direction and culture and builds the first header before any router event
        // arrives.
        ApplyLanguage();

        App.Router.Changed += Render;
        // Dispatcher.Invoke runs the header rebuild on the window's thread, whichever thread
        // raises the event; OnShown then lets the current page react to the new user.
        App.Model.Session.Changed += () => Dispatcher.Invoke(() => { BuildHeader(); App.Router.Current.OnShown(); });
        // Native title bar follows the app theme.
        SourceInitialized += (_, _) => Theme.TitleBar(this);
        PreviewMouseDown += (_, e) =>
        {
            // XButton1 is the mouse's side "back" button.
            if (e.ChangedButton == MouseButton.XButton1)
            {
                App.Router.Back();
                e.Handled = true;
            }
        };
        PreviewKeyDown += (_, e) =>
        {
            // While Alt is held WPF reports Key.System and puts the real key in SystemKey, so
            // Alt+Left is only seen after this unwrap.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // The modifier test is exact, so Ctrl+Alt+Left does not navigate back.
            if ((key == Key.Left && Keyboard.Modifiers == ModifierKeys.Alt)
                || key == Key.BrowserBack)
            {
                App.Router.Back();
                e.Handled = true;
            }
        };
    }

    /// <summary>Open at 1320×860, centred in the work area.
    /// Restores the last session's size when it still exists on screen.</summary>
    void Place()
    {
        var area = SystemParameters.WorkArea;
        // Minimums are capped by the work area, so on a screen smaller than 900×620 the minimum
        // never exceeds what can be shown.
        MinWidth = Math.Min(900, area.Width);
        MinHeight = Math.Min(620, area.Height);
        // Manual placement makes the Left and Top assigned below take effect.
        WindowStartupLocation = WindowStartupLocation.Manual;

        var saved = Settings.Current.Window;
        if (saved != null
            && Fits(new Rect(saved.Left, saved.Top, saved.Width, saved.Height)))
        {
            // Normal bounds are set before maximizing, so un-maximizing returns to the saved size
            // and position.
            Left = saved.Left; Top = saved.Top; Width = saved.Width; Height = saved.Height;
            if (saved.Maximized) WindowState = WindowState.Maximized;
            return;
        }

        // Default: 1320×860, centred, kept 20 px inside the work area.
        Width = Math.Min(1320, area.Width - 40);
        Height = Math.Min(860, area.Height - 40);
        Left = area.Left + (area.Width - Width) / 2;
        Top = area.Top + (area.Height - Height) / 2;
        // Small screens → take what there is.
        if (area.Width < 1360 || area.Height < 900) WindowState = WindowState.Maximized;
    }

    /// <summary>Remembered geometry must still intersect the screens it belongs to.</summary>
    static bool Fits(Rect r)
    {
        var vs = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
            SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
        // When the virtual screen is no larger than the primary screen (1 px of slack) there is
        // one monitor, so the taskbar-free work area is used; otherwise the whole multi-monitor
        // rectangle is.
        var work = vs.Width <= SystemParameters.PrimaryScreenWidth + 1 && vs.Height <= SystemParameters.PrimaryScreenHeight + 1
            ? SystemParameters.WorkArea : vs;
        // The 16 px inflation lets a remembered window hang slightly past the edges and still
        // count as on screen.
        work.Inflate(16, 16);
        // Contains needs the whole rectangle inside the area, and the 600×400 floor rejects tiny
        // saved sizes.
        return r.Width >= 600 && r.Height >= 400 && work.Contains(r);
    }

    void Remember()
    {
        // When maximized or minimized, RestoreBounds gives the normal-state rectangle, so a
        // maximized close stores the size to return to plus the Maximized flag.
        var n = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
        // An empty or non-finite rectangle is not saved, so the last stored geometry stays.
        if (n.IsEmpty || double.IsNaN(n.Width) || double.IsInfinity(n.Width)) return;
        Settings.Current.Window = new WindowPlace
        {
            Left = n.Left, Top = n.Top, Width = n.Width, Height = n.Height,
            Maximized = WindowState == WindowState.Maximized,
        };
        Settings.Current.Save();
    }

    public void ApplyLanguage()
    {
        // Set on Root rather than the window and inherited by the header, sub-bar, page and
        // floating button.
        Root.FlowDirection = L.Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        // Language picks culture-specific text shaping; the constructor's number-substitution
        // override still keeps digits Western.
        Language = XmlLanguage.GetLanguage(L.Ar ? "ar-EG" : "en-US");
        BuildHeader();
    }

    void Render()
    {
        // The router's current page becomes the content, then the header (active nav mark) and the
        // sub-bar and button follow it.
        host.Content = App.Router.Current;
        BuildHeader();
        RefreshChrome();
    }

    public void RefreshChrome()
    {
        var page = App.Router.Current;
        // Each page decides through ShowWhatsApp whether the floating button appears.
        whatsapp.Visibility = page.ShowWhatsApp ? Visibility.Visible : Visibility.Collapsed;
        BuildSubBar(page);
    }

    void BuildSubBar(PageView page)
    {
        // With no history to go back to, the sub-bar collapses and its Auto row shrinks to zero.
        if (!App.Router.CanGoBack)
        {
            subBar.Visibility = Visibility.Collapsed;
            return;
        }
        subBar.Visibility = Visibility.Visible;
        subBar.SetResourceReference(Border.BackgroundProperty, "Band");
        subBar.SetResourceReference(Border.BorderBrushProperty, "Line");
        subBar.BorderThickness = new Thickness(0, 0, 0, 1);
        var back = Ui.Plain(Ui.H(8, Ui.Glyph(Ic.Prev, 14, "CyanText"),
            Ui.HeadText(L.T("رجوع", "Back"), 15, "CyanText")),
            App.Router.Back, L.T("رجوع", "Back"));
        var divider = new System.Windows.Shapes.Rectangle { Width = 1, Height = 22 };
        divider.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, "LineStrong");
        // Back button, a 1 px divider and the page title (capped at 900 px), constrained to 1180
        // px, narrower than the header's 1320.
        subBar.Child = Ui.Contain(Ui.M(Ui.H(16, back,
            divider,
            Ui.HeadText(page.Title, 16, "Text").With(t => t.MaxWidth = 900)),
            0, 12, 0, 12), 1180, 32);
    }

    /// <summary>
    /// Creates all-new header elements on every call and replaces header.Child, so logo, nav
    /// highlight, theme icon, language label and sign-in state always reflect current state.
    /// </summary>
    void BuildHeader()
    {
        var r = App.Router;
        var u = App.Model.Session.User;
        header.SetResourceReference(Border.BackgroundProperty, "Header");
        header.SetResourceReference(Border.BorderBrushProperty, "Line");
        header.BorderThickness = new Thickness(0, 0, 0, 1);

        var logo = new Image
        {
            Source = ImageCache.Local("Assets/logo.png"), Width = 46, Height = 46,
            FlowDirection = FlowDirection.LeftToRight,
        };
        var name = Ui.V(0,
            Ui.HeadText(L.T("أكاديمية نورثفيلد", "Northfield Academy"), 16),
            Ui.Text(L.T("للتدريب البدني", "of Athletic Training"), 12, "Muted"));
        // Narrow windows show the logo alone so the nav keeps its room;
        // OnRenderSizeChanged rebuilds the header when 1180 px is crossed.
        name.Visibility = ActualWidth > 0 && ActualWidth < 1180 ? Visibility.Collapsed : Visibility.Visible;
        var brandBtn = Ui.Plain(Ui.H(12, logo, name), () => r.Show(Section.Home), L.T("الرئيسية", "Home"));

        var nav = Ui.H(4,
            Nav(Section.Home, "الرئيسية", "Home"),
            Nav(Section.Courses, "الدورات", "Courses"),
            Nav(Section.Learning, "دوراتي", "My learning"),
            Nav(Section.Assistant, "المساعد", "Assistant"),
            Nav(Section.More, "المزيد", "More"));

        // Toggles by the resolved theme, so a "system" setting is replaced by an explicit "light"
        // or "dark".
        var themeBtn = Ui.IconButton(Theme.Dark ? Ic.Sun : Ic.Moon,
            L.T("تبديل المظهر", "Switch theme"), () =>
            {
                Settings.Current.Theme = Theme.Dark ? "light" : "dark";
                Settings.Current.Save();
                App.Restyle();
            }, "CyanText", 40);

        var langBtn = Ui.Plain(Ui.Box(
            Ui.HeadText(L.Ar ? "EN" : "ع", 14).With(t => t.HorizontalAlignment = HorizontalAlignment.Center),
            "Glass", "Line", 20).With(b =>
        {
            b.Width = 40; b.Height = 40;
            ((FrameworkElement)b.Child).VerticalAlignment = VerticalAlignment.Center;
        }), () =>
        {
            Settings.Current.Lang = L.Ar ? "en" : "ar";
            Settings.Current.Save();
            App.Restyle();
        }, L.T("English", "العربية"));

        FrameworkElement auth;
        if (u != null)
        {
            // The initial is the first character of the name, with "؟" when the name is empty.
            var avatarInner = Ui.HeadText(u.Name.Length > 0 ? u.Name[..1] : "؟", 15, "CyanText", null, true)
                .With(t => { t.HorizontalAlignment = HorizontalAlignment.Center; t.VerticalAlignment = VerticalAlignment.Center; });
            var avatar = new Grid { Width = 38, Height = 38 };
            avatar.Children.Add(Ui.Box(avatarInner, "CyanSoft", "CyanBorder", 19));
            if (!string.IsNullOrEmpty(u.Avatar))
                avatar.Children.Add(new RemoteImage(u.Avatar, Stretch.UniformToFill, 19));
            auth = Ui.Plain(Ui.H(10, avatar,
                Ui.HeadText(u.Name, 14).With(t => t.MaxWidth = 180)),
                () => r.Show(Section.Learning), L.T("دوراتي", "My learning"));
        }
        else
        {
            // Signed out: sign-in and sign-up buttons push their pages onto the router.
            auth = Ui.H(8,
                Ui.Ghost(L.T("تسجيل الدخول", "Sign in"), () => r.Push(new Pages.LoginPage()))
                    .With(b => { b.MinHeight = 42; b.Padding = new Thickness(18, 0, 18, 0); }),
                Ui.Primary(L.T("حساب جديد", "Sign up"), () => r.Push(new Pages.RegisterPage()))
                    .With(b => { b.MinHeight = 42; b.Padding = new Thickness(18, 0, 18, 0); }));
        }
        var bar = new Grid();
        // Brand and actions columns size to their content, and the star middle column gives the
        // centred nav the remaining width.
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // All three cells are vertically centred.
        // RTL shell: the FIRST column (items[0]) sits on the RIGHT so the wordmark
        // reads at the reading end.
        nav.HorizontalAlignment = HorizontalAlignment.Center;
        nav.VerticalAlignment = VerticalAlignment.Center;
        brandBtn.VerticalAlignment = VerticalAlignment.Center;
        var actions = Ui.H(10, themeBtn, langBtn, auth);
        actions.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(nav, 1);   // middle
        Grid.SetColumn(actions, 2); // trailing end
        // brandBtn has no column set, so it sits in column 0.
        bar.Children.Add(brandBtn);
        bar.Children.Add(nav);
        bar.Children.Add(actions);
        header.Child = Ui.M(Ui.Contain(bar, 1320, 28), 0, 12, 0, 12);
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo info)
    {
        base.OnRenderSizeChanged(info);
        // Crossing 1180 px shows or hides the wordmark.
        if (info.WidthChanged && (info.PreviousSize.Width < 1180) != (info.NewSize.Width < 1180))
            BuildHeader();
    }

    UIElement Nav(Section s, string ar, string en)
    {
        // An item is active when the router's current section is this one; the cyan label and
        // underline follow from it.
        bool on = App.Router.Section == s;
        var label = Ui.HeadText(L.T(ar, en), 15, on ? "CyanText" : "Text");
        // Inactive marks are Hidden rather than Collapsed, so they keep their height and all nav
        // labels stay on one line.
        var mark = new System.Windows.Shapes.Rectangle { Height = 2, RadiusX = 1, RadiusY = 1,
            Margin = new Thickness(4, 6, 4, 0), Visibility = on ? Visibility.Visible : Visibility.Hidden };
        mark.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, "CyanText");
        return Ui.Plain(Ui.M(Ui.V(0, label, mark), 12, 8, 12, 4),
            () => App.Router.Show(s), L.T(ar, en));
    }
}
