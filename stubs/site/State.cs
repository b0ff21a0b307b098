// Stands in for the learning centre's website: its state, kept in memory, and the rules over it.
using System.Security.Cryptography;
using System.Text.Json;
using DrariDor.Data;

namespace StandIn;

public sealed record Account(string Login, string Email, string Password, string First, string Last)
{
    public string Name => (First + " " + Last).Trim();
}

public sealed class AttemptRecord(int id, string login, int quizId, DateTime started, DateTime? deadline)
{
    public int Id => id;
    public string Login => login;
    public int QuizId => quizId;
    public DateTime Started => started;
    public DateTime? Deadline => deadline;
    public QuizResultBody? Result { get; set; }
}

/// <summary>Accounts, credentials, enrolments, progress, quiz attempts, nonces and certificates.</summary>
public sealed class State(Seed seed)
{
    readonly object gate = new();
    readonly Dictionary<string, Account> accounts = seed.Users.ToDictionary(u => u.Login,
        u => new Account(u.Login, u.Email, u.Password, u.First, u.Last), StringComparer.OrdinalIgnoreCase);
    /// <summary>Credential → login.</summary>
    readonly Dictionary<string, string> tokens = new();
    readonly HashSet<(string Login, int Id)> enrolled = new(), done = new(), completed = new();
    readonly List<AttemptRecord> attempts = new();
    /// <summary>Nonce → whether the verify page that issued it was Arabic.</summary>
    readonly Dictionary<string, bool> nonces = new();
    readonly List<(string Login, int Course, SeedCertificate Certificate)> issued = new();

    public Seed Seed => seed;

    static string Random() => Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();

    // ---- Accounts --------------------------------------------------------

    /// <summary>The credential that came with the request, if any.</summary>
    static string? Token(HttpRequest request) =>
        request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") ? header[7..].Trim() : null;

    /// <summary>The account whose credential came with the request, if any.</summary>
    public Account? Who(HttpRequest request)
    {
        lock (gate) return Token(request) is { } token && tokens.TryGetValue(token, out var login) ? accounts[login] : null;
    }

    public Account? Find(string login, string password)
    {
        lock (gate)
            return accounts.Values.FirstOrDefault(a => (a.Login.Equals(login, StringComparison.OrdinalIgnoreCase)
                || a.Email.Equals(login, StringComparison.OrdinalIgnoreCase)) && a.Password == password);
    }

    public string SignIn(Account account)
    {
        var token = Random();
        lock (gate) tokens[token] = account.Login;
        return token;
    }

    public void SignOut(HttpRequest request)
    {
        if (Token(request) is { } token) lock (gate) tokens.Remove(token);
    }

