using System.Globalization;
using DrariDor.Data;

namespace DrariDor.UI;

/// <summary>
/// قيم العرض من FORMATS.md. نستخدم الرقم الإنجليزي دائماً — العربي في المتصفح
/// يطبع 110.00 ج.م بأرقام عربية، وهذا تفصيل يكفي لكسر العقد.
/// </summary>
public static class Format
{
    /// <summary>
    /// Invariant culture keeps Western digits and a dot decimal in both languages.
    /// </summary>
    static readonly CultureInfo En = CultureInfo.InvariantCulture;

    /// <summary>
    /// Whole values get thousands separators and no decimals (1470 → "1,470"); others get two
    /// places (110.5 → "110.50").
    /// </summary>
    public static string Amount(double v)
        => v % 1 == 0 ? ((long)v).ToString("N0", En) : v.ToString("0.00", En);

    /// <summary>money(470, "EGP") = "470 ج.م". السياق يُستخدم ضمن نص عربي، فالعملة تظل بعد الرقم.</summary>
    public static string Money(double v, string currency)
        => Amount(v) + " " + currency switch
        {
            "EGP" => L.T("ج.م", "EGP"),
            "USD" => "$",
            _ => currency,
        };

    public static string Hours(Duration? d)
    {
        // A null duration counts as 0h 0m and yields an empty string.
        int h = d?.Hours ?? 0, m = d?.Minutes ?? 0;
        if (h > 0 && m > 0) return L.T($"{h} س {m} د", $"{h}h {m}m");
        if (h > 0) return L.T($"{h} ساعة", $"{h} hours");
        if (m > 0) return L.T($"{m} دقيقة", $"{m} min");
        return "";
    }

    /// <summary>مدة الفيديو بالساعات/الدقائق/الثواني — السلسلة بالثواني من الموقع.</summary>
    public static string Clock(int seconds)
    {
        // 3725 seconds gives "1:02:05"; 125 seconds gives "2:05" with no hour part.
        int h = seconds / 3600, m = seconds % 3600 / 60, s = seconds % 60;
        return h > 0 ? $"{h}:{m:00}:{s:00}" : $"{m}:{s:00}";
    }

    /// <summary>4.6 تظل 4.6، وأي رقم بفرعتين يُقرَّب لرقم واحد (قواعد FORMATS.md).</summary>
    public static string Rating(double v)
    {
        // The decimal cast makes 4.25 round up to "4.3"; a whole result drops ".0", so 4.0 shows
        // "4".
        var r = Math.Round((decimal)v, 1, MidpointRounding.AwayFromZero).ToString("0.0", En);
        return r.EndsWith(".0") ? r[..^2] : r;
    }

    /// <summary>الإحصاء المتحرك: بدون علامة عشرية طالما قيمته البداية صحيحة.</summary>
    public static string Number(double v) => v % 1 == 0 ? ((long)v).ToString(En) : v.ToString("0.#", En);
}
