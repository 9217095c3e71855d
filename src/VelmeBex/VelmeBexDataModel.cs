/*
 * Holds the input settings as plain property bags, grouped by topic into project, architectural,
 * portal, connection, purlin, girt, wind post and bracing sections. VelmeBexDataModel aggregates
 * one instance of each section along with the X/Y grid and opening attachment collections, whose
 * element types match those OpeningsWindow receives. Its constructor creates every section and the
 * collections are initialized inline, so none is null after construction. The other classes carry
 * no logic.
 */
using System.Collections.ObjectModel;

namespace VelmeBex
{
    /// <summary>
    /// Top-level aggregate; sections can be replaced through their public setters after
    /// construction.
    /// </summary>
    public class VelmeBexDataModel
    {
        public ProjectInformation ProjectInfo { get; set; }
        public ArchiticturalInfo ArchiticturalInfo { get; set; }
        /// <summary>
        /// EndPortal and MainPortal share the Portal shape, so each holds its own independent
        /// family and type names and flags.
        /// </summary>
        public Portal EndPortal { get; set; }
        public Portal MainPortal { get; set; }
        public Connections Connections { get; set; }
        public Purlins Purlins { get; set; }
        public Girts Girts { get; set; }
        public WindPost WindPost { get; set; }
        public Bracing Bracing { get; set; }
        /// <summary>
        /// Collections start empty rather than null, so callers can add to them or bind to them
        /// without checks.
        /// </summary>
        public ObservableCollection<CB_Grid> XGrids { get; set; } = new ObservableCollection<CB_Grid>();
        public ObservableCollection<CB_Grid> YGrids { get; set; } = new ObservableCollection<CB_Grid>();
        public ObservableCollection<OpeningAttachment> OpeningAttachment { get; set; } = new ObservableCollection<OpeningAttachment>();


        /// <summary>
        /// Creating each section here lets nested properties be set directly, such as
        /// Purlins.PurlinSpacing, without null checks.
        /// </summary>
        public VelmeBexDataModel()
        {
            ProjectInfo = new ProjectInformation();
            ArchiticturalInfo = new ArchiticturalInfo();
            EndPortal = new Portal();
            MainPortal = new Portal();
            Connections = new Connections();
            Purlins = new Purlins();
            Girts = new Girts();
            WindPost = new WindPost();
            Bracing = new Bracing();
        }
    }

    /// <summary>
    /// Groups the same three portal-related sections as the aggregate, but has no constructor, so
    /// each property stays null until it is assigned.
    /// </summary>
    public class PortalFrames
    {
        public Portal EndPortal { get; set; }
        public Portal MainPortal { get; set; }
        public Connections Connections { get; set; }
    }

    /// <summary>
    /// Free-text project details, all strings with no validation.
    /// </summary>
    public class ProjectInformation
    {
        //ProjectInfo
        public string ProjectName { get; set; }
        public string ProjectNumber { get; set; }
        public string ProjectAddress { get; set; }
        public string CustomerName { get; set; }
        public string ProjectType { get; set; }
    }

    /// <summary>
    /// Numeric fields are plain doubles with no units fixed here; the cladding, gutter, slab and
    /// skylight selections are kept as strings.
    /// </summary>
    public class ArchiticturalInfo
    {
        // ArchitecturalInput
        public double OverhangToFront { get; set; }
        public double OverhangToBack { get; set; }
        public bool IsGable { get; set; }
        public double KneeHeight { get; set; }
        public double GroundLevel { get; set; }
        public double RoofPitch { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double OffsetZ { get; set; }
        public double EndWallPacking { get; set; }
        public double SideWallPacking { get; set; }
        public double RafterPacking { get; set; }
        public double GridMarkOffset { get; set; }
        public double VerminGap { get; set; }
        public string GutterType { get; set; }
        public string WallCladdingType { get; set; }
        public string RoofCladdingType { get; set; }
        public string SkyLightType { get; set; }
        public string RoofCladdingThick { get; set; }
        public string WallCladdingThick { get; set; }
        public string SlabType { get; set; }
        public string SlabEdgeType { get; set; }
    }

