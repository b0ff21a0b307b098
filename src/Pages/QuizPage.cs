using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DrariDor.Data;
using DrariDor.UI;
using static DrariDor.UI.Ui;

namespace DrariDor.Pages;

/// <summary>A quiz: what it asks and the attempts so far, then an attempt, then its result.</summary>
public sealed class QuizPage : PageView
{
    readonly int id;
    readonly LoadView<QuizInfo> view;
    string title = "";
    /// <summary>The open attempt's countdown; null when the attempt is untimed or over.</summary>
    DispatcherTimer? clock;

    public QuizPage(int id)
    {
        this.id = id;
        // The builder runs once the quiz arrives; it sets the page title first and then raises
        // ChromeChanged, so the header picks up the quiz's own name.
        view = new LoadView<QuizInfo>(() => M.Api.Quiz(id), (quiz, _) =>
        {
            title = quiz.Title;
            ChromeChanged();
            // A quiz the app doesn't draw is taken on the site's own page, signed in.
            return quiz.DrawnInApp ? Overview(quiz) : new WebPage(quiz.Link, quiz.Title, signedIn: true);
        });
        Content = view;
    }

    /// <summary>
    /// Until the quiz has loaded, title is empty and the generic caption is shown.
    /// </summary>
    public override string Title => title.Length > 0 ? title : L.T("الاختبار", "Quiz");
    public override Task Ready => view.Ready;

    /// <summary>The countdown pauses while another page covers this one; the site keeps the time.</summary>
    public override void OnHidden() => clock?.Stop();
    /// <summary>
    /// This restarts only a countdown still held in clock. Submit clears the field first, so a
    /// submitted attempt is never ticked again.
    /// </summary>
    public override void OnShown() => clock?.Start();

    /// <summary>
    /// Every view of this page is built through here, so Scroller always refers to the view on
    /// screen.
    /// </summary>
    UIElement Page(params UIElement?[] parts) => Scroller = Scroll(Contain(V(18, parts), 860).M(0, 32, 0, 64));

    UIElement Overview(QuizInfo quiz)
    {
        // The variable is declared before the button exists so that the click handler can refer to
        // the same button it belongs to.
        Button? start = null;
        start = Primary(quiz.OpenAttemptId is null ? L.T("ابدأ الاختبار", "Start the quiz") : L.T("كمّل المحاولة", "Resume the attempt"),
            () => Start(start!), Ic.Next, false);
        // When no attempt can be started, the button stays visible but disabled. The muted line
        // above it gives the reason.
        start.IsEnabled = quiz.CanStart;
        start.HorizontalAlignment = HorizontalAlignment.Left;
        return Page(
            HeadText(quiz.Title, 30),
            string.IsNullOrWhiteSpace(quiz.DescriptionHtml) ? null : HtmlView.Build(quiz.DescriptionHtml!, url => R.Site(url, quiz.Title)),
            Card(V(12,
                VerifyPage.Row(L.T("عدد الأسئلة", "Questions"), $"{quiz.QuestionsCount}"),
                VerifyPage.Row(L.T("الوقت", "Time limit"), quiz.TimeLimitSeconds > 0 ? Format.Clock(quiz.TimeLimitSeconds) : L.T("مفتوح", "None")),
                VerifyPage.Row(L.T("درجة النجاح", "Passing grade"), Format.Number(quiz.PassingGrade) + "%"),
                VerifyPage.Row(L.T("المحاولات المستخدمة", "Attempts used"),
                    quiz.AttemptsAllowed > 0 ? $"{quiz.AttemptsUsed} / {quiz.AttemptsAllowed}" : $"{quiz.AttemptsUsed}"),
                VerifyPage.Row(L.T("المحاولات المتبقية", "Attempts left"), quiz.AttemptsLeft is { } left ? $"{left}" : L.T("مفتوحة", "Unlimited"))), 24),
            quiz.Attempts.Count == 0 ? null : HeadText(L.T("محاولاتك", "Your attempts"), 19),
            quiz.Attempts.Count == 0 ? null : V(10, quiz.Attempts.Select(Past).ToArray()),
            quiz.CanStart ? null : Text(L.T("خلصت محاولاتك في الاختبار ده.", "You have no attempts left on this quiz."), 15, "Muted"),
            start);
    }

