/*
 * Immutable record pairing a display label with a URL kept as plain text.
 */
namespace DrariDor.Data;

public sealed record SiteLink(string Label, string Url);
