/*
 * Opens a PDF with PdfPig on a worker thread and appends each page's text, read in content order,
 * followed by a newline.
 */
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace VelmeBex.DocumentImport;

/// <summary>Reads the text of a PDF, page by page in order.</summary>
public sealed class PdfDocumentTextExtractor : IDocumentTextExtractor
{
    public bool CanHandle(string extension) => extension == ".pdf";

    public Task<string> ExtractAsync(string filePath, CancellationToken cancellationToken) => Task.Run(() =>
    {
        var text = new StringBuilder();
        using var document = PdfDocument.Open(filePath);
        foreach (var page in document.GetPages())
        {
            // Cancellation is checked before each page, so a long document can stop partway
            // through. The thrown exception discards the text gathered so far.
            cancellationToken.ThrowIfCancellationRequested();
            text.AppendLine(ContentOrderTextExtractor.GetText(page));
        }
        return text.ToString();
    }, cancellationToken);
}
