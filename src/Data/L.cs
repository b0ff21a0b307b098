namespace DrariDor.Data;

/// <summary>
/// The interface language. It is read from <see cref="Settings.Current"/> on every access, so a
/// language switch takes effect as soon as the setting changes: "en" is English, anything else
/// Arabic.
/// </summary>
public static class L
{
    public static Lang Lang => Settings.Current.Lang == "en" ? Lang.En : Lang.Ar;

    public static bool Ar => Lang == Lang.Ar;

    /// <summary>The text of the current language; the Arabic comes first.</summary>
    public static string T(string ar, string en) => Ar ? ar : en;
}
