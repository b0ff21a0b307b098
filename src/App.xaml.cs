/*
 * Starts the app by building the shared model against the site named in DRARIDOR_SITE or the live
 * site, routing image downloads through its HTTP client, applying the saved theme, then showing
 * the home section in the main window; Restyle reapplies theme and language to that window.
 */
using DrariDor.UI;
using System.Windows;
using DrariDor.Data;

namespace DrariDor;

/// <summary>The desktop mirror's startup.</summary>
public partial class App : System.Windows.Application
{
    /// <summary>The site this app mirrors.</summary>
    public const string LiveSite = "https://www.learning-centre.example";

    /// <summary>
    /// These stay null until OnStartup assigns them, so nothing may read them before startup.
    /// </summary>
    public static AppModel Model { get; private set; } = null!;
    public static Router Router { get; private set; } = null!;
    public static MainWindow Window { get; private set; } = null!;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Model = new AppModel(Environment.GetEnvironmentVariable("DRARIDOR_SITE") ?? LiveSite);
        ImageCache.Fetch = url => Model.Http.Get(url);
        Theme.Apply(Theme.UseDark(Settings.Current.Theme));

        Router = new Router();
        Window = new MainWindow();
        MainWindow = Window;
        Router.Show(Section.Home);
        Window.Show();


    }

    public static void Restyle()
    {
        Theme.Apply(Theme.UseDark(Settings.Current.Theme));
        Window.Title = L.T("مركز دراسات ألعاب القوى", "Athletics Study Centre");
        Window.ApplyLanguage();
        Router.Reset();
    }
}
