/*
 * Turns lengths held in millimetres into display text and parses typed text back into millimetres.
 * Format writes decimal feet, decimal inches, feet-and-inches with eighth-inch fractions, or plain
 * millimetres. TryParse honours an explicit mm suffix under any format; otherwise it reads the
 * text by the chosen format and falls back to the other imperial forms. Feet-and-inches text goes
 * first through a unit-aware regex, then through a looser feet-then-inches pattern, with inch
 * values read by TryParseInches.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace VelmeBex;

public static class LengthFormatService
{
    /// <summary>
    /// Inch fractions are rounded to eighths and then reduced, so 4/8 shows as 1/2.
    /// </summary>
    private const int FractionDenominator = 8;
    /// <summary>
    /// Matches a decimal inch value, a whole number plus a fraction such as 6 1/2, or a bare
    /// fraction such as 3/4.
    /// </summary>
    private const string InchValuePattern = @"(?:\d+(?:\.\d+)?(?:\s+\d+\/\d+)?|\d+\/\d+)";
    /// <summary>
    /// Alternatives are: feet with a ', ft or feet unit plus optional inches after an optional
    /// dash; inches only, which needs a ", in or inches unit; and feet only. Case is ignored.
    /// </summary>
    private static readonly Regex FeetInchesRegex = new(
        @"^\s*(?<feet>-?\d+(?:\.\d+)?)\s*(?:'|ft|feet)\s*(?:-?\s*(?<inches>" + InchValuePattern + @")\s*(?:""|in|inches)?)?\s*$|^\s*(?<inchesOnly>-?" + InchValuePattern + @")\s*(?:""|in|inches)\s*$|^\s*(?<feetOnly>-?\d+(?:\.\d+)?)\s*(?:'|ft|feet)\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Null, blank or unrecognised names fall back to Millimeters; matching on enum names ignores
    /// case and surrounding whitespace.
    /// </summary>
    public static LengthDisplayFormat ParseFormatName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return LengthDisplayFormat.Millimeters;

        return Enum.TryParse(name.Trim(), ignoreCase: true, out LengthDisplayFormat format)
            ? format
            : LengthDisplayFormat.Millimeters;
    }

    /// <summary>
    /// Imperial output uses invariant culture, so its decimal point is always a period, while
    /// millimetres use the current culture. For example, 1000 mm gives 3.28084 in decimal feet and
    /// 39.37" in decimal inches.
    /// </summary>
    public static string Format(double millimeters, LengthDisplayFormat format)
    {
        switch (format)
        {
            case LengthDisplayFormat.DecimalFeet:
                return (millimeters / 304.8).ToString("0.#####", CultureInfo.InvariantCulture);
            case LengthDisplayFormat.DecimalInches:
                return (millimeters / 25.4).ToString("0.###", CultureInfo.InvariantCulture) + "\"";
            case LengthDisplayFormat.FeetAndInches:
                return FormatFeetAndInches(millimeters);
            default:
                return millimeters.ToString("0.##", CultureInfo.CurrentCulture);
        }
    }

    public static bool TryParse(string? text, LengthDisplayFormat format, out double millimeters)
    {
        millimeters = 0;
        if (string.IsNullOrWhiteSpace(text))
            return false;

        string value = text.Trim();
        // An mm suffix overrides the selected format, so "1200 mm" yields 1200 even when feet are
        // selected.
        if (value.EndsWith("mm", StringComparison.OrdinalIgnoreCase))
        {
            string mmValue = value[..^2].Trim();
            if (double.TryParse(mmValue, NumberStyles.Float, CultureInfo.CurrentCulture, out double parsedMm)
                || double.TryParse(mmValue, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedMm))
            {
                millimeters = parsedMm;
                return true;
            }
            return false;
        }

        switch (format)
        {
            case LengthDisplayFormat.DecimalFeet:
                // Trailing apostrophes are stripped, so 3.5' reads as 1066.8 mm. Text such as
                // 3'-6" fails here and is retried as feet and inches.
                if (TryParseDouble(value.TrimEnd('\''), out double feet))
                {
                    millimeters = feet * 304.8;
                    return true;
                }

                return TryParseFeetAndInches(value, out millimeters);
            case LengthDisplayFormat.DecimalInches:
                if (TryParseDouble(value.TrimEnd('"'), out double inches))
                {
                    millimeters = inches * 25.4;
                    return true;
                }

                return TryParseFeetAndInches(value, out millimeters);
            // Feet and inches are tried first. A bare 2 fails both patterns and is then read as
            // decimal feet, giving 609.6 mm.
            case LengthDisplayFormat.FeetAndInches:
                if (TryParseFeetAndInches(value, out millimeters))
                    return true;

                if (TryParseDouble(value, out double decimalFeet))
                {
                    millimeters = decimalFeet * 304.8;
                    return true;
                }

                return false;
            default:
                return TryParseDouble(value, out millimeters);
        }
    }

    /// <summary>
    /// Works on the absolute value and prepends the sign. For example, 1000 mm is 39.37 inches: 3
    /// feet and 3 inches, with the remainder 0.37 × 8 = 2.96 rounding to 3, giving 3'-3 3/8".
    /// </summary>
    private static string FormatFeetAndInches(double millimeters)
    {
        string sign = millimeters < 0 ? "-" : string.Empty;
        double totalInches = Math.Abs(millimeters) / 25.4;
        int feet = (int)Math.Floor(totalInches / 12);
        int inches = (int)Math.Floor(totalInches - (feet * 12));
        int numerator = (int)Math.Round((totalInches - (feet * 12) - inches) * FractionDenominator, MidpointRounding.AwayFromZero);

        // Rounding can reach a whole inch, which can in turn complete a foot. For example, 304.7
        // mm rounds to 8/8 and then 12 inches, printing 1'-0".
        if (numerator == FractionDenominator)
        {
            inches++;
            numerator = 0;
        }

        if (inches == 12)
        {
            feet++;
            inches = 0;
        }

        string fraction = string.Empty;
        if (numerator > 0)
        {
            int divisor = GreatestCommonDivisor(numerator, FractionDenominator);
            fraction = $" {numerator / divisor}/{FractionDenominator / divisor}";
        }

        return $"{sign}{feet}'-{inches}{fraction}\"";
    }

    private static bool TryParseFeetAndInches(string text, out double millimeters)
    {
        millimeters = 0;
        Match match = FeetInchesRegex.Match(text);
        if (!match.Success)
        {
            // Handles text without units: whole feet, then a ', dash or whitespace separator, then
            // inches. For example, 5 6 gives 66 inches, or 1676.4 mm.
            Match simpleMatch = Regex.Match(
                text,
                @"^\s*(?<feet>-?\d+)\s*['\-\s]\s*(?<inches>" + InchValuePattern + @")\s*""?\s*$");
            if (!simpleMatch.Success)
                return false;

            if (!TryParseDouble(simpleMatch.Groups["feet"].Value, out double simpleFeetValue))
                return false;

            if (!TryParseInches(simpleMatch.Groups["inches"].Value, out double simpleInchesValue))
                return false;

            int simpleFeetSign = simpleFeetValue < 0 || text.TrimStart().StartsWith("-", StringComparison.Ordinal)
                ? -1
                : 1;

            millimeters = simpleFeetSign * ((Math.Abs(simpleFeetValue) * 12) + Math.Abs(simpleInchesValue)) * 25.4;
            return true;
        }

        // Inch-only text such as 6 1/2" becomes 6.5 × 25.4 = 165.1 mm.
        if (match.Groups["inchesOnly"].Success)
        {
            if (!TryParseInches(match.Groups["inchesOnly"].Value, out double inchesOnly))
                return false;

            millimeters = inchesOnly * 25.4;
            return true;
        }

        double feetValue = 0;
        double inchesValue = 0;

        if (match.Groups["feet"].Success || match.Groups["feetOnly"].Success)
        {
            if (!TryParseDouble(match.Groups["feet"].Success ? match.Groups["feet"].Value : match.Groups["feetOnly"].Value, out feetValue))
                return false;
        }

        if (match.Groups["inches"].Success
            && !TryParseInches(match.Groups["inches"].Value, out inchesValue))
        {
            return false;
        }

        // The leading-dash check catches -0'-6", where feet parse as zero. Magnitudes are summed
        // so the sign applies once, giving -152.4 mm.
        int feetSign = feetValue < 0 || text.TrimStart().StartsWith("-", StringComparison.Ordinal) ? -1 : 1;
        millimeters = feetSign * ((Math.Abs(feetValue) * 12) + Math.Abs(inchesValue)) * 25.4;
        return true;
    }

    /// <summary>
    /// Reads a decimal, a whole number plus a fraction, or a bare fraction, applying a leading
    /// minus to the whole value. For example, -3 3/4 gives -3.75 and -3/4 gives -0.75.
    /// </summary>
    private static bool TryParseInches(string text, out double inches)
    {
        inches = 0;
        string value = text.Trim();
        int sign = value.StartsWith("-", StringComparison.Ordinal) ? -1 : 1;
        string[] parts = value
            .TrimStart('+', '-')
            .Trim()
            .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length == 1 && TryParseDouble(parts[0], out double singleValue))
        {
            inches = sign * singleValue;
            return true;
        }

        if (parts.Length > 2)
            return false;

        double wholePart = 0;
        string fractionText;

        if (parts.Length == 2)
        {
            if (!TryParseDouble(parts[0], out wholePart))
                return false;

            fractionText = parts[1];
        }
        else
        {
            fractionText = parts[0];
        }

        string[] fractionParts = fractionText.Split('/');
        // Fraction parts must be plain integers in invariant form, and a zero denominator is
        // rejected.
        if (fractionParts.Length != 2
            || !double.TryParse(fractionParts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out double numerator)
            || !double.TryParse(fractionParts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out double denominator)
            || denominator == 0)
        {
            return false;
        }

        inches = sign * (wholePart + (numerator / denominator));
        return true;
    }

    /// <summary>
    /// Euclid's algorithm; with denominator 8, a numerator of 6 gives 2, reducing 6/8 to 3/4.
    /// </summary>
    private static int GreatestCommonDivisor(int left, int right)
    {
        while (right != 0)
        {
            int remainder = left % right;
            left = right;
            right = remainder;
        }

        return Math.Abs(left);
    }

    /// <summary>
    /// Tries the current culture first, then invariant. Where a comma is the decimal separator, 2,5
    /// succeeds on the first attempt and 2.5 on the second.
    /// </summary>
    private static bool TryParseDouble(string text, out double value)
    {
        return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
            || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
