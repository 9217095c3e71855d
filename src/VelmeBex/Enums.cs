/*
 * Declares small enums used across the add-in: length display units, rotation axes, purlin and
 * opening kinds, theme choice, shed faces and roof plan side.
 */
namespace VelmeBex
{
    public enum LengthDisplayFormat
    {
        Millimeters,
        DecimalFeet,
        DecimalInches,
        FeetAndInches
    }

    internal enum RotateAround
    {
        X_Axis,
        Y_Axis,
        Z_Axis
    }

    internal enum PurlinType
    {
        Normal,
        Edge,
        OverHang,
    }

    internal enum OpeningType
    {
        Window,
        Door
    }

    public enum ThemePreference
    {
        System,
        Dark,
        Light
    }
    /// <summary>
    /// The West and East values key the girt dictionary read by the wind post calculator.
    /// </summary>
    internal enum ShedFaceType
    {
        North,
        South,

        East,
        West
    }

    internal enum RoofPlanLocation
    {
        Top,
        Bottom
    }
}
