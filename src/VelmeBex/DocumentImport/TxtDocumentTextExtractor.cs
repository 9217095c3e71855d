/*
 * Returns a .txt file's whole content through File.ReadAllTextAsync, which detects the encoding
 * from a byte-order mark and otherwise reads UTF-8.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace VelmeBex.DocumentImport;

/// <summary>Reads a plain text file as it is.</summary>
public sealed class TxtDocumentTextExtractor : IDocumentTextExtractor
{
    public bool CanHandle(string extension) => extension == ".txt";

    public Task<string> ExtractAsync(string filePath, CancellationToken cancellationToken)
        => File.ReadAllTextAsync(filePath, cancellationToken);
}
