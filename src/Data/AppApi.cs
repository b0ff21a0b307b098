using System.Text.Json;

namespace DrariDor.Data;

/// <summary>
/// The site's app API: JSON with snake_case names under <see cref="Prefix"/>. Calls that change
/// what the user sees tell the session.
/// </summary>
public sealed class AppApi
{
    public const string Prefix = "/wp-json/campus/v1";

    readonly Http http;

    public AppApi(Http http) => this.http = http;

    string Url(string path) => http.SiteUrl + Prefix + path;

    async Task<T> Get<T>(string path) => Read<T>(await http.Get(Url(path), true));

    async Task<T> Post<T>(string path, object body) => Read<T>(await http.PostJson(Url(path), body, true));

    static T Read<T>(byte[] body) =>
        JsonSerializer.Deserialize<T>(body, Http.Json) ?? throw new ApiError("empty_answer", "", 200);

    public Task<List<Course>> Courses() => Get<List<Course>>("/courses");

    /// <summary>The signed-in user's enrolled courses, with their progress.</summary>
    public Task<List<Course>> MyCourses() => Get<List<Course>>("/my/courses");

    public Task<List<Category>> Categories() => Get<List<Category>>("/categories");

    public Task<Course> Course(int id) => Get<Course>($"/courses/{id}");

    public Task<Lesson> Lesson(int id) => Get<Lesson>($"/lessons/{id}");

    public async Task Login(string login, string password)
    {
        var answer = await Post<Account>("/auth/login", new { Login = login.Trim(), Password = password });
        if (answer is not { User: { } user, Token: { } token }) throw new ApiError("login", answer.Message ?? "", 200);
        http.Session.SignIn(user, token);
    }

    /// <summary>Signs out here even when the site's answer fails.</summary>
    public async Task Logout()
    {
        try { await http.PostJson(Url("/auth/logout"), new { }, true); }
        catch (ApiError) { }
        http.Session.SignOut();
    }

    public async Task Enroll(int courseId)
    {
        await http.PostJson(Url($"/courses/{courseId}/enroll"), new { }, true);
        http.Session.Change();
    }

    public async Task CompleteCourse(int courseId)
    {
        await http.PostJson(Url($"/courses/{courseId}/complete"), new { }, true);
        http.Session.Change();
    }

    public async Task CompleteLesson(int lessonId)
    {
        await http.PostJson(Url($"/lessons/{lessonId}/complete"), new { }, true);
        http.Session.Change();
    }

    /// <summary>The site key of the sign-up's human check, or null when the site asks for none.</summary>
    public async Task<string?> SignupCaptchaKey() => (await Get<SignupForm>("/auth/signup")).CaptchaKey;

    /// <summary>
    /// Signs in when the site lets the new account in at once; field errors come back as
    /// <see cref="ApiError.Fields"/> under the form's field names.
    /// </summary>
    public async Task<SignUpOutcome> Register(string first, string last, string username, string email,
        string password, bool acceptTerms, string? captcha, int elapsedSeconds)
    {
        var answer = await Post<Account>("/auth/register", new
        {
            FirstName = first, LastName = last, UserLogin = username, Email = email, Password = password,
            AcceptTerms = acceptTerms, Captcha = captcha, ElapsedSeconds = elapsedSeconds,
        });
        if (answer is not { User: { } user, Token: { } token }) return new SignUpOutcome.VerifyEmail(answer.Message ?? "");
        http.Session.SignIn(user, token);
        return new SignUpOutcome.SignedIn(user);
    }

    public Task<QuizInfo> Quiz(int id) => Get<QuizInfo>($"/quizzes/{id}");

    /// <summary>Resumes the quiz's open attempt, or starts a new one within the attempt budget.</summary>
    public Task<Attempt> StartAttempt(int quizId) => Post<Attempt>($"/quizzes/{quizId}/attempts", new { });

    /// <summary>Submits each question's answer under its id; progress moves, so the session is told.</summary>
    public async Task<QuizResult> Submit(int attemptId, IReadOnlyDictionary<int, QuizAnswer> answers)
    {
        var result = await Post<QuizResult>($"/attempts/{attemptId}/submit",
            new { Answers = answers.ToDictionary(a => a.Key.ToString(), a => a.Value.Json) });
        http.Session.Change();
        return result;
    }

    sealed record Account(User? User, string? Token, string? Message);

    sealed record SignupForm(string? CaptchaKey);
}
