using System.Collections.Generic;

namespace DrariDor.Data;

// Abstract base for every section on the home page. Each kind of section is a sealed nested
// record, so consumers can pattern-match on the exact section type.
public abstract record HomeSection
{
    /// <summary>
    /// Record equality compares the Pills and Images lists by reference, so two heroes with equal
    /// contents in separate lists are unequal, and a with-expression shares the same list
    /// instances.
    /// </summary>
    public sealed record Hero(
        string Title,
        string Badge,
        string Sub,
        SiteLink Primary,
        SiteLink Secondary,
        IReadOnlyList<string> Pills,
        IReadOnlyList<string> Images,
        string Emblem) : HomeSection;

    public sealed record Stats(IReadOnlyList<Stat> Items) : HomeSection;

    public sealed record Courses(Heading Heading, SiteLink More, IReadOnlyList<string> Links) : HomeSection;

    public sealed record Tracks(Heading Heading, IReadOnlyList<Track> Items) : HomeSection;

    public sealed record Features(Heading Heading, IReadOnlyList<Feature> Items) : HomeSection;

    /// <summary>
    /// Album and Library take a plain title string rather than a Heading.
    /// </summary>
    public sealed record Album(string Title, SiteLink More, IReadOnlyList<GalleryPhoto> Photos) : HomeSection;

    public sealed record Library(string Title, string Text, SiteLink Button) : HomeSection;

    public sealed record Instructors(Heading Heading, SiteLink More, IReadOnlyList<StaffMember> People) : HomeSection;

    public sealed record Testimonials(Heading Heading, IReadOnlyList<Testimonial> Items) : HomeSection;

    public sealed record Cta(Heading Heading, SiteLink Primary, SiteLink Secondary) : HomeSection;
}
