/*
 * Immutable record, compared by value, holding a feature's title, text and image.
 */
namespace DrariDor.Data;

public sealed record Feature(string Title, string Text, string Image);
