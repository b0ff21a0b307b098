namespace DrariDor.UI;

/// <summary>
/// روابط التواصل مأخوذة من contact.json بالملف (قسم social في _model):
/// روابطها كاملة هناك. رقم واتساب بالصيغة الدولية مع كود مصر 20.
/// </summary>
public static class Contact
{
    /// <summary>
    /// Digits only, with no plus sign, unlike Phone.
    /// </summary>
    public const string WhatsAppNumber = "201000000000";
    public const string Phone = "+201000000001";
    public const string Email = "info@academy.example";
    public const string Facebook = "https://www.facebook.com/ExampleAcademy/";
    public const string Messenger = "https://m.me/ExampleAcademy";
    public const string Instagram = "https://www.instagram.com/example_academy/";
    public const string TikTok = "https://www.tiktok.com/@example_academy";

    /// <summary>
    /// The message is percent-escaped so spaces, '&amp;' and Arabic text cannot break the query
    /// string.
    /// </summary>
    public static string WhatsApp(string message = "")
        => "https://api.whatsapp.com/send/?phone=" + WhatsAppNumber + "&text=" + Uri.EscapeDataString(message);
}
