// Stands in for the learning centre's website: the seed data it serves, read from seed.json.
using System.Text.Json;
using System.Text.Json.Serialization;
using DrariDor.Data;

namespace StandIn;

/// <summary>A text in both languages, Arabic first.</summary>
public sealed class Two : List<string>
{
    public string In(bool ar) => ar ? this[0] : this[1];
}

public sealed record Heading(Two Eyebrow, Two Plain, Two Accent, Two Intro);
public sealed record SeedStat(int Value, string Suffix, Two Label);
public sealed record SeedFeature(Two Title, Two Text, string Image);
public sealed record SeedLibraryDoor(Two Title, Two Text, Two Button);

public sealed record SeedHome(
    List<List<string>> Title, Two Badge, Two Sub, List<Two> Pills, List<string> Slides, List<SeedStat> Stats,
    Heading Courses, List<int> Featured, Heading Tracks, Heading Features, List<SeedFeature> FeatureItems,
    Two Album, SeedLibraryDoor Library, Heading Team, Heading Voices, Heading Cta);

public sealed record SeedCategory(int Id, Two Name, Two Blurb, string Image);

public sealed record SeedAnswer(int Id, string Title, bool Correct);

public sealed record SeedQuestion(int Id, string Type, string Title, double Mark, bool Required,
    List<SeedAnswer>? Answers, string? BlankText, List<List<string>>? Accepted);

public sealed record SeedQuiz(string Description, int TimeLimit, int Attempts, double Passing, List<SeedQuestion> Questions);

public sealed record SeedFile(string Title, string File, string Size);

public sealed record SeedItem(int Id, string Type, string Slug, string Title, int Seconds, bool Preview, bool Video,
    string? Content, List<SeedFile>? Attachments, SeedQuiz? Quiz);

public sealed record SeedTopic(int Id, string Title, List<SeedItem> Items);

public sealed record SeedCourse(int Id, string Slug, List<int> Categories, bool Free, double? Price, double? Regular,
    int Hours, int Minutes, int Students, List<int> Instructors, Two Title, Two Excerpt, List<string> Keywords,
    string? Content, List<string>? Benefits, List<string>? Requirements, List<string>? Audience, List<SeedTopic> Topics,
    List<Announcement>? Announcements, List<CourseReview>? Reviews)
{
    /// <summary>Curriculum order.</summary>
    [JsonIgnore] public IEnumerable<SeedItem> Items => Topics.SelectMany(t => t.Items);
    /// <summary>What counts towards progress: the lessons and quizzes.</summary>
    [JsonIgnore] public IEnumerable<SeedItem> Counted => Items.Where(i => i.Type is "lesson" or "quiz");
}

public sealed record SeedPerson(Two Name, Two Role, string Photo);
public sealed record SeedTestimonial(int Stars, Two Text, Two Name, Two Role, Two Course);
public sealed record SeedPhoto(string Image, Two Caption);
public sealed record SeedBook(Two Title, Two Meta, string Cover, string File, bool Featured);
public sealed record SeedPost(int Id, string Slug, string Date, string Title, string Excerpt, string Content, string? Image);
public sealed record SeedCertificate(string Number, string NameAr, string NameEn, string Specialization, string Statement);
public sealed record SeedPage(Two Title, Two Body);
public sealed record SeedUser(string Login, string Email, string Password, string First, string Last);
public sealed record SeedTopicAnswer(string Intent, Two Label, List<string> Keywords, Two Text, List<string> Pages, List<string> Follow);

public sealed record Seed(
    Two Name, SeedHome Home, List<SeedCategory> Categories, List<SeedCourse> Courses, List<SeedPerson> Instructors,
    List<SeedTestimonial> Testimonials, List<SeedPhoto> Gallery, List<SeedBook> Books, List<SeedPost> Posts,
    List<SeedCertificate> Certificates, Dictionary<string, SeedPage> Pages, List<SeedUser> Users, List<SeedTopicAnswer> Chat)
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public static Seed Load(string path) => JsonSerializer.Deserialize<Seed>(File.ReadAllBytes(path), Json)!;

    public SeedCourse? Course(int id) => Courses.FirstOrDefault(c => c.Id == id);

    /// <summary>The course an item belongs to, with the item.</summary>
    public (SeedCourse Course, SeedItem Item)? Item(int id) =>
        Courses.SelectMany(c => c.Items.Select(i => (c, i))).Where(x => x.i.Id == id).Select(x => ((SeedCourse, SeedItem)?)x).FirstOrDefault();
}
