using System.Text.Json.Serialization;

namespace DrariDor.Data;

/// <summary>A curriculum section (heading) containing items.</summary>
public sealed class Topic {
    public int Id { get; init; }
    public string Title { get; init; } = "";
    public string? Summary { get; init; }
    /// <summary>
    /// Course.Items flattens topics in list order and then items in list order, so this order is
    /// the curriculum order.
    /// </summary>
    public List<CurriculumItem> Items { get; init; } = new();
}

/// <summary>A person card (instructor, group, management).</summary>
public sealed class Person {
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string? Title { get; init; }
    public string? Avatar { get; init; }
}

/// <summary>An admin announcement attached to an active course.</summary>
public sealed class Announcement {
    public int Id { get; init; }
    public string Title { get; init; } = "";
    public string? Date { get; init; }
    public string Text { get; init; } = "";
}

/// <summary>A public course review.</summary>
public sealed class CourseReview {
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public double Rating { get; init; }
    public string Text { get; init; } = "";
}

/// <summary>A learning course.</summary>
public sealed class Course {
    public int Id { get; init; }
    public string Title { get; init; } = "";
    /// <summary>Permalink.</summary>
    public string Link { get; init; } = "";
    public string? Excerpt { get; init; }
    public string? Image { get; init; }
    public List<Category>? Categories { get; init; }
    public Duration? Duration { get; init; }
    public int? TopicsCount { get; init; }
    public Counts? Counts { get; init; }
    public int? StudentsCount { get; init; }
    public Rating? Rating { get; init; }
    public Price? Price { get; init; }
    /// <summary>
    /// Null is read as not enrolled by Enrolled, so a missing flag never unlocks enrolled-only
    /// views.
    /// </summary>
    public bool? IsEnrolled { get; init; }
    /// <summary>Learner's overall course completion.</summary>
    public Progress? Progress { get; init; }
    /// <summary>Full course description.</summary>
    public string? ContentHtml { get; init; }
    public List<string>? Benefits { get; init; }
    public List<string>? Requirements { get; init; }
    public List<string>? Audience { get; init; }
    /// <summary>Intro video.</summary>
    public Video? IntroVideo { get; init; }
    public List<Person>? Instructors { get; init; }
    /// <summary>
    /// Items treats a null curriculum as empty. NextItem picks the first unlocked item not done,
    /// then falls back to the first unlocked item, and is null when every item is locked or there
    /// are none.
    /// </summary>
    public List<Topic>? Curriculum { get; init; }
    public bool? CanComplete { get; init; }
    public string? CertificateUrl { get; init; }
    public List<Announcement>? Announcements { get; init; }
    public List<CourseReview>? Reviews { get; init; }

    /// <summary>Convenience over the nullable <see cref="IsEnrolled"/>.</summary>
    [JsonIgnore] public bool Enrolled => IsEnrolled ?? false;
    /// <summary>
    /// Absent Counts reads as zero lessons and quizzes rather than null.
    /// </summary>
    [JsonIgnore] public int Lessons => Counts?.Lessons ?? 0;
    [JsonIgnore] public int Quizzes => Counts?.Quizzes ?? 0;
    /// <summary>
    /// Category is the first entry, and null when Categories is null or empty.
    /// </summary>
    [JsonIgnore] public Category? Category => Categories?.FirstOrDefault();
    /// <summary>A course's lesson/quiz items in curriculum order.</summary>
    [JsonIgnore] public IEnumerable<CurriculumItem> Items =>
        (Curriculum ?? new()).SelectMany(t => t.Items);
    /// <summary>Next lesson: first unlocked and not done, else first unlocked.</summary>
    [JsonIgnore] public CurriculumItem? NextItem =>
        Items.FirstOrDefault(i => !i.Locked && !i.Done) ?? Items.FirstOrDefault(i => !i.Locked);
}

/// <summary>Reference to a sequence member — previous/next <i>and</i> an active quiz attempt's source item.</summary>
public sealed class ItemRef {
    public int Id { get; init; }
    public string Type { get; init; } = "";
    public string Title { get; init; } = "";
    public string Link { get; init; } = "";
}

/// <summary>One lesson attachment (LMS media grid entry).</summary>
public sealed class Attachment {
    public string Title { get; init; } = "";
    public string Url { get; init; } = "";
    public string? Size { get; init; }
    public string? Ext { get; init; }
}

/// <summary>A full lesson.</summary>
public sealed class Lesson {
    public int Id { get; init; }
    public int CourseId { get; init; }
    public string Title { get; init; } = "";
    /// <summary>Permalink.</summary>
    public string Link { get; init; } = "";
    /// <summary>Full lesson body.</summary>
    public string? ContentHtml { get; init; }
    public Video? Video { get; init; }
    public List<Attachment>? Attachments { get; init; }
    public bool? IsCompleted { get; init; }
    public ItemRef? Previous { get; init; }
    public ItemRef? Next { get; init; }
}

/// <summary>One quiz attempt as it appears in <see cref="QuizInfo.Attempts"/>.</summary>
public sealed class AttemptSummary {
    public int Id { get; init; }
    public string StartedAt { get; init; } = "";
    public string Status { get; init; } = "";
    public double EarnedMarks { get; init; }
    public double TotalMarks { get; init; }
    public double Percent { get; init; }
    public bool? Passed { get; init; }
}

