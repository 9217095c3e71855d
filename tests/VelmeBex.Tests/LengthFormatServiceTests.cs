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
        string text = LengthFormatService.Format(3048, format);

        Assert.Equal(expected, text);
        Assert.True(LengthFormatService.TryParse(text, format, out double millimeters));
        Assert.Equal(3048, millimeters, 6);
    }

    [Fact]
    public void MillimetersRoundTripAndFeetInchesTakeFractions()
    {
        Assert.True(LengthFormatService.TryParse(LengthFormatService.Format(6000, LengthDisplayFormat.Millimeters), LengthDisplayFormat.Millimeters, out double mm));
        Assert.Equal(6000, mm, 6);

        Assert.Equal("1'-2 1/2\"", LengthFormatService.Format(368.3, LengthDisplayFormat.FeetAndInches));
        Assert.True(LengthFormatService.TryParse("1' 2 1/2\"", LengthDisplayFormat.FeetAndInches, out double parsed));
        Assert.Equal(368.3, parsed, 6);
        Assert.True(LengthFormatService.TryParse("250 mm", LengthDisplayFormat.DecimalFeet, out double explicitMm));
        Assert.Equal(250, explicitMm, 6);
    }

    [Theory]
    [InlineData("10", 3048)]
    [InlineData("12.5", 3810)]
    [InlineData("7'-6\"", 2286)]
    [InlineData("7-6", 2286)]
    [InlineData("7 6", 2286)]
    public void FeetAndInchesTakesPlainNumbersAsDecimalFeet(string text, double expected)
    {
        Assert.True(LengthFormatService.TryParse(text, LengthDisplayFormat.FeetAndInches, out double millimeters));
        Assert.Equal(expected, millimeters, 6);
    }

    [Theory]
    [InlineData("")]
    [InlineData("   ")]
    [InlineData("abc")]
    [InlineData("3/0\"")]
    public void RefusesBadEntries(string text)
    {
        foreach (LengthDisplayFormat format in Enum.GetValues<LengthDisplayFormat>())
            Assert.False(LengthFormatService.TryParse(text, format, out _));
    }

    [Fact]
    public void UnknownFormatNameFallsBackToMillimeters()
    {
        Assert.Equal(LengthDisplayFormat.FeetAndInches, LengthFormatService.ParseFormatName(" feetandinches "));
        Assert.Equal(LengthDisplayFormat.Millimeters, LengthFormatService.ParseFormatName("yards"));
    }
}
