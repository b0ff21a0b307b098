/*
 * Drives AppModel against a FakeSite handler, so requests pass through the real API code but get
 * canned answers registered per test as "METHOD path" routes. Each test gets a fresh site and app,
 * and checks what was sent afterwards through site.Requests, usually the last one via [^1].
 * Sign-in goes through the SignIn helper, which leaves the login as the first recorded request and
 * the session's change count at 1; later assertions count from there. Session and settings tests
 * read files back from the temporary data folder the test module sets up, and tests run one at a
 * time because parallel runs are turned off.
 */
using System.Text.Json;
using DrariDor.Data;
using Xunit;

namespace DrariDor.Tests;

/// <summary>The app API's jobs through AppModel: the catalogue, the account and progress.</summary>
public class AppTests
{
    const string Api = "/wp-json/campus/v1";
    /// <summary>
    /// The sign-in answer the login route gives: a token and a user, with avatar explicitly null.
    /// </summary>
    const string SignedIn = """{"token": "tok-1", "user": {"name": "Mona Ali", "email": "mona@site.test", "avatar": null}}""";
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test starts with an empty
    /// route table and request log.
    /// </summary>
    readonly FakeSite site = new();

    /// <summary>
    /// Registers the login route and signs in with a login padded by spaces, so the sign-in test
    /// can check that the spaces are trimmed before sending.
    /// </summary>
    async Task<UI.AppModel> SignIn()
    {
        site.On($"POST {Api}/auth/login", 200, SignedIn);
        var app = site.App();
        await app.Api.Login(" mona ", "secret");
        return app;
    }

    [Fact]
    public async Task Catalogue_is_kept_for_turning_site_links_into_courses()
    {
        // The catalogue is loaded first; CourseIdForLink below only answers from the catalogue
        // Courses() has already fetched.
        site.File($"GET {Api}/courses", "courses.json");
        var app = site.App();

        var courses = await app.Courses();

        Assert.Equal(["Sports medicine", "Football coaching"], courses.Select(c => c.Title));
        Assert.Equal(1200, courses[1].Price!.Amount);
        Assert.Equal(20, courses[1].Price!.DiscountPercent);
        Assert.Equal(12, courses[0].Duration!.Hours);
        // A link with capital letters in its path and a query string still resolves to id 2, while
        // an unknown course path gives null rather than throwing.
        Assert.Equal(2, app.CourseIdForLink("https://site.test/Courses/Football?ref=home"));
        Assert.Null(app.CourseIdForLink("https://site.test/courses/unknown/"));
    }

    [Fact]
    public async Task Categories_keep_a_missing_count_as_null()
    {
        site.On($"GET {Api}/categories", 200, """[{"id": 7, "name": "Medicine", "count": 4}, {"id": 8, "name": "Football"}]""");

        var categories = await site.App().Api.Categories();

        // Count is cast to int? so the expected tuples have the same type as the ones built from
        // the categories. The second category has no count in its JSON and must come back as null,
        // not 0.
        Assert.Equal([(7, "Medicine", (int?)4), (8, "Football", null)], categories.Select(c => (c.Id, c.Name, c.Count)));
    }

    [Fact]
    public async Task Course_reads_its_curriculum_and_next_item()
    {
        site.File($"GET {Api}/courses/2", "course.json");

        var course = await site.App().Api.Course(2);

        Assert.True(course.Enrolled);
        Assert.Equal(50, course.Progress!.Percent);
        // Items lists the curriculum's entries in order, the quiz 301 among them, and NextItem
        // picks 202 from that list.
        Assert.Equal([201, 202, 301], course.Items.Select(i => i.Id));
        Assert.Equal(202, course.NextItem!.Id);
        Assert.Equal(600, course.Items.First().DurationSeconds);
        Assert.Equal("youtube", course.IntroVideo!.Kind);
        Assert.Equal("Starts Monday", course.Announcements![0].Text);
        Assert.Equal(4.5, course.Reviews![0].Rating);
    }

    [Fact]
    public async Task Lesson_reads_video_files_and_neighbours()
    {
        site.File($"GET {Api}/lessons/202", "lesson.json");

        var lesson = await site.App().Api.Lesson(202);

        Assert.Equal((2, "vimeo", false), (lesson.CourseId, lesson.Video!.Kind, lesson.IsCompleted));
        Assert.Equal("pdf", lesson.Attachments![0].Ext);
        Assert.Equal(("lesson", 201), (lesson.Previous!.Type, lesson.Previous.Id));
        Assert.Equal(("quiz", 301), (lesson.Next!.Type, lesson.Next.Id));
    }

