/*
 * Immutable value-equality records carrying site content: staff, reviews, gallery photos, books,
 * stats and posts.
 */
namespace DrariDor.Data;

public sealed record StaffMember(string Name, string Role, string Photo);

/// <summary>
/// Stars is a plain int, and nothing here limits its range.
/// </summary>
public sealed record Review(int Stars, string Text, string Name, string Course);

public sealed record GalleryPhoto(string Full, string Thumb, string Caption);

public sealed record Book(string Title, string Cover, string Url, string Meta, bool Featured);

public sealed record Stat(string Value, string Label);

public sealed record Post(int Id, string Title, string Date, string Excerpt, string Image, string Link, string ContentHtml);
