using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace DrariDor.UI;

/// <summary>
/// One download per picture, shared. The site reuses its artwork constantly, so the bytes travel
/// once and the decode too.
/// </summary>
public static class ImageCache
{
    /// <summary>How a picture's bytes arrive.</summary>
    public static Func<string, Task<byte[]>>? Fetch { get; set; }

    /// <summary>
    /// Holds tasks, not pictures, so requests for a url that is still loading share one download. A
    /// failed load stays cached as null for the life of the process.
    /// </summary>
    static readonly Dictionary<string, Task<BitmapSource?>> Cache = new();

    public static Task<BitmapSource?> Get(string url)
    {
        // The lookup and the insert happen under one lock, so two callers never start two loads
        // for one url.
        lock (Cache)
        {
            if (!Cache.TryGetValue(url, out var task)) Cache[url] = task = Load(url);
            return task;
        }
    }

    private static async Task<BitmapSource?> Load(string url)
    {
        byte[] bytes;
        try
        {
            // A missing Fetch throws and, like any fetch or decode failure, is caught and becomes
            // null.
            bytes = await (Fetch ?? throw new InvalidOperationException())(url);
            // Decoding a picture is real work; it leaves the window's own thread for a moment.
            return await Task.Run(() => Decode(bytes));
        }
        catch { return null; }
    }

    private static BitmapSource Decode(byte[] bytes)
    {
        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad reads the whole stream during EndInit, so the bitmap no longer needs it
        // afterwards.
        image.CacheOption = BitmapCacheOption.OnLoad;
        // No reason to keep more than 1600 pixels across in memory.
        image.DecodePixelWidth = 1600;
        image.StreamSource = new MemoryStream(bytes);
        image.EndInit();
        // Frozen so a bitmap decoded on a pool thread can be used on the window's thread.
        image.Freeze();
        return image;
    }

    /// <summary>A picture bundled with the app.</summary>
    public static BitmapImage Local(string path) => new(new Uri("pack://application:,,,/" + path));
}

/// <summary>A remote picture, shown when it arrives; by default it fills its box.</summary>
public sealed class RemoteImage : Border
{
    public RemoteImage(string url, Stretch stretch = Stretch.UniformToFill, double radius = 0, bool glass = true)
    {
        CornerRadius = new CornerRadius(radius);
        // The one exception to a reversed page: crests, signatures, speaker photos and course
        // marks stay exactly as the source drew them.
        FlowDirection = FlowDirection.LeftToRight;
        if (glass) SetResourceReference(BackgroundProperty, "Glass");
        if (!string.IsNullOrWhiteSpace(url)) Load(url, stretch);
    }

    private async void Load(string url, Stretch stretch)
    {
        var image = await ImageCache.Get(url);
        if (image is null) return;
        // A picture that must fit whole is shown as an image; any other stretch paints the background.
        if (stretch == Stretch.Uniform)
        {
            Child = new Image { Source = image, Stretch = Stretch.Uniform };
            return;
        }
        // A background brush is clipped by CornerRadius and replaces the Glass placeholder.
        var brush = new ImageBrush(image) { Stretch = stretch };
        brush.Freeze();
        Background = brush;
    }
}

/// <summary>
/// One load, three honest states. Once loaded, a reload keeps the old content in place while fresh
/// data arrives, so a page never flashes empty.
/// </summary>
public sealed class LoadView<T> : ContentControl
{
    private readonly Func<Task<T>> load;
    private readonly Func<T, Action, UIElement> build;
    private bool loaded;
    public Task Ready => ready.Task;
    private readonly TaskCompletionSource ready = new();

    public LoadView(Func<Task<T>> load, Func<T, Action, UIElement> build)
    {
        this.load = load;
        this.build = build;
        Focusable = false;
        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
        VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
        Reload();
    }

    // Errors are turned into content below.
    public async void Reload()
    {
        if (!loaded) Content = new Grid { MinHeight = 220, Children = { new Spinner() } };
        // After a first success, a failed reload leaves the old content. Ready completes after the
        // first attempt, success or failure; later calls leave it as it is.
        try { var value = await load(); loaded = true; Content = build(value, Reload); }
        catch (Exception ex) { if (!loaded) Content = Ui.ErrorView(ex, Reload); }
        finally { ready.TrySetResult(); }
    }
}
