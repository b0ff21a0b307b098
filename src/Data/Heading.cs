using System.Collections.Generic;

namespace DrariDor.Data;

/// <summary>
/// Eyebrow / headline / intro stack at the top of the page.
/// </summary>
public sealed record Heading(string Eyebrow, IReadOnlyList<HeadingPart> Parts, string Intro = "");

/// <summary>Colored or plain segment of the headline, selected by <see cref="Accent"/>.</summary>
public sealed record HeadingPart(string Text, int Accent);
