using System;
using System.Collections.Generic;

namespace DrariDor.Data;

/// <summary>
/// One row in the chat conversation — user or site. <see cref="Text"/> is the
/// readable prose; the other collections carry the clickable routes and the
/// widget-only affordances (product cards and quick-tap chips).
/// </summary>
public sealed record ChatMessage(bool FromUser, string Text)
{
    /// <summary>
    /// Each list defaults to an empty array, so plain-text messages need no init and renderers can
    /// enumerate without null checks.
    /// </summary>
    public IReadOnlyList<ChatLink> Links { get; init; } = Array.Empty<ChatLink>();
    /// <summary>
    /// Record equality compares these lists by reference, so equal items in separate lists still
    /// differ.
    /// </summary>
    public IReadOnlyList<ChatCard> Cards { get; init; } = Array.Empty<ChatCard>();
    public IReadOnlyList<ChatChip> Chips { get; init; } = Array.Empty<ChatChip>();
}

/// <summary>A clickable navigation row — a page match or a site search.</summary>
public sealed record ChatLink(string Label, string Url, string Kind);

/// <summary>A quick-tap intent chip rendered under a bot message.</summary>
public sealed record ChatChip(string Label, string Intent, string Q);

/// <summary>A product card surfaced from the shop in the widget.</summary>
public sealed record ChatCard(string Title, string Url, string Price, string Meta, string Buy);
