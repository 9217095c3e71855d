/*
 * Finds an extractor by file extension and returns the document's text, turning each failure into
 * an exception with a user-facing message. The checks run in order: the file must exist, legacy
 * .doc is rejected, and the first extractor whose CanHandle accepts the extension is used. A blank
 * result is then rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelmeBex.DocumentImport;

/// <summary>
/// Extracts readable text from supported document formats.
/// </summary>
public sealed class DocumentTextExtractorService
{
    private readonly IReadOnlyList<IDocumentTextExtractor> _extractors;

    public DocumentTextExtractorService()
    {
        // Array order matters because FirstOrDefault uses the first extractor that accepts an
        // extension.
        _extractors = new IDocumentTextExtractor[]
        {
            new PdfDocumentTextExtractor(),
            new DocxDocumentTextExtractor(),
            new TxtDocumentTextExtractor()
        };
    }

    public async Task<string> ExtractAsync(string filePath, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            throw new FileNotFoundException("The selected document could not be found.", filePath);

        // The extension keeps its leading dot and is lower-cased, so "Report.PDF" yields ".pdf".
        var extension = Path.GetExtension(filePath).ToLowerInvariant();
        if (extension == ".doc")
            throw new NotSupportedException("Legacy DOC files are not supported in this version. Save the file as DOCX, PDF, or TXT and try again.");

        var extractor = _extractors.FirstOrDefault(x => x.CanHandle(extension));
        if (extractor == null)
            throw new NotSupportedException("Supported document formats are PDF, DOCX, and TXT.");

        var text = await extractor.ExtractAsync(filePath, cancellationToken).ConfigureAwait(false);
        // Whitespace-only output counts the same as no text.
        if (string.IsNullOrWhiteSpace(text))
            throw new InvalidDataException("No readable text was found. The document may be empty, invalid, or an image-only scan.");
        return text;
    }
}
