namespace DrariDor.Data;

/// <summary>
/// Outcome of sign-up. Closed set.
/// </summary>
public abstract record SignUpOutcome {
    /// <summary>
    /// Only SignedIn carries a User. VerifyEmail carries only a message.
    /// </summary>
    protected SignUpOutcome() { }
    /// <summary>Has a session.</summary>
    public sealed record SignedIn(User User) : SignUpOutcome;
    /// <summary>Email verification required.</summary>
    public sealed record VerifyEmail(string Message) : SignUpOutcome;
}
