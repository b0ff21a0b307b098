// Stands in for the learning centre's website: the app API that the program's AppApi calls, under
// /wp-json/campus/v1, JSON with snake_case names, errors as {code, message, data: {status, fields}}.
using System.Net;
using System.Text.Json;
using DrariDor.Data;

namespace StandIn;

/// <summary>
/// Map registers the routes on one route group; most handlers get the signed-in account from State
/// through Who, look the course or item up in the seed, check sign-in and enrolment where the route
/// needs them, and answer with JSON written with Seed.Json or with a Fail error. Pages.Ar picks
/// Arabic or English for messages and localized names. CourseOf builds the course shape; only the
/// single-course route asks for its full form with curriculum, instructors and reviews. A quiz
/// attempt is started by a POST to the quiz's attempts route, which fails when State.Start gives
/// none. Submitting grades the attempt once and refuses one that already has a result.
/// </summary>
public static class Api
{
    public sealed record SignIn(string? Login, string? Password);
    public sealed record SignUp(string? FirstName, string? LastName, string? UserLogin, string? Email, string? Password, bool AcceptTerms);
    public sealed record Submission(Dictionary<string, JsonElement>? Answers);

    static IResult Fail(int status, string code, string message, Dictionary<string, string?>? fields = null) =>
        Results.Json(new { code, message, data = new { status, fields } }, Seed.Json, statusCode: status);

    static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";

    static string Link(HttpRequest r, SeedItem item) => $"{Base(r)}/{item.Type}/{item.Slug}/";

    /// <summary>A video placeholder: the player page shows the title where the video would be.</summary>
    static Video Placeholder(string title) => new()
    {
        Kind = "embed",
        Html = "<div style=\"position:absolute;inset:0;display:flex;align-items:center;justify-content:center;color:#fff;font:22px sans-serif\">▶ "
            + WebUtility.HtmlEncode(title) + "</div>",
    };

    static Price Price(HttpRequest r, SeedCourse c)
    {
        if (c.Free || c.Price is null) return new Price { Free = true };
        var regular = c.Regular is { } before && before > c.Price ? before : (double?)null;
        return new Price
        {
            Amount = c.Price, Regular = regular, Saving = regular - c.Price,
            DiscountPercent = regular is { } from ? (int)Math.Round(100 * (from - c.Price.Value) / from) : null,
            BuyUrl = $"{Base(r)}/checkout/?course={c.Id}",
        };
    }

    /// <summary>
    /// A course with the asker's enrolment and progress; in full, also its description, curriculum
    /// (locked unless enrolled or a preview) and, for the enrolled, its announcements.
    /// </summary>
    static Course CourseOf(State state, HttpRequest r, SeedCourse c, Account? who, bool ar, bool full = false)
    {
        var enrolled = state.Enrolled(who, c.Id);
        var progress = state.Progress(who, c);
        return new Course
        {
            Id = c.Id, Title = c.Title.In(ar), Link = $"{Base(r)}/courses/{c.Slug}/", Excerpt = c.Excerpt.In(ar),
            Image = $"{Base(r)}/img/course-{c.Id}.png",
            Categories = c.Categories.Select(id => state.Seed.Categories.First(k => k.Id == id)).Select(k => new Category { Id = k.Id, Name = k.Name.In(ar) }).ToList(),
            Duration = new Duration { Hours = c.Hours, Minutes = c.Minutes }, TopicsCount = c.Topics.Count,
            Counts = new Counts { Lessons = c.Items.Count(i => i.Type == "lesson"), Quizzes = c.Items.Count(i => i.Type == "quiz") },
            StudentsCount = c.Students, Price = Price(r, c),
            Rating = c.Reviews is { Count: > 0 } reviews ? new Rating { Average = reviews.Average(v => v.Rating), Count = reviews.Count } : null,
            IsEnrolled = enrolled,
            Progress = enrolled ? progress : null,
            ContentHtml = full ? c.Content : null,
            Benefits = full ? c.Benefits : null,
            Requirements = full ? c.Requirements : null,
            Audience = full ? c.Audience : null,
            IntroVideo = full ? Placeholder(c.Title.In(ar)) : null,
            Instructors = !full ? null : c.Instructors.Select(i => state.Seed.Instructors[i]).Select((p, i) => new Person
            {
                Id = i + 1, Name = p.Name.In(ar), Title = p.Role.In(ar), Avatar = Base(r) + p.Photo,
            }).ToList(),
            Curriculum = !full ? null : c.Topics.Select(t => new Topic
            {
                Id = t.Id, Title = t.Title,
                Items = t.Items.Select(i => new CurriculumItem
                {
                    Id = i.Id, Type = i.Type, Title = i.Title, Link = Link(r, i), Locked = !enrolled && !i.Preview,
                    Done = state.Done(who, i.Id), DurationSeconds = i.Seconds > 0 ? i.Seconds : null, IsPreview = i.Preview,
                }).ToList(),
            }).ToList(),
            CanComplete = full ? enrolled && progress.Percent >= 100 && !progress.IsCompleted : null,
            CertificateUrl = progress.IsCompleted ? $"{Base(r)}/certificate/{c.Id}/" : null,
            Announcements = full && enrolled ? c.Announcements : null,
            Reviews = full ? c.Reviews : null,
        };
    }

