using System.Text.Json;

namespace DrariDor.Data;

/// <summary>A site account as the app shows it.</summary>
public sealed class User
{
    public string Name { get; init; } = "";
    public string Email { get; init; } = "";
    public string? Avatar { get; init; }
}

/// <summary>
/// The signed-in user and the credential the site issued at sign-in. Saved in the app's folder
/// while signed in, so the next start can restore it, and removed on sign-out.
/// </summary>
public sealed class Session
{
    static string FilePath => Path.Combine(Settings.Folder, "session.json");

    public User? User { get; private set; }
    /// <summary>The site's credential; Http sends it to the site's own address only.</summary>
    public string? Token { get; private set; }

    /// <summary>
    /// Counts every change that alters what the user sees: sign-in, sign-out, enrolment and
    /// completion. Pages compare it with the count they last built from.
    /// </summary>
    public int Changes { get; private set; }

    /// <summary>Raised after each change, on the thread that made it.</summary>
    public event Action? Changed;

    public Session(bool restore)
    {
        if (!restore) return;
        try
        {
            if (JsonSerializer.Deserialize<Saved>(File.ReadAllBytes(FilePath), Http.Json) is { User: { } user, Token: { } token })
                (User, Token) = (user, token);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }
    }

    public void SignIn(User user, string token)
    {
        (User, Token) = (user, token);
        Directory.CreateDirectory(Settings.Folder);
        File.WriteAllBytes(FilePath, JsonSerializer.SerializeToUtf8Bytes(new Saved(user, token), Http.Json));
        Change();
    }

    public void SignOut()
    {
        (User, Token) = (null, null);
        if (File.Exists(FilePath)) File.Delete(FilePath);
        Change();
    }

    /// <summary>Something the user sees has changed on the site.</summary>
    public void Change()
    {
        Changes++;
        Changed?.Invoke();
    }

    sealed record Saved(User? User, string? Token);
}
