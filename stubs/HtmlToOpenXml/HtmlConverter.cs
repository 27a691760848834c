// Stand-in for the HtmlToOpenXml package, which is not served here: turns simple letter HTML
// (paragraphs, line breaks, bold/italic/underline, headings, lists) into Word paragraphs.
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlAgilityPack;

namespace HtmlToOpenXml;

/// <summary>
/// Lists get their bullet or number typed into the text and an indent here, with no numbering
/// definitions, unlike HtmlToOpenXml, which builds Word numbering for ul and ol.
/// </summary>
public class HtmlConverter
{
    private static readonly HashSet<string> Blocks = new(StringComparer.OrdinalIgnoreCase)
    {
        "div", "section", "article", "header", "footer", "main", "blockquote", "address",
        "center", "pre", "table", "tr", "hr", "form", "fieldset", "nav", "aside", "figure",
    };
    private static readonly HashSet<string> Skipped = new(StringComparer.OrdinalIgnoreCase)
    {
        "head", "title", "script", "style", "template",
    };

    private readonly record struct Format(bool Bold, bool Italic, bool Underline, string? Size);
    private sealed class ListLevel(bool ordered, int next) { public bool Ordered = ordered; public int Next = next; }

    private readonly MainDocumentPart mainPart;
    private Body body = null!;
    private Paragraph? para;          // paragraph being filled; null between blocks
    private bool skipSpace = true;    // at a line start or after a space: a further space collapses away
    private Format format;
    private readonly List<ListLevel> lists = new();

    public HtmlConverter(MainDocumentPart mainPart) => this.mainPart = mainPart;

    public Task ParseBody(string html)
    {
        mainPart.Document ??= new Document(new Body());
        body = mainPart.Document.Body ?? mainPart.Document.AppendChild(new Body());
        var doc = new HtmlDocument();
        doc.LoadHtml(html ?? "");
        Walk(doc.DocumentNode);
        EndParagraph();
        return Task.CompletedTask;
    }

    private void Walk(HtmlNode node)
    {
        if (node.NodeType == HtmlNodeType.Text) { AddText(((HtmlTextNode)node).Text); return; }
        if (node.NodeType == HtmlNodeType.Comment) return;
        if (node.NodeType == HtmlNodeType.Document) { WalkChildren(node); return; }

        string name = node.Name.ToLowerInvariant();
        if (Skipped.Contains(name)) return;
        switch (name)
        {
            case "br":
                TrimTrailingSpace();
                Current().AppendChild(new Run(new Break()));
                skipSpace = true;
                break;
            case "b": case "strong": WithFormat(node, format with { Bold = true }); break;
            case "i": case "em": case "cite": WithFormat(node, format with { Italic = true }); break;
            case "u": case "ins": WithFormat(node, format with { Underline = true }); break;
            case "h1": case "h2": case "h3": case "h4": case "h5": case "h6":
                // Half-points: h1 16pt, h2 14pt, h3 13pt, h4-h6 12pt.
                string size = name[1] switch { '1' => "32", '2' => "28", '3' => "26", _ => "24" };
                StartParagraph();
                WithFormat(node, format with { Bold = true, Size = size });
                EndParagraph();
                break;
            case "p":
                StartParagraph();
                WalkChildren(node);
                EndParagraph();
                break;
            case "ul": case "ol":
                EndParagraph();
                lists.Add(new ListLevel(name == "ol", int.TryParse(node.GetAttributeValue("start", "1"), out var s) ? s : 1));
                WalkChildren(node);
                lists.RemoveAt(lists.Count - 1);
                EndParagraph();
                break;
            case "li":
                var level = lists.Count > 0 ? lists[^1] : new ListLevel(false, 1);
                StartParagraph();
                para!.AppendChild(new ParagraphProperties(new Indentation { Left = (360 * Math.Max(1, lists.Count)).ToString() }));
                para.AppendChild(MakeRun(level.Ordered ? $"{level.Next++}. " : "\u2022 ", format));
                WalkChildren(node);
                EndParagraph();
                break;
            // This stub makes no Word tables, hyperlinks or pictures and reads no style
            // attributes: table and a only pass their text into paragraphs and img gives nothing,
            // unlike HtmlToOpenXml, which converts them.
            default:
                bool block = Blocks.Contains(name);
                if (block) EndParagraph();
                WalkChildren(node);    // inline elements (span, a, font...) keep the current format
                if (block) EndParagraph();
                break;
        }
    }

    private void WalkChildren(HtmlNode node)
    {
        foreach (var child in node.ChildNodes) Walk(child);
    }

    private void WithFormat(HtmlNode node, Format inner)
    {
        var saved = format;
        format = inner;
        WalkChildren(node);
        format = saved;
    }

    private void AddText(string raw)
    {
        // Collapse HTML whitespace first, then decode, so &nbsp; survives as a real non-breaking space.
        string text = HtmlEntity.DeEntitize(Regex.Replace(raw, @"[ \t\r\n\f]+", " "));
        if (skipSpace) text = text.TrimStart(' ');
        if (text.Length == 0) return;
        Current().AppendChild(MakeRun(text, format));
        skipSpace = text.EndsWith(' ');
    }

    private static Run MakeRun(string text, Format f)
    {
        var run = new Run();
        if (f.Bold || f.Italic || f.Underline || f.Size != null)
        {
            var props = new RunProperties();   // children in schema order: b, i, sz, u
            if (f.Bold) props.AppendChild(new Bold());
            if (f.Italic) props.AppendChild(new Italic());
            if (f.Size != null) props.AppendChild(new FontSize { Val = f.Size });
            if (f.Underline) props.AppendChild(new Underline { Val = UnderlineValues.Single });
            run.AppendChild(props);
        }
        run.AppendChild(new Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });
        return run;
    }

    private Paragraph Current() => para ??= new Paragraph();

    private void StartParagraph()
    {
        EndParagraph();
        para = new Paragraph();   // kept even if it stays empty, so <p></p> gives a blank line
    }

    private void EndParagraph()
    {
        if (para != null)
        {
            TrimTrailingSpace();
            body.AppendChild(para);
        }
        para = null;
        skipSpace = true;
    }

    private void TrimTrailingSpace()
    {
        var last = para?.Elements<Run>().LastOrDefault()?.Elements<Text>().LastOrDefault();
        if (last != null && last.Text.EndsWith(' ')) last.Text = last.Text.TrimEnd(' ');
    }
}
