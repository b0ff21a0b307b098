namespace DrariDor.Data;

/// <summary>
/// One answer submitted for a quiz question. Closed set of answer shapes.
/// </summary>
public abstract record QuizAnswer {
    /// <summary>
    /// Json and IsAnswered handle only the four nested shapes, and any other subtype falls to their
    /// default arms. A Choice always counts as answered. A BlankList counts as answered when at
    /// least one blank is non-blank.
    /// </summary>
    protected QuizAnswer() { }
    /// <summary>Single-choice: one answer id.</summary>
    public sealed record Choice(int Id) : QuizAnswer;
    /// <summary>Multi-choice: every selected answer id.</summary>
    public sealed record Choices(IReadOnlyList<int> Ids) : QuizAnswer;
    /// <summary>Free-answer: the response text.</summary>
    public sealed record Text(string Value) : QuizAnswer;
    /// <summary>Fill-the-blank: one value per blank, in order.</summary>
    public sealed record BlankList(IReadOnlyList<string> Values) : QuizAnswer;

    /// <summary>The answer value — an int for <see cref="Choice"/>, a list of
    /// ints for <see cref="Choices"/>, a string for <see cref="Text"/>, a list
    /// of strings for <see cref="BlankList"/>.</summary>
    public object Json => this switch {
        Choice c => c.Id,
        Choices c => c.Ids,
        Text t => t.Value,
        BlankList b => b.Values,
        _ => ""
    };

    /// <summary>True when this answer carries a selection or values.</summary>
    public bool IsAnswered => this switch {
        Choice => true,
        Choices c => c.Ids.Count > 0,
        Text t => !string.IsNullOrWhiteSpace(t.Value),
        BlankList b => b.Values.Any(v => !string.IsNullOrWhiteSpace(v)),
        _ => false
    };
}
