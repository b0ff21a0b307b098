/*
 * Immutable record describing a track; CategoryId may be null and Count is text.
 */
namespace DrariDor.Data;

public sealed record Track(
    int? CategoryId,
    string Title,
    string Count,
    string Blurb,
    string Image,
    string Url);
