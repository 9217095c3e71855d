/*
 * Builds one pipe-separated string from an element's type id, its location and a fixed set of
 * parameter values, so a stored text can be compared with a freshly computed one. Numbers use six
 * decimals in the invariant culture, so the same geometry gives the same text on any locale.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace VelmeBex.Tracking;

/// <summary>
/// A stable text of what a manual edit of a generated element changes: its type, its location point and rotation
/// or its location curve, and the parameters the generator sets. A moved or edited element no longer matches.
/// </summary>
public sealed class ElementFingerprintService
{
    private static readonly BuiltInParameter[] GeneratedParameters =
    {
        BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, BuiltInParameter.FAMILY_TOP_LEVEL_PARAM,
        BuiltInParameter.Z_JUSTIFICATION, BuiltInParameter.Y_JUSTIFICATION, BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE,
        BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION, BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION,
        BuiltInParameter.START_EXTENSION, BuiltInParameter.END_EXTENSION, BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM,
        BuiltInParameter.ROOF_BASE_LEVEL_OFFSET_PARAM, BuiltInParameter.WALL_KEY_REF_PARAM, BuiltInParameter.WALL_HEIGHT_TYPE
    };

    private static readonly string[] GeneratedNamedParameters = { "Cross-Section Rotation", "BP Offset" };

    public string Compute(Element element)
    {
        var text = new StringBuilder();
        text.Append("type=").Append(element.GetTypeId()?.ToString());
        // Elements with no location, or a location that is neither a point nor a curve, add
        // nothing here.
        switch (element.Location)
        {
            case LocationPoint point:
                text.Append("|point=").Append(Format(point.Point)).Append("|rotation=").Append(Format(point.Rotation));
                break;
            case LocationCurve curve:
                // Only the end points count, so reshaping a curve between fixed ends leaves the
                // text unchanged.
                text.Append("|curve=").Append(Format(curve.Curve.GetEndPoint(0))).Append(';').Append(Format(curve.Curve.GetEndPoint(1)));
                break;
        }

        // A parameter the element lacks still appends its name and an equals sign, with nothing
        // after it.
        foreach (var parameter in GeneratedParameters)
            text.Append('|').Append(parameter).Append('=').Append(element.get_Parameter(parameter)?.AsValueString());
        foreach (var name in GeneratedNamedParameters)
            text.Append('|').Append(name).Append('=').Append(element.LookupParameter(name)?.AsValueString());
        return text.ToString();
    }

    private static string Format(XYZ point) => string.Join(",", new[] { point.X, point.Y, point.Z }.Select(Format));

    /// <summary>
    /// For example, 1.23456789 becomes 1.234568.
    /// </summary>
    private static string Format(double value) => value.ToString("F6", CultureInfo.InvariantCulture);
}