    [Fact]
    public async Task My_courses_are_asked_for_with_the_sessions_credential()
    {
        var app = await SignIn();
        site.File($"GET {Api}/my/courses", "courses.json");

        var mine = await app.Api.MyCourses();

        Assert.Equal(2, mine.Count);
        // The last request is the my-courses call, and it carries the token from the sign-in
        // answer as a Bearer header.
        Assert.Equal("Bearer tok-1", site.Requests[^1].Authorization);
    }

    [Fact]
    public async Task Sign_in_keeps_the_user_and_sends_the_credential_to_the_site_only()
    {
        var app = await SignIn();
        int raised = 0;
        // The handler is attached after sign-in, so raised counts only the logout's change, while
        // Changes already holds 1 from the login.
        app.Session.Changed += () => raised++;

        Assert.Equal("Mona Ali", app.Session.User!.Name);
        Assert.Equal(1, app.Session.Changes);
        using (var sent = JsonDocument.Parse(site.Requests[0].Body))
            Assert.Equal("mona", sent.RootElement.GetProperty("login").GetString());
        // A second Session restored from disk sees the same user, so signing in saved the session
        // to the test data folder.
        Assert.Equal("mona@site.test", new Session(restore: true).User!.Email);

        // Another host is refused by FakeSite after it records the request. The recorded request
        // has no Authorization even though true is passed.
        await Assert.ThrowsAsync<ApiError>(() => app.Http.Get("https://elsewhere.test/page", true));
        Assert.Null(site.Requests[^1].Authorization);
        // A host that only begins with the site's name is treated as another host and gets no
        // credential either.
        await Assert.ThrowsAsync<ApiError>(() => app.Http.Get("https://site.test.elsewhere.test/page", true));
        Assert.Null(site.Requests[^1].Authorization);
        // A path on the site with no route answers 404, which surfaces as ApiError. Called without
        // the second argument, it sends no credential.
        await Assert.ThrowsAsync<ApiError>(() => app.Http.Get(FakeSite.Address + "/picture.png"));
        Assert.Null(site.Requests[^1].Authorization);

        site.On($"POST {Api}/auth/logout", 200, "{}");
        await app.Api.Logout();

        // The logout call itself still carries the token, so signing out on the site happens
        // before the session forgets it.
        Assert.Equal("Bearer tok-1", site.Requests[^1].Authorization);
        Assert.Null(app.Session.User);
        // Sign-out raises the change count to 2 and fires Changed once.
        Assert.Equal((2, 1), (app.Session.Changes, raised));
        // The saved session is cleared too, so a fresh restore finds no user.
        Assert.Null(new Session(restore: true).User);
    }

    [Fact]
    public async Task Sign_out_happens_here_even_when_the_site_fails()
    {
        var app = await SignIn();
        site.On($"POST {Api}/auth/logout", 500, "oops");

        // Logout is awaited directly: a 500 from the site must not throw, and the local session is
        // cleared anyway.
        await app.Api.Logout();

        Assert.Null(app.Session.User);
        Assert.Null(app.Session.Token);
    }

    [Fact]
    public async Task Sign_in_refused_keeps_the_sites_message()
    {
        site.On($"POST {Api}/auth/login", 403, """{"code": "bad_login", "message": "Wrong password", "data": {"status": 403}}""");
        var app = site.App();

        var error = await Assert.ThrowsAsync<ApiError>(() => app.Api.Login("mona", "nope"));

        // Code, status and Friendly come from the site's error JSON, so the user sees the site's
        // own wording.
        Assert.Equal(("bad_login", 403, "Wrong password"), (error.Code, error.Status, error.Friendly));
        Assert.Null(app.Session.User);
        // A refused login leaves the session untouched: no user and no change counted.
        Assert.Equal(0, app.Session.Changes);
    }

    [Fact]
    public async Task Sign_up_signs_in_when_the_site_lets_the_account_in()
    {
        site.On($"GET {Api}/auth/signup", 200, """{"captcha_key": null}""");
        site.On($"POST {Api}/auth/register", 200, SignedIn);
        var app = site.App();

        // A null captcha_key in the sign-up info comes back as null.
        Assert.Null(await app.Api.SignupCaptchaKey());
        // The final 42 is sent as elapsed_seconds, and the login "mona" as user_login.
        var outcome = await app.Api.Register("Mona", "Ali", "mona", "mona@site.test", "secret1", true, null, 42);

        // When the register answer carries a token and user, the outcome is SignedIn and the
        // session takes the token as a login would.
        Assert.Equal("Mona Ali", Assert.IsType<SignUpOutcome.SignedIn>(outcome).User.Name);
        Assert.Equal("tok-1", app.Session.Token);
        using var sent = JsonDocument.Parse(site.Requests[^1].Body);
        Assert.Equal("mona", sent.RootElement.GetProperty("user_login").GetString());
        Assert.Equal(42, sent.RootElement.GetProperty("elapsed_seconds").GetInt32());
    }