    /// <summary>Creates the account, or says what is wrong with each field.</summary>
    public Dictionary<string, string?> Register(Account account, bool acceptTerms, bool ar)
    {
        string T(string a, string e) => ar ? a : e;
        var bad = new Dictionary<string, string?>();
        if (account.First.Trim().Length == 0) bad["first_name"] = T("مطلوب", "Required");
        if (account.Last.Trim().Length == 0) bad["last_name"] = T("مطلوب", "Required");
        if (!System.Text.RegularExpressions.Regex.IsMatch(account.Login, "^[A-Za-z0-9._-]{3,30}$"))
            bad["user_login"] = T("من 3 إلى 30 حرف إنجليزي أو رقم أو . _ -", "3 to 30 Latin letters, digits, dots, dashes or underscores");
        if (!System.Text.RegularExpressions.Regex.IsMatch(account.Email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            bad["email"] = T("بريد غير صحيح", "Invalid email");
        if (account.Password.Length < 6) bad["password"] = T("6 حروف على الأقل", "At least 6 characters");
        if (!acceptTerms) bad["accept_terms"] = T("لازم توافق على الشروط", "Please accept the terms");
        lock (gate)
        {
            if (!bad.ContainsKey("user_login") && accounts.ContainsKey(account.Login))
                bad["user_login"] = T("اسم المستخدم ده مستخدم", "This username is taken");
            if (!bad.ContainsKey("email") && accounts.Values.Any(a => a.Email.Equals(account.Email, StringComparison.OrdinalIgnoreCase)))
                bad["email"] = T("فيه حساب بالبريد ده", "An account with this email exists");
            if (bad.Count == 0) accounts[account.Login] = account;
        }
        return bad;
    }

    // ---- Enrolment and progress ------------------------------------------

    public bool Enrolled(Account? who, int course) { lock (gate) return who is not null && enrolled.Contains((who.Login, course)); }

    public void Enroll(Account who, int course) { lock (gate) enrolled.Add((who.Login, course)); }

    public bool Done(Account? who, int item) { lock (gate) return who is not null && done.Contains((who.Login, item)); }

    public void MarkDone(Account who, int item) { lock (gate) done.Add((who.Login, item)); }

    public bool Completed(Account? who, int course) { lock (gate) return who is not null && completed.Contains((who.Login, course)); }

    /// <summary>The share of a course's lessons and quizzes done; a quiz is done once passed.</summary>
    public Progress Progress(Account? who, SeedCourse course)
    {
        var counted = course.Counted.ToList();
        var share = counted.Count == 0 ? 0 : Math.Round(100.0 * counted.Count(i => Done(who, i.Id)) / counted.Count, 1);
        return new Progress { Percent = share, IsCompleted = Completed(who, course.Id) };
    }

    /// <summary>Completes the course and issues its certificate.</summary>
    public SeedCertificate Complete(Account who, SeedCourse course)
    {
        lock (gate)
        {
            completed.Add((who.Login, course.Id));
            var had = issued.FirstOrDefault(c => c.Login == who.Login && c.Course == course.Id).Certificate;
            if (had is not null) return had;
            var number = $"NF-{DateTime.UtcNow.Year}-{seed.Certificates.Count + issued.Count + 1:0000}";
            var certificate = new SeedCertificate(number, who.Name, who.Name, course.Title[0],
                $"أتم {who.Name} دورة «{course.Title[0]}» بنجاح.");
            issued.Add((who.Login, course.Id, certificate));
            return certificate;
        }
    }

    public SeedCertificate? Certificate(Account who, int course)
    {
        lock (gate) return issued.FirstOrDefault(c => c.Login == who.Login && c.Course == course).Certificate;
    }

    public SeedCertificate? Certificate(string number)
    {
        lock (gate)
            return seed.Certificates.Concat(issued.Select(c => c.Certificate))
                .FirstOrDefault(c => c.Number.Equals(number.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    // ---- The verify page's nonce -----------------------------------------

    public string Nonce(bool ar)
    {
        // A nonce issued here stays in memory and is accepted until the process stops, whereas a
        // WordPress nonce lapses within a day.
        var nonce = Random()[..12];
        lock (gate) nonces[nonce] = ar;
        return nonce;
    }

    /// <summary>The language of the page that issued the nonce; null when it issued none such.</summary>
    public bool? NonceLanguage(string nonce) { lock (gate) return nonces.TryGetValue(nonce, out var ar) ? ar : null; }

    // ---- Quizzes ---------------------------------------------------------

    public List<AttemptRecord> Attempts(Account who, int quiz)
    {
        lock (gate) return attempts.Where(a => a.Login == who.Login && a.QuizId == quiz).ToList();
    }

    public AttemptRecord? Attempt(Account who, int id)
    {
        lock (gate) return attempts.FirstOrDefault(a => a.Id == id && a.Login == who.Login);
    }

    /// <summary>Resumes the open attempt, or starts one while the budget allows; null when it is spent.</summary>
    public AttemptRecord? Start(Account who, SeedItem item)
    {
        var quiz = item.Quiz!;
        lock (gate)
        {
            var mine = attempts.Where(a => a.Login == who.Login && a.QuizId == item.Id).ToList();
            if (mine.FirstOrDefault(a => a.Result is null) is { } open) return open;
            if (quiz.Attempts > 0 && mine.Count >= quiz.Attempts) return null;
            var now = DateTime.UtcNow;
            var attempt = new AttemptRecord(attempts.Count + 1, who.Login, item.Id, now,
                quiz.TimeLimit > 0 ? now.AddSeconds(quiz.TimeLimit) : null);
            attempts.Add(attempt);
            return attempt;
        }
    }

    /// <summary>Grades the answers against the seed's correct ones; a pass marks the quiz done.</summary>
    public QuizResultBody Grade(Account who, AttemptRecord attempt, SeedItem item, Dictionary<string, JsonElement> answers)
    {
        var quiz = item.Quiz!;
        double earned = 0, total = 0;
        var review = new List<ReviewItem>();
        foreach (var q in quiz.Questions)
        {
            total += q.Mark;
            var answered = answers.TryGetValue(q.Id.ToString(), out var given) && given.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined);
            var correctIds = (q.Answers ?? []).Where(a => a.Correct).Select(a => a.Id).ToList();
            var right = answered && q.Type switch
            {
                "single_choice" or "true_false" => given.ValueKind == JsonValueKind.Number && correctIds.Contains(given.GetInt32()),
                "multiple_choice" => given.ValueKind == JsonValueKind.Array
                    && given.EnumerateArray().Select(e => e.GetInt32()).ToHashSet().SetEquals(correctIds),
                "fill_in_the_blank" => given.ValueKind == JsonValueKind.Array && q.Accepted is { } blanks
                    && given.GetArrayLength() == blanks.Count
                    && given.EnumerateArray().Select((e, i) => blanks[i].Any(ok => Same(ok, e.GetString()))).All(x => x),
                _ => given.ValueKind == JsonValueKind.String && (q.Accepted?.FirstOrDefault() ?? []).Any(ok => Same(ok, given.GetString())),
            };
            if (right) earned += q.Mark;
            review.Add(new ReviewItem
            {
                QuestionId = q.Id, Answered = answered, IsCorrect = right,
                CorrectAnswerIds = correctIds.Count > 0 ? correctIds : null,
            });
        }
        var percent = total == 0 ? 0 : Math.Round(100 * earned / total, 1);
        var result = new QuizResultBody
        {
            Id = attempt.Id, Status = "finished", EarnedMarks = earned, TotalMarks = total, Percent = percent,
            Passed = percent >= quiz.Passing, PassingGrade = quiz.Passing, Review = review,
        };
        lock (gate) attempt.Result = result;
        if (result.Passed == true) MarkDone(who, item.Id);
        return result;
    }

    static bool Same(string expected, string? given) =>
        string.Equals(expected.Trim(), given?.Trim(), StringComparison.OrdinalIgnoreCase);
}