    /// <summary>
    /// Rafter and column members are named by family and type strings; the two booleans are
    /// independent flags.
    /// </summary>
    public class Portal
    {
        public string RafterFamily { get; set; }
        public string RafterType { get; set; }
        public string ColumnFamily { get; set; }
        public string ColumnType { get; set; }
        public bool IsSingleRafter { get; set; }
        public bool IsSingleColumn { get; set; }

    }

    /// <summary>
    /// Plate connections are named by family only, with no type field, unlike the member sections.
    /// </summary>
    public class Connections
    {
        public string ApexPlateFamilyName { get; set; }
        public string KneePlateFamilyName { get; set; }
        public string BasePlateFamilyName { get; set; }
        public bool IsRafterToKneeCorner { get; set; }
        public bool IsUsingColumnNestedConnections { get; set; }
        public bool IsUsingRafterNestedConnections { get; set; }
        public bool IsApexConnectionPerEachFamily { get; set; }
        public bool IsKneeConnectionPerEachFamily { get; set; }
        public bool IsBasePlateConnectionPerEachFamily { get; set; }
        public double RafterToRafterMemberSpacing { get; set; }
        public double ColumnToRafterMemberSpacing { get; set; }

    }

    /// <summary>
    /// Purlin settings pair family and type names for regular, edge and blocking members, alongside
    /// spacing values and option flags.
    /// </summary>
    public class Purlins
    {
        public string PurlinFamilyName { get; set; }
        public string PurlinFamilyType { get; set; }
        public string EdgePurlinFamilyName { get; set; }
        public string EdgePurlinFamilyType { get; set; }
        public string PurlinBlockingFamilyName { get; set; }
        public string PurlinBlockingFamilyType { get; set; }
        public string EndConnectionFamily { get; set; }
        public bool EdgePurlinSameAsPurlin { get; set; }
        public bool IsBlockingExist { get; set; }
        public bool IsSameAsPurlins { get; set; }
        public bool IsBetRafters { get; set; }
        public bool IsLowerFace { get; set; }
        public double PurlinSpacing { get; set; }
        public double PurlinBlockingSpacing { get; set; }
        public double ApexSpacing { get; set; }
        public double TopSpacing { get; set; }
        public double BottomSpacing { get; set; }
        public double PurlinEndGap_Lap { get; set; }
    }

    /// <summary>
    /// Mirrors the purlin section for wall girts, with extra placement flags and a Girt1_2_Spacing
    /// value.
    /// </summary>
    public class Girts
    {
        public string GirtFamilyName { get; set; }
        public string GirtFamilyType { get; set; }
        public string GirtBlockingFamilyName { get; set; }
        public string GirtBlockingFamilyType { get; set; }
        public string EndConnectionFamily { get; set; }
        public bool IsBlockingExist { get; set; }
        public bool IsSameAsGirts { get; set; }
        public bool IsBetColumns { get; set; }
        public bool IsOverEnd { get; set; }
        public bool IsOverSide { get; set; }
        public bool IsPrecise { get; set; }
        public double GirtSpacing { get; set; }
        public double GirtBlockingSpacing { get; set; }
        public double Girt1_2_Spacing { get; set; }
        public double TopSpacing { get; set; }
        public double BottomSpacing { get; set; }
        public double GirtEndGap_Lap { get; set; }
    }

    /// <summary>
    /// Wind post member family/type plus a base plate family name and two placement flags.
    /// </summary>
    public class WindPost
    {
        public string PostFamilyName { get; set; }
        public string PostFamilyType { get; set; }
        public string BasePlateFamilyName { get; set; }
        public bool IsSingleWindPost { get; set; }
        public bool IsToEndGrids { get; set; }
    }

    /// <summary>
    /// Bracing is identified only by one family and type name pair.
    /// </summary>
    public class Bracing
    {
        public string BracingFamily { get; set; }
        public string BracingType { get; set; }
    }
}
