/*
 * Groups five lists of element types (walls, roofs, gutters, floors and slab edges) so they can be
 * passed around and filled as one object.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace VelmeBex
{
    internal class SystemFamilyTypes
    {
        public List<WallType> WallTypes { get; set; } = new List<WallType>();
        public List<RoofType> RoofTypes { get; set; } = new List<RoofType>();
        public List<GutterType> GutterTypes { get; set; } = new List<GutterType>();
        public List<FloorType> FloorTypes { get; set; } = new List<FloorType>();
        public List<SlabEdgeType> SlabEdgeTypes { get; set; } = new List<SlabEdgeType>();

        /// <summary>
        /// Stores the given lists by reference, replacing the empty defaults; a null argument
        /// leaves that property null.
        /// </summary>
        public SystemFamilyTypes(List<WallType> WallTypes, List<RoofType> RoofTypes, List<GutterType> GutterTypes,
            List<FloorType> FloorTypes, List<SlabEdgeType> SlabEdgeTypes)
        {
            this.WallTypes = WallTypes;
            this.RoofTypes = RoofTypes;
            this.GutterTypes = GutterTypes;
            this.FloorTypes = FloorTypes;
            this.SlabEdgeTypes = SlabEdgeTypes;
        }

        /// <summary>
        /// Keeps the five initialised empty lists, so a default instance starts with no null
        /// collections.
        /// </summary>
        public SystemFamilyTypes()
        {
        }
    }
}
