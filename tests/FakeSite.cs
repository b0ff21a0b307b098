using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using DrariDor.UI;

namespace DrariDor.Tests;

/// <summary>Answers as the site would, from routes a test sets, and keeps every request it saw.</summary>
public sealed class FakeSite : HttpMessageHandler
{
    public const string Address = "https://site.test";

    public sealed record Seen(string Method, string Url, string? Authorization, string Body);

    readonly Dictionary<string, Func<Seen, (int Status, string Body)>> routes = new();
    public List<Seen> Requests { get; } = new();

    /// <summary>An app wired to this site, as App builds it, with no session restored.</summary>
    public AppModel App() => new(Address, this, restoreSession: false);

    /// <summary>The route is the method and the unescaped path and query, as "GET /x?y=1".</summary>
    public FakeSite On(string route, Func<Seen, (int, string)> answer) { routes[route] = answer; return this; }

    public FakeSite On(string route, int status, string body) => On(route, _ => (status, body));

    public FakeSite File(string route, string name) => On(route, 200, Data(name));

    public static string Data(string name) => System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", name));

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancel)
    {
        var seen = new Seen(request.Method.Method, request.RequestUri!.ToString(),
            request.Headers.Authorization?.ToString(),
            request.Content is null ? "" : await request.Content.ReadAsStringAsync(cancel));
        Requests.Add(seen);
        if (request.RequestUri.Host != new Uri(Address).Host) throw new HttpRequestException("no such host");
        var route = request.Method.Method + " " + Uri.UnescapeDataString(request.RequestUri.PathAndQuery);
        var (status, body) = routes.TryGetValue(route, out var answer) ? answer(seen) : (404, "<html>not here</html>");
        return new HttpResponseMessage((HttpStatusCode)status) { Content = new StringContent(body, Encoding.UTF8) };
    }
}

static class TestFolder
{
    /// <summary>Settings and the saved session go to a folder of the test run's own, not the user's.</summary>
    [ModuleInitializer]
    internal static void Use()
    {
        var folder = Path.Combine(Path.GetTempPath(), "draridor-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
    }
}