    static UIElement Past(AttemptSummary a) => Card(Spread(
        V(4, Ltr(Text(a.StartedAt, 13, "Muted")),
            Ltr(HeadText($"{Format.Number(a.Percent)}% · {Format.Number(a.EarnedMarks)} / {Format.Number(a.TotalMarks)}", 17))),
        a.Passed is { } passed
            ? Pill(passed ? L.T("ناجح", "Passed") : L.T("لم ينجح", "Not passed"), passed ? PillTone.Turq : PillTone.Sale)
            : Pill(L.T("مفتوحة", "Open"), PillTone.Plain)), 16);

    /// <summary>
    /// This method is async void, so every failure has to be caught here. On success, Content is
    /// replaced, so the button is only re-enabled after a failure.
    /// </summary>
    async void Start(Button button)
    {
        button.IsEnabled = false;
        try { Content = Take(await M.Api.StartAttempt(id)); }
        catch (Exception e) { button.IsEnabled = true; Alert(ApiError.Describe(e)); }
    }

    /// <summary>The attempt: each question drawn by its type, the countdown and the submit button.</summary>
    UIElement Take(Attempt attempt)
    {
        // The entries keep the order of attempt.Questions. Submit and Result rely on that order,
        // numbering questions by position plus one, as the cards do.
        var questions = new List<(Question Question, Func<QuizAnswer?> Read)>();
        var cards = new List<UIElement>();
        int count = attempt.Questions.Count;
        foreach (var (q, i) in attempt.Questions.Select((q, i) => (q, i + 1)))
        {
            var (input, read) = Input(q);
            questions.Add((q, read));
            // The marks are shown only when the question carries a Mark. Otherwise nothing is
            // added to the caption.
            var marks = q.Mark is { } mark ? " · " + L.T($"{Format.Number(mark)} درجة", $"{Format.Number(mark)} marks") : "";
            cards.Add(Card(V(12,
                Text(L.T($"سؤال {i} من {count}", $"Question {i} of {count}") + marks + (q.Required == true ? " · " + L.T("مطلوب", "required") : ""), 13, "Muted"),
                HeadText(q.Title, 19),
                string.IsNullOrWhiteSpace(q.DescriptionHtml) ? null : HtmlView.Build(q.DescriptionHtml!, url => R.Site(url, title)),
                input), 24));
        }

        Button? submit = null;
        submit = Primary(L.T("سلّم الإجابات", "Submit answers"), () => Submit(attempt, questions, submit!, false), Ic.Check, false);
        submit.HorizontalAlignment = HorizontalAlignment.Left;

        var countdown = Ltr(HeadText("", 18, "CyanText", wrap: false));
        // Any countdown from an earlier call is stopped before being replaced, so two timers can't
        // both reach zero and submit the same page.
        clock?.Stop();
        clock = null;
        if (attempt.RemainingSeconds is int seconds)
        {
            // The end time is fixed once and each tick measures against the wall clock, so a
            // paused or late tick never drifts. For example, with RemainingSeconds 90, a tick
            // after 89.2 s shows Ceiling(0.8) = 1 and not 0.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            void Tick()
            {
                // Max holds the value at zero once the end has passed, which can happen after the
                // page was hidden for a while.
                var left = Math.Max(0, (int)Math.Ceiling((end - DateTime.UtcNow).TotalSeconds));
                countdown.Text = Format.Clock(left);
                // Time's up: what is answered goes in as it stands.
                if (left == 0) Submit(attempt, questions, submit, true);
            }
            clock.Tick += (_, _) => Tick();
            clock.Start();
            // The first tick runs at once. It fills the empty countdown text and submits straight
            // away when RemainingSeconds is zero or below.
            Tick();
        }

        return Page(
            HeadText(title, 28),
            attempt.RemainingSeconds is null ? null : H(8, Glyph(Ic.Timer, 18, "CyanText"), Text(L.T("الوقت المتبقي", "Time left"), 15, "Muted"), countdown),
            V(16, cards.ToArray()),
            submit);
    }

