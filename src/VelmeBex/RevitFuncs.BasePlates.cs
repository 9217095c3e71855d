/*
 * Places a base plate family instance as a structural footing at a column point, optionally
 * rotating it about the vertical axis, hiding its bolts and setting its offset from the column
 * depth. A separate helper picks one face of a column.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace VelmeBex
{
    internal partial class RevitFuncs
    {
        #region Column Face / Base Plate helpers

        private Face GetColumnFace(FamilyInstance Column)
        {
            // Gives null when the column yields no faces.
            return GetColumnFaces(Column).FirstOrDefault();
        }

        private void CreateBasePlate(FamilySymbol BasePlateFamilySymbol, XYZ ColumnPointLocation,
            double ColumnDepthInFeet, double angleOfRotation = 0, bool IsBoltVisible = true)
        {
            if (BasePlateFamilySymbol == null) return;
            if (_velmeBexDataModel.Connections.IsUsingColumnNestedConnections) return;

            var basePlate = _doc.Create.NewFamilyInstance(
                ColumnPointLocation,
                BasePlateFamilySymbol,
                StructuralType.Footing);

            // Rotation pivots on the insertion point, so the plate stays centred on the column.
            if (angleOfRotation != 0)
                Helpers.RotateElement(_doc, basePlate, ColumnPointLocation, angleOfRotation, RotateAround.Z_Axis);

            // Yes/no parameters take 0 for off; a family without this parameter is left unchanged.
            if (!IsBoltVisible)
                basePlate.LookupParameter("BoltVisible")?.Set(0);

            // Half the column depth, so a 2 ft deep column gives a 1 ft offset.
            basePlate.LookupParameter("BP Offset")?.Set(ColumnDepthInFeet / 2);
        }

        #endregion
    }
}