/// <summary>A quiz.</summary>
public sealed class QuizInfo {
    public int Id { get; init; }
    public string Title { get; init; } = "";
    /// <summary>Permalink.</summary>
    public string Link { get; init; } = "";
    public int CourseId { get; init; }
    public string? DescriptionHtml { get; init; }
    public int TimeLimitSeconds { get; init; }
    public int AttemptsAllowed { get; init; }   // 0 = unlimited
    /// <summary>
    /// AttemptsLeft is clamped at zero: 3 allowed with 5 used gives 0, not -2. When AttemptsAllowed
    /// is 0 it is null. CanStart is false only when it is exactly 0 and no attempt is open, so an
    /// open attempt can still be resumed after the budget runs out.
    /// </summary>
    public int AttemptsUsed { get; init; }
    public double PassingGrade { get; init; }
    public int QuestionsCount { get; init; }
    public string? FeedbackMode { get; init; }
    /// <summary>
    /// Defaults to an empty list when the property is absent from JSON.
    /// </summary>
    public List<AttemptSummary> Attempts { get; init; } = new();
    /// <summary>Open attempt id to resume.</summary>
    public int? OpenAttemptId { get; init; }
    /// <summary>
    /// DrawnInApp treats null as true, so only an explicit false sends the quiz elsewhere.
    /// </summary>
    public bool? Native { get; init; }

    /// <summary>remaining = allowed - used; null = unlimited.</summary>
    [JsonIgnore] public int? AttemptsLeft =>
        AttemptsAllowed > 0 ? Math.Max(0, AttemptsAllowed - AttemptsUsed) : null;
    /// <summary>Resume an open attempt, or start a new one within the attempt budget.</summary>
    [JsonIgnore] public bool CanStart => OpenAttemptId != null || AttemptsLeft != 0;
    /// <summary>Absent means drawn.</summary>
    [JsonIgnore] public bool DrawnInApp => Native ?? true;
}

/// <summary>A quiz answer option.</summary>
public sealed class AnswerOption {
    public int Id { get; init; }
    public string Title { get; init; } = "";
    public string? Image { get; init; }
}

/// <summary>A quiz question.</summary>
public sealed class Question {
    public int Id { get; init; }
    public string Type { get; init; } = "";
    public string Title { get; init; } = "";
    public string? DescriptionHtml { get; init; }
    public double? Mark { get; init; }
    public List<AnswerOption> Answers { get; init; } = new();
    public bool? Required { get; init; }
    /// <summary>Fill-the-blank prompt.</summary>
    public string? BlankText { get; init; }
    public int? Blanks { get; init; }
}

/// <summary>A quiz attempt with its questions.</summary>
public sealed class Attempt {
    public int Id { get; init; }
    public int QuizId { get; init; }
    public int TimeLimitSeconds { get; init; }
    /// <summary>Countdown; null = untimed.</summary>
    public int? RemainingSeconds { get; init; }
    public List<Question> Questions { get; init; } = new();
}

/// <summary>Per-question feedback on a finished attempt.</summary>
public sealed class ReviewItem {
    public int QuestionId { get; init; }
    public bool Answered { get; init; }
    public bool? IsCorrect { get; init; }
    public List<int>? CorrectAnswerIds { get; init; }
}

/// <summary>A finished quiz attempt's result.</summary>
public sealed class QuizResultBody {
    public int Id { get; init; }
    public string Status { get; init; } = "";
    public double EarnedMarks { get; init; }
    public double TotalMarks { get; init; }
    public double Percent { get; init; }
    public bool? Passed { get; init; }
    public double PassingGrade { get; init; }
    /// <summary>
    /// One entry per question, matched by QuestionId rather than by position.
    /// </summary>
    public List<ReviewItem> Review { get; init; } = new();
}

/// <summary>The submit response envelope — the attempt result plus refreshed progress.</summary>
public sealed class QuizResult {
    /// <summary>
    /// Defaults to an empty body when the property is absent from JSON, with zero marks and no
    /// review items.
    /// </summary>
    public QuizResultBody Result { get; init; } = new();
    public Progress? Progress { get; init; }
}

/// <summary>A course category (track), with the number of courses the site counts in it.</summary>
public sealed class Category {
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public int? Count { get; init; }
}

/// <summary>A course's running time.</summary>
public sealed class Duration {
    public int Hours { get; init; }
    public int Minutes { get; init; }
}

/// <summary>How many lessons and quizzes a course holds.</summary>
public sealed class Counts {
    public int Lessons { get; init; }
    public int Quizzes { get; init; }
}

/// <summary>A course's average review and the number of reviews.</summary>
public sealed class Rating {
    public double Average { get; init; }
    public int Count { get; init; }
}

/// <summary>
/// What a course costs. Amount is the price to pay and Regular the price before a discount;
/// BuyUrl leads to the site's checkout.
/// </summary>
public sealed class Price {
    public bool Free { get; init; }
    public double? Amount { get; init; }
    public double? Regular { get; init; }
    public int? DiscountPercent { get; init; }
    public double? Saving { get; init; }
    public string Currency { get; init; } = "EGP";
    public string? BuyUrl { get; init; }
}

/// <summary>A learner's completion of a course.</summary>
public sealed class Progress {
    public double Percent { get; init; }
    public bool IsCompleted { get; init; }
}

/// <summary>A video: "youtube", "vimeo" or "file" by Url, or "embed" by Html.</summary>
public sealed class Video {
    public string Kind { get; init; } = "";
    public string? Url { get; init; }
    public string? Html { get; init; }
    public string? Poster { get; init; }
}

/// <summary>One item of a course's curriculum: "lesson", "quiz", "assignment", "live"…</summary>
public sealed class CurriculumItem {
    public int Id { get; init; }
    public string Type { get; init; } = "";
    public string Title { get; init; } = "";
    /// <summary>Permalink.</summary>
    public string Link { get; init; } = "";
    public bool Locked { get; init; }
    public bool Done { get; init; }
    public int? DurationSeconds { get; init; }
    public bool? IsPreview { get; init; }
}
