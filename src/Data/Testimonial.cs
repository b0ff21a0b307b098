/*
 * Immutable record holding text attributed to a named person and their role.
 */
namespace DrariDor.Data;

public sealed record Testimonial(string Text, string Name, string Role);
