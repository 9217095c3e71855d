/*
 * Checks that LengthFormatService turns millimetres into each display format and parses the text
 * back to the same value. It also checks the parser's lenient inputs, its refusals and how format
 * names are read.
 */
using VelmeBex;
using Xunit;

namespace VelmeBex.Tests;

public class LengthFormatServiceTests
{
    [Theory]
    [InlineData(LengthDisplayFormat.DecimalFeet, "10")]
    [InlineData(LengthDisplayFormat.DecimalInches, "120\"")]
    [InlineData(LengthDisplayFormat.FeetAndInches, "10'-0\"")]
    public void FormatsAndParsesBackEachFormat(LengthDisplayFormat format, string expected)
    {
        // 3048 mm is exactly 10 ft, or 120 in, so every format should read back to 3048.
        string text = LengthFormatService.Format(3048, format);

        Assert.Equal(expected, text);
        Assert.True(LengthFormatService.TryParse(text, format, out double millimeters));
        Assert.Equal(3048, millimeters, 6);
    }

    [Fact]
    public void MillimetersRoundTripAndFeetInchesTakeFractionsAndPlainNumbers()
    {
        Assert.True(LengthFormatService.TryParse(LengthFormatService.Format(6000, LengthDisplayFormat.Millimeters), LengthDisplayFormat.Millimeters, out double mm));
        Assert.Equal(6000, mm, 6);

        // 368.3 mm is 14.5 in, shown as 1 ft 2 1/2 in.
        Assert.Equal("1'-2 1/2\"", LengthFormatService.Format(368.3, LengthDisplayFormat.FeetAndInches));
        Assert.True(LengthFormatService.TryParse("1' 2 1/2\"", LengthDisplayFormat.FeetAndInches, out double parsed));
        Assert.Equal(368.3, parsed, 6);
        // An explicit "mm" unit is honoured even when the chosen format is decimal feet.
        Assert.True(LengthFormatService.TryParse("250 mm", LengthDisplayFormat.DecimalFeet, out double explicitMm));
        Assert.Equal(250, explicitMm, 6);

        // In feet-and-inches a plain number is decimal feet; a separator makes feet and inches.
        foreach (var (plain, expected) in new[] { ("10", 3048.0), ("12.5", 3810), ("7'-6\"", 2286), ("7-6", 2286), ("7 6", 2286) })
        {
            Assert.True(LengthFormatService.TryParse(plain, LengthDisplayFormat.FeetAndInches, out double feet));
            Assert.Equal(expected, feet, 6);
        }
    }

    [Theory]
    [InlineData("")]
    [InlineData("   ")]
    [InlineData("abc")]
    [InlineData("3/0\"")]
    public void RefusesBadEntries(string text)
    {
        // Each bad entry must be refused in every format, millimetres included. "3/0" is a
        // fraction with a zero denominator.
        foreach (LengthDisplayFormat format in Enum.GetValues<LengthDisplayFormat>())
            Assert.False(LengthFormatService.TryParse(text, format, out _));
    }

    [Fact]
    public void UnknownFormatNameFallsBackToMillimeters()
    {
        // The name is matched after trimming and regardless of case; a name that matches nothing
        // gives Millimeters.
        Assert.Equal(LengthDisplayFormat.FeetAndInches, LengthFormatService.ParseFormatName(" feetandinches "));
        Assert.Equal(LengthDisplayFormat.Millimeters, LengthFormatService.ParseFormatName("yards"));
    }
}