    static ItemRef? Ref(HttpRequest r, SeedItem? i) => i is null ? null : new ItemRef { Id = i.Id, Type = i.Type, Title = i.Title, Link = Link(r, i) };

    public static void Map(WebApplication app, State state)
    {
        var seed = state.Seed;
        var api = app.MapGroup("/wp-json/campus/v1");
        string T(HttpRequest r, string ar, string en) => Pages.Ar(r) ? ar : en;
        IResult SignInFirst(HttpRequest r) => Fail(401, "not_signed_in", T(r, "سجّل الدخول الأول.", "Please sign in first."));
        IResult EnrolFirst(HttpRequest r) => Fail(403, "not_enrolled", T(r, "اشترك في الدورة الأول.", "Enrol in the course first."));
        IResult Missing(HttpRequest r) => Fail(404, "not_found", T(r, "مش موجود.", "Not found."));
        object UserOf(Account a) => new { name = a.Name, email = a.Email, avatar = (string?)null };

        api.MapGet("/courses", (HttpRequest r) => Results.Json(seed.Courses.Select(c => CourseOf(state, r, c, state.Who(r), Pages.Ar(r))), Seed.Json));

        api.MapGet("/my/courses", (HttpRequest r) => state.Who(r) is { } who
            ? Results.Json(seed.Courses.Where(c => state.Enrolled(who, c.Id)).Select(c => CourseOf(state, r, c, who, Pages.Ar(r))), Seed.Json)
            : SignInFirst(r));

        api.MapGet("/categories", (HttpRequest r) => Results.Json(seed.Categories.Select(k => new Category
        {
            Id = k.Id, Name = k.Name.In(Pages.Ar(r)), Count = seed.Courses.Count(c => c.Categories.Contains(k.Id)),
        }), Seed.Json));

        api.MapGet("/courses/{id:int}", (int id, HttpRequest r) => seed.Course(id) is { } c
            ? Results.Json(CourseOf(state, r, c, state.Who(r), Pages.Ar(r), full: true), Seed.Json)
            : Missing(r));

        api.MapGet("/lessons/{id:int}", (int id, HttpRequest r) =>
        {
            if (seed.Item(id) is not { Item.Type: "lesson" } found) return Missing(r);
            var (course, item) = found;
            var who = state.Who(r);
            if (!item.Preview && who is null) return SignInFirst(r);
            if (!item.Preview && !state.Enrolled(who, course.Id)) return EnrolFirst(r);
            var items = course.Items.ToList();
            var at = items.IndexOf(item);
            return Results.Json(new Lesson
            {
                Id = item.Id, CourseId = course.Id, Title = item.Title, Link = Link(r, item), ContentHtml = item.Content,
                Video = item.Video ? Placeholder(item.Title) : null,
                Attachments = item.Attachments?.Select(a => new Attachment
                {
                    Title = a.Title, Url = Base(r) + a.File, Size = a.Size, Ext = Path.GetExtension(a.File).TrimStart('.'),
                }).ToList(),
                IsCompleted = state.Done(who, item.Id),
                Previous = Ref(r, at > 0 ? items[at - 1] : null),
                Next = Ref(r, at + 1 < items.Count ? items[at + 1] : null),
            }, Seed.Json);
        });

        api.MapPost("/auth/login", (SignIn body, HttpRequest r) =>
            state.Find(body.Login?.Trim() ?? "", body.Password ?? "") is { } who
                ? Results.Json(new { token = state.SignIn(who), user = UserOf(who) }, Seed.Json)
                : Fail(403, "invalid_login", T(r, "اسم المستخدم أو كلمة المرور غلط.", "The username or password is wrong.")));

        api.MapPost("/auth/logout", (HttpRequest r) => { state.SignOut(r); return Results.Json(new { }); });

        // No human check here: the stand-in gives no captcha key.
        api.MapGet("/auth/signup", () => Results.Json(new { captcha_key = (string?)null }));

        api.MapPost("/auth/register", (SignUp body, HttpRequest r) =>
        {
            var account = new Account(body.UserLogin?.Trim() ?? "", body.Email?.Trim() ?? "", body.Password ?? "",
                body.FirstName?.Trim() ?? "", body.LastName?.Trim() ?? "");
            var bad = state.Register(account, body.AcceptTerms, Pages.Ar(r));
            return bad.Count > 0
                ? Fail(400, "invalid_signup", T(r, "صحّح الخانات المعلّمة.", "Please correct the marked fields."), bad)
                : Results.Json(new { token = state.SignIn(account), user = UserOf(account) }, Seed.Json);
        });

        api.MapPost("/courses/{id:int}/enroll", (int id, HttpRequest r) =>
        {
            if (state.Who(r) is not { } who) return SignInFirst(r);
            if (seed.Course(id) is not { } c) return Missing(r);
            if (!c.Free && c.Price is not null)
                return Fail(402, "payment_required", T(r, "الدورة دي مدفوعة: اشترك من صفحة الدفع.", "This course is paid: enrol through the checkout."));
            state.Enroll(who, id);
            return Results.Json(new { enrolled = true });
        });

        api.MapPost("/lessons/{id:int}/complete", (int id, HttpRequest r) =>
        {
            if (state.Who(r) is not { } who) return SignInFirst(r);
            if (seed.Item(id) is not { Item.Type: "lesson" } found) return Missing(r);
            if (!state.Enrolled(who, found.Course.Id)) return EnrolFirst(r);
            state.MarkDone(who, id);
            return Results.Json(new { progress = state.Progress(who, found.Course) }, Seed.Json);
        });

        api.MapPost("/courses/{id:int}/complete", (int id, HttpRequest r) =>
        {
            if (state.Who(r) is not { } who) return SignInFirst(r);
            if (seed.Course(id) is not { } c) return Missing(r);
            if (!state.Enrolled(who, id)) return EnrolFirst(r);
            if (state.Progress(who, c).Percent < 100)
                return Fail(409, "not_finished", T(r, "خلّص كل الدروس والاختبارات الأول.", "Finish every lesson and quiz first."));
            var certificate = state.Complete(who, c);
            return Results.Json(new { progress = state.Progress(who, c), certificate_number = certificate.Number }, Seed.Json);
        });

        // ---- Quizzes: for the enrolled; attempts are kept within the quiz's budget and graded here.

        (SeedCourse Course, SeedItem Item)? Quiz(int id) => seed.Item(id) is { Item.Type: "quiz" } found ? found : null;

        QuizInfo Info(HttpRequest r, Account who, SeedCourse course, SeedItem item)
        {
            var quiz = item.Quiz!;
            var mine = state.Attempts(who, item.Id);
            return new QuizInfo
            {
                Id = item.Id, Title = item.Title, Link = Link(r, item), CourseId = course.Id, DescriptionHtml = quiz.Description,
                TimeLimitSeconds = quiz.TimeLimit, AttemptsAllowed = quiz.Attempts, AttemptsUsed = mine.Count,
                PassingGrade = quiz.Passing, QuestionsCount = quiz.Questions.Count,
                Attempts = mine.Select(a => new AttemptSummary
                {
                    Id = a.Id, StartedAt = a.Started.ToString("yyyy-MM-dd HH:mm"), Status = a.Result is null ? "in_progress" : "finished",
                    EarnedMarks = a.Result?.EarnedMarks ?? 0, TotalMarks = a.Result?.TotalMarks ?? 0,
                    Percent = a.Result?.Percent ?? 0, Passed = a.Result?.Passed,
                }).ToList(),
                OpenAttemptId = mine.FirstOrDefault(a => a.Result is null)?.Id,
            };
        }

        api.MapGet("/quizzes/{id:int}", (int id, HttpRequest r) =>
        {
            if (state.Who(r) is not { } who) return SignInFirst(r);
            if (Quiz(id) is not ({ } course, { } item)) return Missing(r);
            return state.Enrolled(who, course.Id) ? Results.Json(Info(r, who, course, item), Seed.Json) : EnrolFirst(r);
        });

        api.MapPost("/quizzes/{id:int}/attempts", (int id, HttpRequest r) =>
        {
            if (state.Who(r) is not { } who) return SignInFirst(r);
            if (Quiz(id) is not ({ } course, { } item)) return Missing(r);
            if (!state.Enrolled(who, course.Id)) return EnrolFirst(r);
            if (state.Start(who, item) is not { } attempt)
                return Fail(403, "no_attempts_left", T(r, "خلصت محاولاتك في الاختبار ده.", "You have no attempts left on this quiz."));
            return Results.Json(new Attempt
            {
                Id = attempt.Id, QuizId = item.Id, TimeLimitSeconds = item.Quiz!.TimeLimit,
                RemainingSeconds = attempt.Deadline is { } end ? Math.Max(0, (int)(end - DateTime.UtcNow).TotalSeconds) : null,
                Questions = item.Quiz.Questions.Select(q => new Question
                {
                    Id = q.Id, Type = q.Type, Title = q.Title, Mark = q.Mark, Required = q.Required, BlankText = q.BlankText,
                    Blanks = q.Type == "fill_in_the_blank" ? q.Accepted?.Count : null,
                    Answers = (q.Answers ?? []).Select(a => new AnswerOption { Id = a.Id, Title = a.Title }).ToList(),
                }).ToList(),
            }, Seed.Json);
        });

        api.MapPost("/attempts/{id:int}/submit", (int id, Submission body, HttpRequest r) =>
        {
            if (state.Who(r) is not { } who) return SignInFirst(r);
            if (state.Attempt(who, id) is not { } attempt || Quiz(attempt.QuizId) is not ({ } course, { } item)) return Missing(r);
            if (attempt.Result is not null)
                return Fail(409, "attempt_closed", T(r, "المحاولة دي اتسلّمت قبل كده.", "This attempt is already submitted."));
            var result = state.Grade(who, attempt, item, body.Answers ?? new());
            return Results.Json(new QuizResult { Result = result, Progress = state.Progress(who, course) }, Seed.Json);
        });
    }
}
