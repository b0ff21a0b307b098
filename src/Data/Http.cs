using System.Text;
using System.Text.Json;

namespace DrariDor.Data;

/// <summary>
/// The app's one HTTP client. Every answer comes back as the body's bytes; a failure of any kind
/// comes back as an <see cref="ApiError"/> that a user can read.
/// </summary>
public sealed class Http
{
    /// <summary>The app's version: in the user agent, and on the More page.</summary>
    public const string Version = "1.0.0";

    /// <summary>The site's JSON: snake_case names, read without regard to case.</summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
    };

    readonly HttpClient client;

    /// <summary>The site's address, without a trailing slash.</summary>
    public string SiteUrl { get; }

    internal Session Session { get; }

    public Http(string siteUrl, Session session, HttpMessageHandler? handler)
    {
        SiteUrl = siteUrl.TrimEnd('/');
        Session = session;
        client = new HttpClient(handler ?? new HttpClientHandler()) { Timeout = TimeSpan.FromSeconds(40) };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("CampusApp/" + Version);
    }

    /// <summary>True for the site's own address and anything under it.</summary>
    public bool IsSite(string url) =>
        url.Equals(SiteUrl, StringComparison.OrdinalIgnoreCase) ||
        url.StartsWith(SiteUrl + "/", StringComparison.OrdinalIgnoreCase) ||
        url.StartsWith(SiteUrl + "?", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The Authorization header's value for a request to this address: the session's credential,
    /// and only for the site's own address.
    /// </summary>
    public string? Authorization(string url) => Session.Token is { } token && IsSite(url) ? "Bearer " + token : null;

    /// <param name="signed">Whether the session's credential goes with the request.</param>
    public Task<byte[]> Get(string url, bool signed = false) => Send(HttpMethod.Get, url, null, signed);

    public Task<byte[]> PostForm(string url, Dictionary<string, string> form) =>
        Send(HttpMethod.Post, url, new FormUrlEncodedContent(form), false);

    public Task<byte[]> PostJson(string url, object body, bool signed) =>
        Send(HttpMethod.Post, url, new StringContent(JsonSerializer.Serialize(body, Json), Encoding.UTF8, "application/json"), signed);

    async Task<byte[]> Send(HttpMethod method, string url, HttpContent? content, bool signed)
    {
        using var request = new HttpRequestMessage(method, url) { Content = content };
        // The site answers, its error messages included, in the interface's language.
        request.Headers.AcceptLanguage.ParseAdd(L.Ar ? "ar" : "en");
        // The credential never leaves for another host, whatever the caller asked.
        if (signed && Authorization(url) is { } credential) request.Headers.TryAddWithoutValidation("Authorization", credential);
        try
        {
            using var response = await client.SendAsync(request);
            var body = await response.Content.ReadAsByteArrayAsync();
            if (!response.IsSuccessStatusCode) throw ApiError.Read(body, (int)response.StatusCode);
            return body;
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            throw new ApiError("network", L.T("مش قادر أوصل للموقع. اتأكد من الاتصال بالإنترنت وجرّب تاني.",
                "The website can't be reached. Check your internet connection and try again."), 0);
        }
    }
}

/// <summary>A failed call, carrying what the site said about it.</summary>
public sealed class ApiError : Exception
{
    public string Code { get; }
    /// <summary>The HTTP status, or 0 when there was no answer.</summary>
    public int Status { get; }
    /// <summary>Messages by form field name (first_name, user_login, email…); empty when none.</summary>
    public IReadOnlyDictionary<string, string?> Fields { get; }

    public ApiError(string code, string message, int status, IReadOnlyDictionary<string, string?>? fields = null)
        : base(message)
    {
        Code = code;
        Status = status;
        Fields = fields ?? new Dictionary<string, string?>();
    }

    /// <summary>The site's message, or a general one in the interface language.</summary>
    public string Friendly => Message.Length > 0 ? Message : General;

    static string General => L.T("حصلت مشكلة. جرّب تاني بعد شوية.", "Something went wrong. Please try again shortly.");

    public static string Describe(Exception error) => error is ApiError api ? api.Friendly : General;

    /// <summary>
    /// Reads the site's error JSON, <c>{code, message, data: {status, fields}}</c>; an answer
    /// that isn't one is described from its status.
    /// </summary>
    internal static ApiError Read(byte[] body, int status)
    {
        try
        {
            using var json = JsonDocument.Parse(body);
            var root = json.RootElement;
            if (root.ValueKind == JsonValueKind.Object && Parse.Field(root, "message") is { Length: > 0 } message)
            {
                var fields = new Dictionary<string, string?>();
                if (root.TryGetProperty("data", out var data) && data.ValueKind == JsonValueKind.Object
                    && data.TryGetProperty("fields", out var list) && list.ValueKind == JsonValueKind.Object)
                    foreach (var field in list.EnumerateObject())
                        fields[field.Name] = field.Value.ValueKind == JsonValueKind.String ? field.Value.GetString() : field.Value.ToString();
                return new ApiError(Parse.Field(root, "code"), message, status, fields);
            }
        }
        catch (JsonException) { }
        return new ApiError("http_" + status, status switch
        {
            401 or 403 => L.T("سجّل الدخول تاني علشان تكمّل.", "Please sign in again to continue."),
            404 => L.T("المحتوى ده مش موجود.", "This content wasn't found."),
            _ => L.T("الموقع مش بيرد دلوقتي. جرّب كمان شوية.", "The website isn't answering right now. Try again shortly."),
        }, status);
    }
}
