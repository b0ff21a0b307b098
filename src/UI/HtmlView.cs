/*
 * Build parses the fragment inside a body element and hands that body to Blocks, which walks its
 * children into a vertical Stack of TextBlocks and dividers. Each block tag gets its own TextBlock
 * from Paragraph. Text nodes and unlisted tags collect into one shared paragraph that Prose
 * creates only when needed. Inlines recurses through an element's children to emit runs, bold,
 * italic, line breaks and hyperlinks, passing each link's href to the caller's openLink. Container
 * elements recurse into the same panel, so nested wrappers flatten into one column.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using AngleSharp.Html.Parser;

namespace DrariDor.UI;

/// <summary>
/// Renders HTML content, such as lessons and announcements, as native text. The markup is parsed with AngleSharp.
/// Walking its DOM turns each element into a control: headings, lists, paragraphs, quotes, bold, italic, links and
/// line breaks. Images, embeds and scripts are skipped.
/// </summary>
public static class HtmlView
{
    /// <summary>
    /// Created once and reused by every Build call.
    /// </summary>
    static readonly AngleSharp.Html.Parser.HtmlParser Parser = new();

    /// <summary>
    /// Elements named here are dropped together with everything inside them, both at block level
    /// and within inline content.
    /// </summary>
    static readonly HashSet<string> Skip = ["script", "style", "img", "iframe", "video", "audio", "svg",
        "noscript", "form", "button", "input"];
    /// <summary>
    /// Their children are laid out as if they sat directly in the parent, so table rows and cells
    /// lose their grid and stack vertically.
    /// </summary>
    static readonly HashSet<string> Containers = ["div", "section", "article", "figure", "table", "tbody", "thead",
        "tr", "td", "th", "main", "header", "footer", "aside", "center"];

    public static FrameworkElement Build(string html, Action<string> openLink)
    {
        var document = Parser.ParseDocument("<body>" + html + "</body>");
        var panel = new Stack { Spacing = 12 };
        // With no body the caller still gets an empty panel rather than null.
        if (document.Body is not null) Blocks(document.Body, panel, openLink);
        return panel;
    }

    static void Blocks(AngleSharp.Dom.INode node, Stack panel, Action<string> openLink)
    {
        TextBlock? prose = null;       // loose inline content shares one paragraph until a block interrupts

        // Prose is created lazily so a run of block elements leaves no empty paragraph between
        // them. Resetting prose to null makes the next loose text start a fresh paragraph below
        // the block.
        TextBlock Prose()
        {
            if (prose is null)
            {
                prose = NewBlock(16, false, "TextSoft");
                panel.Children.Add(prose);
            }
            return prose;
        }

        foreach (AngleSharp.Dom.INode child in node.ChildNodes)
        {
            if (child is not AngleSharp.Dom.IElement element)
            {
                Inlines(child, Prose().Inlines, openLink);
                continue;
            }

            string tag = element.LocalName;
            if (Skip.Contains(tag)) continue;

            if (Containers.Contains(tag))
            {                                                                  // wrappers carry no markup of their own
                // Reset before recursing so text after the container does not append to a
                // paragraph that now sits above the container's content.
                prose = null;
                Blocks(element, panel, openLink);
            }
            else if (tag is "h1" or "h2" or "h3" or "h4" or "h5" or "h6")
            {
                prose = null;
                // For example, h2 gives 23-point bold text in the "Text" brush, and h4 to h6 all
                // fall through to 18.
                double size = tag switch { "h1" => 26, "h2" => 23, "h3" => 20, _ => 18 };
                Add(panel, Paragraph(element, openLink, size, head: true, brush: "Text"));
            }
            else if (tag is "ul" or "ol")
            {
                prose = null;
                // Only direct li children are counted, so three items give "1. ", "2. " and "3. ".
                // A list nested inside an item ends up as inline words within that item.
                int number = 0;
                foreach (var item in element.Children.Where(c => c.LocalName == "li"))
                {
                    number++;
                    Add(panel, Paragraph(item, openLink, prefix: tag == "ol" ? $"{number}. " : "•  "));
                }
            }
            else if (tag is "p" or "blockquote" or "li" or "pre")
            {
                prose = null;
                Add(panel, Paragraph(element, openLink));
            }
            else if (tag == "hr")
            {
                prose = null;
                panel.Children.Add(Ui.Divider());
            }
            else
            {
                // Any other element joins the current loose paragraph through Inlines.
                Inlines(child, Prose().Inlines, openLink);
            }
        }

        // A loose-inline paragraph that turns out to hold nothing but whitespace is dropped rather than left as a gap.
        foreach (var block in panel.Children.OfType<TextBlock>().Where(t => Plain(t).Length == 0).ToList())
            panel.Children.Remove(block);
    }

    /// <summary>
    /// TextRange reads text across nested inlines. The result is trimmed so a whitespace-only block
    /// counts as empty.
    /// </summary>
    static string Plain(TextBlock t) => new TextRange(t.ContentStart, t.ContentEnd).Text.Trim();

    /// <summary>
    /// An empty p, or a list item holding only an image, is therefore not added to the panel.
    /// </summary>
    static void Add(Stack panel, TextBlock t) { if (Plain(t).Length > 0) panel.Children.Add(t); }

    static TextBlock NewBlock(double size, bool head, string brush)
    {
        // Line height scales with size; at 16 points it is 27.2.
        var block = new TextBlock
        {
            FontFamily = head ? Theme.Head : Theme.Body,
            FontWeight = head ? FontWeights.Bold : FontWeights.Normal,
            FontSize = size,
            TextWrapping = TextWrapping.Wrap,
            LineHeight = size * 1.7,
        };
        // A resource reference keeps the colour tied to the named brush if that resource is
        // replaced.
        block.SetResourceReference(TextBlock.ForegroundProperty, brush);
        return block;
    }

    static TextBlock Paragraph(AngleSharp.Dom.IElement e, Action<string> openLink, double size = 16,
        bool head = false, string brush = "TextSoft", string prefix = "")
    {
        var block = NewBlock(size, head, brush);
        if (prefix.Length > 0) block.Inlines.Add(new Run(prefix));
        Inlines(e, block.Inlines, openLink);
        // Direction is decided per block from the element's own text; the bullet or number prefix
        // is not considered.
        block.FlowDirection = Ui.IsRightToLeft(e.TextContent ?? "") ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        return block;
    }

    static void Inlines(AngleSharp.Dom.INode node, InlineCollection into, Action<string> openLink)
    {
        if (node.NodeType == AngleSharp.Dom.NodeType.Text)
        {
            // "a\n   b" becomes "a b". A whitespace-only node still adds a single space, which is
            // why Plain trims.
            string text = Regex.Replace(node.TextContent, @"\s+", " ");     // HTML collapses runs of whitespace
            if (text.Length > 0) into.Add(new Run(text));
            return;
        }
        // Comments and other non-element nodes produce nothing.
        if (node is not AngleSharp.Dom.IElement element || Skip.Contains(element.LocalName)) return;

        switch (element.LocalName)
        {
            case "br": into.Add(new LineBreak()); break;
            case "strong" or "b":
            {
                var bold = new Bold();
                foreach (AngleSharp.Dom.INode c in element.ChildNodes) Inlines(c, bold.Inlines, openLink);
                into.Add(bold);
                break;
            }
            case "em" or "i":
            {
                var italic = new Italic();
                foreach (AngleSharp.Dom.INode c in element.ChildNodes) Inlines(c, italic.Inlines, openLink);
                into.Add(italic);
                break;
            }
            case "a":
            {
                // Without an href the link's text still shows in link style, but clicking it does
                // nothing.
                string href = element.GetAttribute("href") ?? "";
                var link = new Hyperlink { Cursor = Cursors.Hand };
                link.SetResourceReference(TextElement.ForegroundProperty, "CyanText");
                foreach (AngleSharp.Dom.INode c in element.ChildNodes) Inlines(c, link.Inlines, openLink);
                // The href is passed exactly as written, so a relative address such as "/courses/"
                // is left for openLink to resolve.
                if (href.Length > 0) link.Click += (_, _) => openLink(href);
                into.Add(link);
                break;
            }
            default:
                foreach (AngleSharp.Dom.INode c in element.ChildNodes) Inlines(c, into, openLink);    // unknown inline — keep the words
                break;
        }
    }
}
