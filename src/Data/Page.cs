using AngleSharp.Dom;

namespace DrariDor.Data;

/// <summary>صفحة الموقع بعد التحليل: المستند والعنوان اللي جت منه (لحل الروابط النسبية).</summary>
public sealed record Page(IDocument Document, string Address)
{
   /// <summary>
   /// The document's root element. Relative links still resolve against Address.
   /// </summary>
   public IElement Root => Document.DocumentElement;
}