    /// <summary>The question's input, and how to read its answer: null while there is none.</summary>
    static (UIElement Input, Func<QuizAnswer?> Read) Input(Question q)
    {
        switch (q.Type)
        {
            // Radio buttons are grouped by question id, so choices in different cards never clear
            // each other. The reader returns null while no option is checked.
            case "single_choice" or "true_false":
            {
                var options = q.Answers.Select(a => (a.Id, Box: new RadioButton { Content = Option(a), GroupName = "question-" + q.Id })).ToList();
                return (V(10, options.Select(o => (UIElement)o.Box).ToArray()),
                    () => options.Where(o => o.Box.IsChecked == true).Select(o => (QuizAnswer?)new QuizAnswer.Choice(o.Id)).FirstOrDefault());
            }
            case "multiple_choice":
            {
                // The reader never returns null here, even with nothing ticked. Whether an empty
                // list counts as answered is left to IsAnswered in Submit.
                var options = q.Answers.Select(a => (a.Id, Box: new CheckBox { Content = Option(a) })).ToList();
                return (V(10, options.Select(o => (UIElement)o.Box).ToArray()),
                    () => new QuizAnswer.Choices(options.Where(o => o.Box.IsChecked == true).Select(o => o.Id).ToList()));
            }
            case "fill_in_the_blank":
            {
                // There is always at least one blank: a null or non-positive Blanks gives one box,
                // and Blanks 3 gives three.
                var blanks = Enumerable.Range(1, Math.Max(1, q.Blanks ?? 1)).Select(_ => new TextBox { MinHeight = 44 }).ToList();
                return (V(10,
                        string.IsNullOrWhiteSpace(q.BlankText) ? null : Text(q.BlankText!, 17, "TextSoft"),
                        V(8, blanks.Select((b, i) => Forms.Field(b, L.T($"الفراغ {i + 1}", $"Blank {i + 1}"))).ToArray())),
                    () => new QuizAnswer.BlankList(blanks.Select(b => b.Text.Trim()).ToList()));
            }
            // Any other type, including one not listed here, is answered as free text.
            default:
            {
                var box = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 96 };
                return (Forms.Field(box, L.T("اكتب إجابتك", "Write your answer")), () => new QuizAnswer.Text(box.Text.Trim()));
            }
        }
    }

    static UIElement Option(AnswerOption a) => string.IsNullOrEmpty(a.Image)
        ? Text(a.Title, 16, "TextSoft")
        : V(6, Text(a.Title, 16, "TextSoft"), new RemoteImage(a.Image, System.Windows.Media.Stretch.Uniform, 8) { Width = 220, Height = 130 });

    async void Submit(Attempt attempt, List<(Question Question, Func<QuizAnswer?> Read)> questions, Button submit, bool timeUp)
    {
        // The answers are read once, so the same snapshot is checked, sent and reviewed.
        var given = questions.Select(q => (q.Question, Answer: q.Read())).ToList();
        var missing = given.Select((g, i) => (g, Number: i + 1))
            .Where(x => x.g.Question.Required == true && x.g.Answer?.IsAnswered != true).Select(x => x.Number).ToList();
        // When time runs out, the required check is skipped so the attempt still goes in.
        if (!timeUp && missing.Count > 0)
        {
            Alert(L.T("جاوب على الأسئلة المطلوبة الأول: ", "Please answer the required questions first: ") + string.Join(", ", missing));
            return;
        }
        // Taken off the page first, so the session's change can't start it again.
        var timer = clock;
        clock = null;
        timer?.Stop();
        submit.IsEnabled = false;
        try
        {
            // Only answered questions are sent, keyed by question id.
            var result = await M.Api.Submit(attempt.Id,
                given.Where(g => g.Answer?.IsAnswered == true).ToDictionary(g => g.Question.Id, g => g.Answer!));
            // Asked again for the attempts left, so another attempt is offered only while allowed.
            QuizInfo? quiz = null;
            // If this refresh fails, quiz stays null and the result page simply offers no new
            // attempt.
            try { quiz = await M.Api.Quiz(id); } catch (ApiError) { }
            Content = Result(quiz, given, result.Result);
        }
        catch (Exception e)
        {
            submit.IsEnabled = true;
            // After a time-up, the countdown is not restored. Otherwise its zero tick would call
            // Submit again every second.
            if (!timeUp) { clock = timer; timer?.Start(); }
            Alert(ApiError.Describe(e));
        }
    }

    UIElement Result(QuizInfo? quiz, List<(Question Question, QuizAnswer? Answer)> given, QuizResultBody result)
    {
        // The server's verdict wins when given. Otherwise Percent is compared with PassingGrade,
        // so 60 against 60 counts as passed.
        var passed = result.Passed ?? result.Percent >= result.PassingGrade;
        Button? again = null;
        if (quiz?.CanStart == true)
            again = Primary(L.T("محاولة جديدة", "Try again"), () => Start(again!), Ic.Refresh, false);
        var (earned, total, grade) = (Format.Number(result.EarnedMarks), Format.Number(result.TotalMarks), Format.Number(result.PassingGrade));
        return Page(
            Box(V(10,
                    H(10, Glyph(passed ? Ic.Completed : Ic.Cancel, 24, passed ? "TurqText" : "Sale"),
                        HeadText(passed ? L.T("نجحت في الاختبار", "You passed") : L.T("موصلتش لدرجة النجاح المرة دي", "Not passed this time"), 24, passed ? "TurqText" : "Sale")),
                    Ltr(HeadText(Format.Number(result.Percent) + "%", 44, "Text", FontWeights.ExtraBold, false)),
                    Text(L.T($"{earned} من {total} درجة · درجة النجاح {grade}%", $"{earned} of {total} marks · passing grade {grade}%"), 16, "TextSoft")),
                passed ? "TurqSoft" : "Card", passed ? "TurqBorder" : "Sale", Theme.RadiusLg, new Thickness(28)),
            HeadText(L.T("مراجعة الإجابات", "Your answers"), 19),
            V(12, given.Select((g, i) => Review(g.Question, g.Answer, i + 1, result.Review.FirstOrDefault(r => r.QuestionId == g.Question.Id))).ToArray()),
            H(12, again, Ghost(L.T("رجوع", "Back"), R.Back, Ic.Prev)));
    }

    /// <summary>One question after grading: the verdict, the correct options and the ones chosen.</summary>
    static UIElement Review(Question q, QuizAnswer? answer, int number, ReviewItem? review)
    {
        // Only choice answers mark options as chosen. Written answers are shown as text below the
        // options instead.
        int[] chosen = answer switch { QuizAnswer.Choice c => [c.Id], QuizAnswer.Choices c => c.Ids.ToArray(), _ => [] };
        var correct = review?.CorrectAnswerIds ?? [];
        var (glyph, brush, verdict) = review?.IsCorrect switch
        {
            true => (Ic.Completed, "TurqText", L.T("إجابة صحيحة", "Correct")),
            false => (Ic.Cancel, "Sale", L.T("إجابة خاطئة", "Wrong")),
            _ => (Ic.Info, "Muted", review?.Answered == false ? L.T("لم تُجب", "Not answered") : L.T("تحت المراجعة", "Awaiting review")),
        };
        var written = answer switch { QuizAnswer.Text t => t.Value, QuizAnswer.BlankList b => string.Join(" · ", b.Values), _ => "" };
        return Card(V(10,
            Spread(Text(L.T($"سؤال {number}", $"Question {number}"), 13, "Muted"), H(6, Glyph(glyph, 14, brush), HeadText(verdict, 14, brush, wrap: false))),
            HeadText(q.Title, 17),
            V(6, q.Answers.Select(a => (UIElement)H(10,
                Glyph(correct.Contains(a.Id) ? Ic.Check : chosen.Contains(a.Id) ? Ic.Cancel : "\uE91F", 13,
                    correct.Contains(a.Id) ? "TurqText" : chosen.Contains(a.Id) ? "Sale" : "Muted"),
                Text(a.Title + (chosen.Contains(a.Id) ? " · " + L.T("إجابتك", "your answer") : ""), 15,
                    correct.Contains(a.Id) ? "TurqText" : chosen.Contains(a.Id) ? "Sale" : "TextSoft"))).ToArray()),
            written.Length > 0 ? Text(L.T("إجابتك: ", "Your answer: ") + written, 15, "TextSoft") : null), 20);
    }
}
