/*
 * Holds the app's colour, font and corner-radius tokens and installs theme brushes into the
 * application resources. Apply writes a frozen brush per key for dark or light mode, plus accent
 * keys that are the same in both. Elements bound through SetResourceReference pick up the replaced
 * brushes without being rebuilt. The mode comes from a setting string via UseDark, which for
 * "system" reads the Windows app-theme registry value. The native title bar of every open window
 * is set through DWM to match.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace DrariDor.UI;

/// <summary>
/// Design tokens for the app.
/// Navy #00367C, cyan #30BEF0, deep navy #002355. Light/dark switched by
/// rebinding the page resources — no restart needed.
/// </summary>
public static class Theme
{
    // ── Brand (identical in both themes) ──
    public static readonly Color Navy = C(0x00367C);
    public static readonly Color NavyDeep = C(0x002355);
    public static readonly Color NavyLit = C(0x0A4F9E);
    // Accents: Cyan #30BEF0, Turquoise #00B4AC.
    public static readonly Color Cyan = C(0x30BEF0);
    public static readonly Color Turquoise = C(0x00B4AC);
    public static readonly Color DarkPage = C(0x04182F);
    public static readonly Color WhatsApp = C(0x25D366);

    // ── Fonts — Cairo for headings, Tajawal for body.
    public static readonly FontFamily Head = new(new Uri("pack://application:,,,/"), "./Fonts/#Cairo");
    /// <summary>
    /// Pack URIs point at fonts bundled under the app's Fonts folder; the text after "#" is the
    /// family name inside those files.
    /// </summary>
    public static readonly FontFamily Body = new(new Uri("pack://application:,,,/"), "./Fonts/#Tajawal");
    public static readonly FontFamily BodyMedium = new(new Uri("pack://application:,,,/"), "./Fonts/#Tajawal Medium");
    /// <summary>
    /// A fallback list: the first of the two installed icon fonts is used.
    /// </summary>
    public static readonly FontFamily Icons = new("Segoe Fluent Icons, Segoe MDL2 Assets");

    /// <summary>
    /// Starts as dark and changes only in Apply; header and title-bar code read it.
    /// </summary>
    public static bool Dark { get; private set; } = true;

    /// <summary>
    /// Splits a 0xRRGGBB value with shifts and masks and scales alpha from 0–1: C(0x123456, 0.5)
    /// gives A = Math.Round(127.5) = 128, R = 0x12, G = 0x34, B = 0x56.
    /// </summary>
    public static Color C(uint hex, double alpha = 1) => Color.FromArgb((byte)Math.Round(alpha * 255),
        (byte)(hex >> 16 & 0xFF), (byte)(hex >> 8 & 0xFF), (byte)(hex & 0xFF));

    public static SolidColorBrush B(Color c)
    {
        // Frozen: immutable and thread-safe.
        var brush = new SolidColorBrush(c);
        brush.Freeze();
        return brush;
    }
    public static SolidColorBrush B(uint hex, double alpha = 1) => B(C(hex, alpha));

    /// <summary>
    /// Returns whatever brush is stored at call time; after a later Apply the key holds a new
    /// object, so a brush fetched here does not follow the theme the way a resource reference does.
    /// </summary>
    public static Brush Get(string key) => (Brush)Application.Current.Resources[key]!;

    /// <summary>light / dark / system; anything else is dark.</summary>
    public static bool UseDark(string setting) => setting switch
    {
        "light" => false,
        "system" => SystemUsesDark(),
        _ => true,
    };

    static bool SystemUsesDark()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser
                .OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
            // A missing key yields null and the pattern fails, giving light; only a stored value
            // of 0 means dark, while a registry exception falls back to dark.
            return key?.GetValue("AppsUseLightTheme") is int light && light == 0;
        }
        catch { return true; }
    }

    public static void Apply(bool dark)
    {
        Dark = dark;
        var r = Application.Current.Resources;
        // Each call replaces the resource entry with a new frozen brush, which live resource
        // references then pick up.
        void S(string key, Color c) => r[key] = B(c);
        void Gradient(string key, Color a, Color b, bool vertical = false)
        {
            // The angle is 0 for left-to-right and 90 for top-to-bottom.
            var brush = new LinearGradientBrush(a, b, vertical ? 90 : 0);
            brush.Freeze();
            r[key] = brush;
        }

        if (dark)
        {
            S("Page", DarkPage);
            S("Elevated", C(0x082441));
            S("Band", C(0x06203C));
            S("Card", C(0x16283E));
            S("Glass", C(0x0F2238));
            S("Line", C(0x1D2F44));
            S("LineStrong", C(0x314254));
            S("Text", C(0xEAF4FB));
            S("TextSoft", C(0xB8D0E4));
            S("Muted", C(0x8FA9C2));
            S("CyanText", C(0x6FD3F7));
            S("TurqText", C(0x2AD0C6));
            S("Chip", C(0x04182F, 0.93));
            S("Sale", C(0xE2614F));
            S("ButtonText", DarkPage);
            // Header and chat bubbles.
            S("Header", C(0x04182F, 0.96));
            S("UserBubble", C(0x0A5AB4));
            S("BotBubble", C(0x0C2C4E));
            // Equal end colours give a flat fill that is still a LinearGradientBrush like the
            // light mode's ButtonFill.
            Gradient("ButtonFill", Cyan, Cyan);
            Gradient("Brand", Navy, C(0x0A5AB4));
        }
        else
        {
            S("Page", C(0xF2F7FB));
            S("Elevated", Colors.White);
            S("Band", Colors.White);
            S("Card", Colors.White);
            S("Glass", C(0xEAF1F7));
            S("Line", C(0xDBE4EF));
            S("LineStrong", C(0xC2D0E2));
            S("Text", C(0x0B2545));
            S("TextSoft", C(0x2C4A6E));
            S("Muted", C(0x4A6786));
            S("CyanText", C(0x0B6788));
            S("TurqText", C(0x00706A));
            S("Chip", C(0xFFFFFF, 0.95));
            S("Sale", C(0xC0392B));
            S("ButtonText", Colors.White);
            S("Header", C(0xFFFFFF, 0.96));
            S("UserBubble", Navy);
            S("BotBubble", C(0xF8FBFE));
            Gradient("ButtonFill", Navy, NavyLit);
            Gradient("Brand", Navy, NavyLit);
        }
        // Translucent cyan and turquoise tints keep the accent's RGB and set only alpha, so they
        // are identical in both modes.
        S("CyanSoft", Color.FromArgb(0x21, Cyan.R, Cyan.G, Cyan.B));
        S("CyanBorder", Color.FromArgb(0x52, Cyan.R, Cyan.G, Cyan.B));
        S("TurqSoft", Color.FromArgb(0x1C, Turquoise.R, Turquoise.G, Turquoise.B));
        S("TurqBorder", Color.FromArgb(0x73, Turquoise.R, Turquoise.G, Turquoise.B));
        // Raw logo tokens for dynamically built gradients/metal motifs.
        S("Cyan", Cyan);
        S("Turquoise", Turquoise);
        S("OnBrand", Colors.White);
        // The native title bar follows the in-app theme.
        foreach (Window w in Application.Current.Windows) TitleBar(w);
    }

    [DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(nint hwnd, int attribute, ref int value, int size);

    /// <summary>Native title bar follows the app's dark/light theme.</summary>
    public static void TitleBar(Window w)
    {
        var hwnd = new WindowInteropHelper(w).Handle;
        // The handle is zero until the native window exists, so the call does nothing before
        // SourceInitialized.
        if (hwnd == nint.Zero) return;
        int dark = Dark ? 1 : 0;
        // DWMWA_USE_IMMERSIVE_DARK_MODE: 20 (Win10 2004+/Win11), 19 (earlier 2004).
        if (DwmSetWindowAttribute(hwnd, 20, ref dark, 4) != 0)
            DwmSetWindowAttribute(hwnd, 19, ref dark, 4);
    }

    public const double RadiusSm = 10;
    public const double RadiusMd = 16;
    public const double RadiusLg = 20;
}
