/*
 * Builds site addresses, downloads them through the shared Http instance and hands the bytes to
 * Parse to get the app's typed lists. HTML pages go through the private Page helper, which decodes
 * them and keeps their address. Posts come from a JSON endpoint. Certificate checks and chat
 * questions are posted to the site.
 */
using System.Text;

namespace DrariDor.Data;

public sealed class SiteApi
{
   readonly Http http;

   public SiteApi(Http http) => this.http = http;

   /// <summary>
   /// A null lang falls back to L.Lang. Every path starts with "/", so it is appended to SiteUrl as
   /// is.
   /// </summary>
   public string Url(SitePage page, Lang? lang = null) => http.SiteUrl + page.Path(lang ?? L.Lang);

   async Task<Page> Page(SitePage page, Lang lang)
   {
      string address = Url(page, lang);
      byte[] bytes = await http.Get(address, false);
      // Bytes are always decoded as UTF-8, whatever charset the page declares, and the address
      // travels with the parsed document.
      return Parse.Html(Encoding.UTF8.GetString(bytes), address);
   }

   public async Task<IReadOnlyList<HomeSection>> Home(Lang lang) => Parse.Home(await Page(SitePage.Home, lang));

   public async Task<IReadOnlyList<StaffMember>> Instructors(Lang lang)
   {
      var page = await Page(SitePage.Instructors, lang);
      // Unlike the other page readers, the instructor parser takes the root element and the
      // address separately.
      return Parse.Instructors(page.Root, page.Address);
   }

   /// <summary>آراء الدارسين كما هي في الموقع، لغة لغة.</summary>
   public async Task<IReadOnlyList<Review>> Testimonials(Lang lang) => Parse.Reviews(await Page(SitePage.Testimonials, lang));

   public async Task<IReadOnlyList<GalleryPhoto>> Gallery(Lang lang) => Parse.Gallery(await Page(SitePage.Gallery, lang));

   public async Task<IReadOnlyList<Book>> Library(Lang lang) => Parse.Library(await Page(SitePage.Library, lang));

   public async Task<IReadOnlyList<Post>> Posts()
   {
      // At most 30 posts are requested, with featured media embedded in the same response.
      byte[] bytes = await http.Get(http.SiteUrl + "/wp-json/wp/v2/posts?per_page=30&_embed=wp:featuredmedia", false);
      return Parse.Posts(bytes);
   }

   public async Task<CertificateCheck> VerifyCertificate(string number, Lang lang)
   {
      // الموقع بيطلب رمزاً مع كل تحقق حتى لا يتحول إلى أداة تنقيب بالأرقام.
      byte[] html = await http.Get(Url(SitePage.Verify, lang), false);
      // A token must be read from a freshly fetched verify page before posting. A page without one
      // ends the check with ApiError instead of posting.
      string nonce = Parse.CertificateNonce(Encoding.UTF8.GetString(html))
         ?? throw new ApiError("certificate_form", L.T("صفحة التحقق مش متاحة دلوقتي.", "The verification page is unavailable."), 0, null);
      // The number is trimmed, so " 12345 " is sent as "12345".
      byte[] answer = await http.PostForm(http.SiteUrl + "/wp-admin/admin-ajax.php", new Dictionary<string, string>
      {
         ["action"] = "verify_certificate",
         ["certificate_number"] = number.Trim(),
         ["nonce"] = nonce,
      });
      return Parse.Certificate(answer);
   }

   /// <summary>رسالة الشات بعينها مع الموقع: نفس المسار والشكل والحقل المصيدة.</summary>
   public async Task<ChatMessage> Ask(string question, string intent, IEnumerable<(string Role, string Text)> history, Lang lang)
   {
      // Any language other than Ar is sent as "en". History becomes a list of role/text objects,
      // sent alongside the empty hp value, course_id 0 and a fixed page URL.
      byte[] bytes = await http.PostJson(http.SiteUrl + "/wp-json/oi-chat/v1/ask", new Dictionary<string, object>
      {
         ["q"] = question,
         ["intent"] = intent,
         ["lang"] = lang == Lang.Ar ? "ar" : "en",
         ["history"] = history.Select(h => new Dictionary<string, string> { ["role"] = h.Role, ["text"] = h.Text }).ToList(),
         ["page_url"] = http.SiteUrl + "/?source=windows-app",
         ["page_title"] = "Windows app",
         ["course_id"] = 0,
         ["hp"] = "",
      }, false);
      return Parse.Chat(bytes);
   }
}
