/*
 * Plain data holders for shed faces and their openings. A face has a type and a list of openings.
 * Each opening is given by two points, header and sill heights, and an opening type.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
namespace VelmeBex
{
    internal class ShedFace
    {
        public ShedFaceType shedFaceType { get; set; }
        public List<OpeningInfo> openingList { get; set; }
    }
    internal class OpeningInfo
    {
        public OpeningInfo(XYZ p1, XYZ p2, double headerheight, double sillheight, OpeningType openingType)
        {            
            this.p1 = p1;
            this.p2 = p2;
            this.headerheight = headerheight;
            this.sillheight = sillheight;
            this.openingType = openingType;
        }
        /// <summary>
        /// Same as the first constructor, but it also records which face the opening belongs to;
        /// the first constructor leaves shedFaceType at its default.
        /// </summary>
        public OpeningInfo(XYZ p1, XYZ p2, double headerheight, double sillheight, OpeningType openingType, ShedFaceType shedFaceType)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.headerheight = headerheight;
            this.sillheight = sillheight;
            this.openingType = openingType;
            this.shedFaceType = shedFaceType;
        }
        public XYZ p1 { get; set; }
        public XYZ p2 { get; set; }
        public OpeningType openingType { get; set; }
        public double headerheight { get; set; }
        public double sillheight { get; set; }        
        public ShedFaceType shedFaceType { get; set; }
    }
}
