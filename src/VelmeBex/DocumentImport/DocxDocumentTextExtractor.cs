/*
 * Opens a DOCX read-only on a worker thread and joins the plain text of every paragraph in the
 * body, nested ones included, with newlines.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace VelmeBex.DocumentImport;

/// <summary>Reads the paragraphs of a Word document (DOCX), one a line.</summary>
public sealed class DocxDocumentTextExtractor : IDocumentTextExtractor
{
    /// <summary>
    /// An exact, case-sensitive match, so callers must pass the lowercase extension with its
    /// leading dot.
    /// </summary>
    public bool CanHandle(string extension) => extension == ".docx";

    public Task<string> ExtractAsync(string filePath, CancellationToken cancellationToken) => Task.Run(() =>
    {
        using var document = WordprocessingDocument.Open(filePath, false);
        var body = document.MainDocumentPart?.Document?.Body;
        // A package without a main document body yields empty text instead of an error.
        if (body == null)
            return string.Empty;
        return string.Join(Environment.NewLine, body.Descendants<Paragraph>().Select(paragraph => paragraph.InnerText));
    }, cancellationToken);
}
