// Stand-in for Revit's API (RevitAPI.dll): Document.Create, which places family instances and the sweeps hosted
// on roof and slab edges in the in-memory document. Not Autodesk's code.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly DB.Document _document;

        internal Document(DB.Document document)
        {
            _document = document;
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            Place(new FamilyInstance(symbol, level, structuralType), "point", location);

        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            Place(new FamilyInstance(symbol, level, structuralType), "curve", curve);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) =>
            Place(new FamilyInstance(symbol, null, structuralType), "point", location);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType)
        {
            var instance = new FamilyInstance(symbol, level, structuralType);
            instance.Put("host", host.Id);
            return Place(instance, "point", location);
        }

        public Gutter NewGutter(GutterType gutterType, Reference reference) => new Gutter(gutterType, reference);

        public SlabEdge NewSlabEdge(SlabEdgeType slabEdgeType, Reference reference) => new SlabEdge(slabEdgeType, reference);

        public Fascia NewFascia(FasciaType fasciaType, Reference reference) => new Fascia(fasciaType, reference);

        public FootPrintRoof NewFootPrintRoof(CurveArray footPrint, Level level, RoofType roofType, out ModelCurveArray footPrintToModelCurvesMapping)
        {
            var roof = new FootPrintRoof(_document, footPrint.Items, level, roofType);
            footPrintToModelCurvesMapping = new ModelCurveArray();
            for (int i = 0; i < footPrint.Items.Count; i++)
                footPrintToModelCurvesMapping.Items.Add(new ModelCurve(i));
            return roof;
        }

        /// <summary>
        /// Nothing here checks for an open transaction, whereas Revit throws when a document is
        /// modified outside one.
        /// </summary>
        private FamilyInstance Place(FamilyInstance instance, string key, object location)
        {
            instance.Put(key, location);
            return _document.Add(instance);
        }
    }
}