    [Fact]
    public async Task Sign_up_asks_for_email_verification_without_signing_in()
    {
        site.On($"POST {Api}/auth/register", 200, """{"message": "Check your inbox"}""");
        var app = site.App();

        var outcome = await app.Api.Register("Mona", "Ali", "mona", "mona@site.test", "secret1", true, null, 5);

        // Without a token the outcome is VerifyEmail with the site's message, compared by record
        // equality, and nobody is signed in.
        Assert.Equal(new SignUpOutcome.VerifyEmail("Check your inbox"), outcome);
        Assert.Null(app.Session.User);
    }

    [Fact]
    public async Task Sign_up_field_errors_come_back_under_the_forms_names()
    {
        site.On($"POST {Api}/auth/register", 400,
            """{"code": "invalid_signup", "message": "Fix the marked fields", "data": {"status": 400, "fields": {"user_login": "Taken", "email": "Invalid"}}}""");

        var error = await Assert.ThrowsAsync<ApiError>(() =>
            site.App().Api.Register("Mona", "Ali", "mona", "bad", "secret1", true, null, 5));

        Assert.Equal("Fix the marked fields", error.Friendly);
        // Field errors are keyed by the names the site uses in its form, such as user_login rather
        // than the method's parameter names.
        Assert.Equal(new Dictionary<string, string?> { ["user_login"] = "Taken", ["email"] = "Invalid" }, error.Fields);
    }

    [Fact]
    public async Task Enrolment_and_completion_tell_the_session()
    {
        var app = await SignIn();
        site.On($"POST {Api}/courses/1/enroll", 200, "{}");
        site.On($"POST {Api}/lessons/202/complete", 200, "{}");
        site.On($"POST {Api}/courses/1/complete", 200, "{}");

        await app.Api.Enroll(1);
        await app.Api.CompleteLesson(202);
        await app.Api.CompleteCourse(1);

        // 4 changes: 1 from sign-in plus 1 each for enrolling, completing the lesson and
        // completing the course.
        Assert.Equal(4, app.Session.Changes);
        // Skip(1) leaves out the login request; every later call must carry the Bearer token.
        Assert.All(site.Requests.Skip(1), r => Assert.Equal("Bearer tok-1", r.Authorization));
    }

    [Fact]
    public async Task A_refused_enrolment_changes_nothing()
    {
        var app = await SignIn();
        site.On($"POST {Api}/courses/2/enroll", 402, """{"code": "not_free", "message": "Buy it first", "data": {"status": 402}}""");

        var error = await Assert.ThrowsAsync<ApiError>(() => app.Api.Enroll(2));

        // Describe on an ApiError gives its site message, the same text as Friendly.
        Assert.Equal("Buy it first", ApiError.Describe(error));
        // The count stays at the 1 from sign-in, so a refused enrolment does not mark the session
        // changed.
        Assert.Equal(1, app.Session.Changes);
    }

    [Fact]
    public void Settings_are_saved_and_read_back_and_L_follows_the_language()
    {
        // Settings.Current is shared by the whole test run, so the finally block puts back Arabic,
        // dark and no window for the tests that follow.
        var settings = Settings.Current;
        try
        {
            settings.Lang = "en";
            settings.Theme = "light";
            settings.Window = new WindowPlace { Left = 10, Top = 20, Width = 900, Height = 700, Maximized = true };
            settings.Save();

            var read = Settings.Load();
            Assert.Equal(("en", "light", 900d, true), (read.Lang, read.Theme, read.Window!.Width, read.Window.Maximized));
            // L reads the language from the current settings: with "en", L.Ar is false and L.T
            // returns its second argument.
            Assert.Equal((Lang.En, false, "yes"), (L.Lang, L.Ar, L.T("نعم", "yes")));

            settings.Lang = "ar";
            // Changing Lang without saving or reloading switches L at once, and L.T now returns
            // its first argument.
            Assert.Equal((Lang.Ar, "نعم"), (L.Lang, L.T("نعم", "yes")));
        }
        finally
        {
            settings.Lang = "ar";
            settings.Theme = "dark";
            settings.Window = null;
            settings.Save();
        }
    }

    [Fact]
    public void Settings_default_to_dark_arabic_when_the_file_is_unreadable()
    {
        Directory.CreateDirectory(Settings.Folder);
        // Corrupt JSON is written where Settings.Load reads, and loading must fall back to
        // defaults instead of throwing.
        File.WriteAllText(Path.Combine(Settings.Folder, "settings.json"), "{not json");

        var read = Settings.Load();

        Assert.Equal(("dark", "ar", null), (read.Theme, read.Lang, read.Window));
    }
}
