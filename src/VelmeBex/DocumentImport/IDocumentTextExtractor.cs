/*
 * Contract for extractors that say which file extensions they handle and asynchronously return a
 * file's text.
 */
using System.Threading;
using System.Threading.Tasks;

namespace VelmeBex.DocumentImport
{
    public interface IDocumentTextExtractor
    {
        bool CanHandle(string extension);

        Task<string> ExtractAsync(string filePath, CancellationToken cancellationToken);
    }
}
