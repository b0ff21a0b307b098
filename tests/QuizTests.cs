/*
 * Runs a quiz through AppModel's API against FakeSite, from the quiz info through starting an
 * attempt to submitting answers. The first test signs in and checks how each answer kind is
 * written into the submit body, then that the graded result and progress are read back. The second
 * registers refusals for start and submit and checks that the site's messages reach
 * ApiError.Friendly without the session changing.
 */
using System.Text.Json;
using DrariDor.Data;
using Xunit;

namespace DrariDor.Tests;

/// <summary>Taking a quiz through AppModel: its info, an attempt, the answers and the result.</summary>
public class QuizTests
{
    const string Api = "/wp-json/campus/v1";
    readonly FakeSite site = new();

    [Fact]
    public async Task A_quiz_is_started_answered_and_graded()
    {
        site.On($"POST {Api}/auth/login", 200, """{"token": "tok-9", "user": {"name": "Sam", "email": "sam@site.test"}}""");
        site.File($"GET {Api}/quizzes/301", "quiz.json");
        site.File($"POST {Api}/quizzes/301/attempts", "attempt.json");
        site.File($"POST {Api}/attempts/41/submit", "result.json");
        var app = site.App();
        await app.Api.Login("sam", "pw");

        var quiz = await app.Api.Quiz(301);
        // These values come from quiz.json: one attempt left, starting allowed and the quiz drawn
        // in the app.
        Assert.Equal((1, true, true), (quiz.AttemptsLeft, quiz.CanStart, quiz.DrawnInApp));
        Assert.False(quiz.Attempts[0].Passed);

        var attempt = await app.Api.StartAttempt(quiz.Id);
        Assert.Equal(["single_choice", "multiple_choice", "short_answer", "fill_in_the_blank"], attempt.Questions.Select(q => q.Type));
        // A fill-in-the-blank question keeps its text with the ___ gap and counts 1 blank.
        Assert.Equal(("Keep the ___ low", 1), (attempt.Questions[3].BlankText, attempt.Questions[3].Blanks));

        // Answers are keyed by question id; each QuizAnswer kind matches its question's type.
        var result = await app.Api.Submit(attempt.Id, new Dictionary<int, QuizAnswer>
        {
            [5] = new QuizAnswer.Choice(2), [6] = new QuizAnswer.Choices([3, 4]),
            [7] = new QuizAnswer.Text("rondo"), [8] = new QuizAnswer.BlankList(["centre"]),
        });

        using (var sent = JsonDocument.Parse(site.Requests[^1].Body))
            Assert.Equal("""{"5":2,"6":[3,4],"7":"rondo","8":["centre"]}""", sent.RootElement.GetProperty("answers").GetRawText());
        Assert.Equal("Bearer tok-9", site.Requests[^1].Authorization);
        Assert.Equal((75d, true, 80d), (result.Result.Percent, result.Result.Passed, result.Progress!.Percent));
        Assert.Equal([1], result.Result.Review.Single(r => r.QuestionId == 5).CorrectAnswerIds!);
        // 2 changes: the login and the graded submit.
        Assert.Equal(2, app.Session.Changes);
    }

    [Fact]
    public async Task A_refused_start_or_submit_changes_nothing()
    {
        site.On($"POST {Api}/quizzes/301/attempts", 403,
            """{"code": "no_attempts_left", "message": "No attempts left", "data": {"status": 403}}""");
        site.On($"POST {Api}/attempts/41/submit", 409,
            """{"code": "attempt_closed", "message": "This attempt is already submitted", "data": {"status": 409}}""");
        var app = site.App();

        var start = await Assert.ThrowsAsync<ApiError>(() => app.Api.StartAttempt(301));
        // An empty answer set is enough here, since the site refuses before grading.
        var submit = await Assert.ThrowsAsync<ApiError>(() => app.Api.Submit(41, new Dictionary<int, QuizAnswer>()));

        Assert.Equal(("No attempts left", "This attempt is already submitted"), (start.Friendly, submit.Friendly));
        // No sign-in happened, so 0 shows that neither refusal counted as a change.
        Assert.Equal(0, app.Session.Changes);
    }
}
