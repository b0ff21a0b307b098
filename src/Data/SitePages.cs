/*
 * Maps each SitePage value to its Arabic and English site paths and picks one for a language;
 * SiteApi appends the result to the site root. Arabic paths are kept percent-encoded, and the
 * policy, lost-password and instructor-registration pages share one path for both languages.
 */
namespace DrariDor.Data;

public static class SitePages
{
   /// <summary>
   /// Values without their own case fall back to the home paths, so an unlisted member yields "/"
   /// or "/en/".
   /// </summary>
   public static (string Ar, string En) Paths(this SitePage page) => page switch
   {
      SitePage.Home => ("/", "/en/"),
      SitePage.Instructors => ("/%d8%a7%d9%84%d9%85%d8%af%d8%b1%d8%a8%d9%88%d9%86/", "/en-instructors/"),
      SitePage.Testimonials => ("/%d8%a2%d8%b1%d8%a7%d8%a1-%d8%a7%d9%84%d8%af%d8%a7%d8%b1%d8%b3%d9%8a%d9%86/", "/en-testimonials/"),
      SitePage.Gallery => ("/%d8%a3%d9%84%d8%a8%d9%88%d9%85-%d8%a7%d9%84%d8%b5%d9%88%d8%b1/", "/en-gallery/"),
      SitePage.Library => ("/%d8%a7%d9%84%d9%85%d9%83%d8%aa%d8%a8%d8%a9/", "/en-library/"),
      SitePage.Verify => ("/%d8%a7%d9%84%d8%aa%d8%ad%d9%82%d9%82-%d9%85%d9%86-%d8%a7%d9%84%d8%b4%d9%87%d8%a7%d8%af%d8%a7%d8%aa-2/", "/en-verify/"),
      SitePage.About => ("/%d9%85%d9%86-%d9%86%d8%ad%d9%86/", "/en-about/"),
      SitePage.Board => ("/%d9%85%d8%ac%d9%84%d8%b3-%d8%a7%d9%84%d8%a5%d8%af%d8%a7%d8%b1%d8%a9/", "/en-board/"),
      SitePage.Partnership => ("/partnership/", "/en-partnership/"),
      SitePage.Services => ("/%d8%ae%d8%af%d9%85%d8%a7%d8%aa%d9%86%d8%a7/", "/en-services/"),
      SitePage.Contact => ("/%d8%aa%d9%88%d8%a7%d8%b5%d9%84-%d9%85%d8%b9%d9%86%d8%a7/", "/en-contact/"),
      SitePage.Privacy => ("/privacy-policy-olympic/", "/privacy-policy-olympic/"),
      SitePage.Refund => ("/refund-policy/", "/refund-policy/"),
      SitePage.LostPassword => ("/wp-login.php?action=lostpassword", "/wp-login.php?action=lostpassword"),
      SitePage.BecomeInstructor => ("/instructor-registration-2/", "/instructor-registration-2/"),
      _ => ("/", "/en/"),
   };

   /// <summary>
   /// Only Lang.Ar selects the Arabic path; every other language gets the English one, so
   /// Instructors with Lang.En yields "/en-instructors/".
   /// </summary>
   public static string Path(this SitePage page, Lang lang) => lang != Lang.Ar ? page.Paths().En : page.Paths().Ar;
}
