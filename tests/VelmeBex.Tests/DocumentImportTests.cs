/*
 * Checks the document text extractor on .txt, .docx and .pdf files, and its refusals, using files
 * the tests write into a temporary folder. It also checks how the extraction rule engine validates
 * alias rules. xUnit creates a new instance of the class for each test, so every test gets a fresh
 * folder, and Dispose deletes that folder with everything in it.
 */
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using VelmeBex.DocumentImport;
using VelmeBex.DocumentImport.Core;
using Xunit;

namespace VelmeBex.Tests;

public class DocumentImportTests : IDisposable
{
    /// <summary>
    /// The folder is created once per test instance, and the file names below are relative to it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("VelmeBexImport").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// Only a file name is passed in, so a name that was never written resolves to a path that does
    /// not exist. The missing-file case relies on this.
    /// </summary>
    private Task<string> Extract(string fileName) =>
        new DocumentTextExtractorService().ExtractAsync(Path.Combine(_root, fileName), CancellationToken.None);

    [Fact]
    public async Task ReadsTxtDocxAndPdf()
    {
        File.WriteAllText(Path.Combine(_root, "notes.txt"), "Span 12000\nBay 6000");
        // The using block disposes the package, which writes it to disk before Extract reads it.
        using (var docx = WordprocessingDocument.Create(Path.Combine(_root, "spec.docx"), WordprocessingDocumentType.Document))
        {
            docx.AddMainDocumentPart().Document = new Document(new Body(
                new Paragraph(new Run(new Text("Eave height"))), new Paragraph(new Run(new Text("4200 mm")))));
        }
        var pdf = new PdfDocumentBuilder();
        var font = pdf.AddStandard14Font(Standard14Font.Helvetica);
        pdf.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText("First page", 12, new PdfPoint(50, 700), font);
        pdf.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText("Second page", 12, new PdfPoint(50, 700), font);
        File.WriteAllBytes(Path.Combine(_root, "drawing.pdf"), pdf.Build());

        Assert.Equal("Span 12000\nBay 6000", await Extract("notes.txt"));
        // Paragraphs from the .docx come back joined by Environment.NewLine, while the .txt text
        // keeps its own "\n".
        Assert.Equal("Eave height" + Environment.NewLine + "4200 mm", await Extract("spec.docx"));
        string pdfText = await Extract("drawing.pdf");
        Assert.Contains("First page", pdfText);
        // Only the presence of the text and the page order are checked, so the exact spacing
        // between pages is not pinned.
        Assert.True(pdfText.IndexOf("First page") < pdfText.IndexOf("Second page"));
    }

    [Theory]
    [InlineData("old.doc", "x", typeof(NotSupportedException), "Legacy DOC")]
    [InlineData("model.xyz", "x", typeof(NotSupportedException), "Supported document formats")]
    [InlineData("empty.txt", "  ", typeof(InvalidDataException), "No readable text")]
    [InlineData("missing.txt", null, typeof(FileNotFoundException), "could not be found")]
    public async Task RefusesWhatItCannotRead(string fileName, string? content, Type error, string message)
    {
        // A null content means the file is never written, which gives the FileNotFoundException
        // case.
        if (content != null)
            File.WriteAllText(Path.Combine(_root, fileName), content);

        var ex = await Assert.ThrowsAsync(error, () => Extract(fileName));
        Assert.Contains(message, ex.Message);
    }

    /// <summary>
    /// Builds a config with one field carrying the given aliases, and passes "Span" as the only
    /// required field name. A config whose field is not "Span" therefore fails on the missing
    /// required field.
    /// </summary>
    private static RuleValidationResult Validate(string fieldId, params AliasRule[] aliases) =>
        new ExtractionRuleEngine().Validate(
            new ExtractionConfig { Fields = { new FieldRule { FieldId = fieldId, Aliases = aliases.ToList() } } },
            new[] { "Span" });

    [Fact]
    public void ValidAliasesPass()
    {
        var result = Validate("Span",
            new AliasRule { Pattern = "Span:", Kind = RuleKind.Literal },
            new AliasRule { Pattern = @"Span\s*(\d+)", Kind = RuleKind.Regex },
            new AliasRule { Pattern = "title block", Kind = RuleKind.Region, Mode = ExtractionMode.Region });

        Assert.True(result.IsValid);
        Assert.Empty(result.Errors);
    }

    /// <summary>
    /// Each row holds a field id, one alias and a fragment of the error it must produce. The Region
    /// row shows that a Region-kind rule in Text mode is refused.
    /// </summary>
    public static TheoryData<string, AliasRule, string> InvalidRules => new()
    {
        { "Bay", new AliasRule { Pattern = "Bay" }, "Required field 'Span' is missing" },
        { "Span", new AliasRule { Pattern = " " }, "the pattern is empty" },
        { "Span", new AliasRule { Pattern = "Span(", Kind = RuleKind.Regex }, "the regular expression is invalid" },
        { "Span", new AliasRule { Pattern = "title block", Kind = RuleKind.Region, Mode = ExtractionMode.Text }, "must use the Region mode" },
    };

    [Theory]
    [MemberData(nameof(InvalidRules))]
    public void EachRuleFailsWithItsMessage(string fieldId, AliasRule alias, string message)
    {
        var result = Validate(fieldId, alias);

        Assert.False(result.IsValid);
        Assert.Contains(result.Errors, error => error.Contains(message));
    }
}
