/*
 * Checks the rules computed in the data types and the formatters, apart from any network, except
 * the last test, which uses FakeSite for failed answers. The curriculum, quiz and answer rules are
 * worked through small hand-built values. The formatting test switches the shared settings to
 * English and back, because Format follows the current language.
 */
using System.Text.Json;
using DrariDor.Data;
using DrariDor.UI;
using Xunit;

namespace DrariDor.Tests;

/// <summary>The rules the pages rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Builds a course with one topic whose items get ids 1, 2, 3… in the order given, each with
    /// its locked and done flags.
    /// </summary>
    static Course With(params (bool Locked, bool Done)[] items) => new()
    {
        Curriculum = [new Topic { Items = items.Select((x, i) => new CurriculumItem { Id = i + 1, Locked = x.Locked, Done = x.Done }).ToList() }],
    };

    [Fact]
    public void Next_item_is_the_first_open_unfinished_then_the_first_open()
    {
        // Item 1 is done and item 2 locked, so the first open unfinished item is 3.
        Assert.Equal(3, With((false, true), (true, false), (false, false)).NextItem!.Id);
        // Every open item is done, so NextItem falls back to the first open one, id 2; the locked
        // item 1 is skipped.
        Assert.Equal(2, With((true, false), (false, true), (false, true)).NextItem!.Id);
        Assert.Null(With((true, false)).NextItem);
        // With no open item, or no items at all, NextItem is null.
        Assert.Null(new Course().NextItem);
    }

    [Fact]
    public void Attempts_left_are_clamped_and_an_open_attempt_can_always_resume()
    {
        // 3 allowed minus 5 used would be -2, so the result is clamped to 0.
        Assert.Equal(0, new QuizInfo { AttemptsAllowed = 3, AttemptsUsed = 5 }.AttemptsLeft);
        Assert.Equal(1, new QuizInfo { AttemptsAllowed = 3, AttemptsUsed = 2 }.AttemptsLeft);
        // With AttemptsAllowed 0, AttemptsLeft is null instead of a count, and CanStart stays true
        // below, however many attempts are used.
        Assert.Null(new QuizInfo { AttemptsAllowed = 0, AttemptsUsed = 9 }.AttemptsLeft);
        Assert.False(new QuizInfo { AttemptsAllowed = 2, AttemptsUsed = 2 }.CanStart);
        // At the limit, an open attempt id still lets the quiz start, to resume that attempt.
        Assert.True(new QuizInfo { AttemptsAllowed = 2, AttemptsUsed = 2, OpenAttemptId = 7 }.CanStart);
        Assert.True(new QuizInfo { AttemptsAllowed = 0, AttemptsUsed = 9 }.CanStart);
    }

    [Fact]
    public void Quiz_is_drawn_in_the_app_unless_the_site_says_otherwise()
    {
        Assert.True(new QuizInfo().DrawnInApp);
        Assert.False(new QuizInfo { Native = false }.DrawnInApp);
    }

    [Fact]
    public void Quiz_answers_know_when_they_are_answered_and_how_they_are_sent()
    {
        Assert.True(new QuizAnswer.Choice(4).IsAnswered);
        Assert.False(new QuizAnswer.Choices([]).IsAnswered);
        Assert.False(new QuizAnswer.Text("  ").IsAnswered);
        // Blanks holding only whitespace count as empty; one filled blank is enough to make the
        // list answered.
        Assert.False(new QuizAnswer.BlankList(["", " "]).IsAnswered);
        Assert.True(new QuizAnswer.BlankList(["", "run"]).IsAnswered);

        QuizAnswer[] answers = [new QuizAnswer.Choice(4), new QuizAnswer.Choices([1, 2]), new QuizAnswer.Text("fast"), new QuizAnswer.BlankList(["a", "b"])];
        Assert.Equal("""[4,[1,2],"fast",["a","b"]]""", JsonSerializer.Serialize(answers.Select(a => a.Json)));
    }

    [Fact]
    public void Format_writes_western_digits_and_short_durations()
    {
        var settings = Settings.Current;
        try
        {
            settings.Lang = "en";
            // English gives thousands separators, two decimals only when the amount has a
            // fraction, and "$" for USD after the number; an unknown code like DZD is shown as is.
            Assert.Equal(("1,470 EGP", "110.50 $", "9 DZD"), (Format.Money(1470, "EGP"), Format.Money(110.5, "USD"), Format.Money(9, "DZD")));
            Assert.Equal(("2h 5m", "3 hours", "40 min", ""), (Format.Hours(new Duration { Hours = 2, Minutes = 5 }),
                Format.Hours(new Duration { Hours = 3 }), Format.Hours(new Duration { Minutes = 40 }), Format.Hours(null)));
            // 3725 seconds is 1 h 2 min 5 s, written "1:02:05"; 125 is "2:05", with no hour part.
            Assert.Equal(("1:02:05", "2:05"), (Format.Clock(3725), Format.Clock(125)));
            // Rating keeps one decimal and drops a trailing zero, so 4.0 gives "4".
            Assert.Equal(("4.3", "4"), (Format.Rating(4.25), Format.Rating(4.0)));
            settings.Lang = "ar";
            // Arabic switches the currency and duration words but keeps western digits.
            Assert.Equal(("470 ج.م", "2 س 5 د"), (Format.Money(470, "EGP"), Format.Hours(new Duration { Hours = 2, Minutes = 5 })));
        }
        finally { settings.Lang = "ar"; }
    }

    [Fact]
    public async Task A_failed_answer_without_the_sites_error_json_is_described_from_its_status()
    {
        var site = new FakeSite();
        var app = site.App();

        // No route exists, so FakeSite answers 404 with HTML; without the site's error JSON, the
        // code is built from the status.
        var missing = await Assert.ThrowsAsync<ApiError>(() => app.Api.Course(99));
        // FakeSite throws for any other host, which becomes code "network" with status 0.
        var offline = await Assert.ThrowsAsync<ApiError>(() => new UI.AppModel("https://nowhere.test", site, false).Api.Courses());

        Assert.Equal(("http_404", 404, "المحتوى ده مش موجود."), (missing.Code, missing.Status, missing.Friendly));
        Assert.Equal(("network", 0), (offline.Code, offline.Status));
        Assert.Equal("حصلت مشكلة. جرّب تاني بعد شوية.", ApiError.Describe(new InvalidOperationException("x")));
        // Fields is empty, not null, when the site sent no field errors.
        Assert.Empty(missing.Fields);
    }
}
