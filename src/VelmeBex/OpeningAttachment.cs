using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace VelmeBex
{
    /// <summary>
    /// A door or window placed on a wall grid (<see cref="GridId"/>), in the span named by
    /// <see cref="PerpendicularGrid1"/> ("span N (Grid A-B)", or a grid id), at <see cref="Offset"/> mm from that span's first grid.
    /// </summary>
    public class OpeningAttachment : INotifyPropertyChanged
    {
        private string _gridId;
        private string _perpendicularGrid1;
        private double _offset;
        private string _openingFamily;
        private string _openingType;
        private string _framingFamily;
        private string _framingType;
        private double _headerHeight;
        private string _studsQty;
        private string _headerQty;
        private string _headerOrientation;
        private CustomOpeningType _customOpeningType;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A new random id for each instance. It does not raise a change event.
        /// </summary>
        public string SourceId { get; set; } = Guid.NewGuid().ToString("N");

        [DisplayName("Grid")]
        public string GridId { get => _gridId; set => Set(ref _gridId, value); }

        [DisplayName("Span")]
        public string PerpendicularGrid1 { get => _perpendicularGrid1; set => Set(ref _perpendicularGrid1, value); }

        [DisplayName("Offset")]
        public double Offset { get => _offset; set => Set(ref _offset, value); }

        [DisplayName("Opening Family")]
        public string OpeningFamily { get => _openingFamily; set => Set(ref _openingFamily, value); }

        [DisplayName("Opening Type")]
        public string OpeningType { get => _openingType; set => Set(ref _openingType, value); }

        [DisplayName("Framing Family")]
        public string FramingFamily { get => _framingFamily; set => Set(ref _framingFamily, value); }

        [DisplayName("Framing Type")]
        public string FramingType { get => _framingType; set => Set(ref _framingType, value); }

        [DisplayName("Header Height")]
        public double HeaderHeight { get => _headerHeight; set => Set(ref _headerHeight, value); }

        [DisplayName("Studs")]
        public string StudsQty { get => _studsQty; set => Set(ref _studsQty, value); }

        [DisplayName("Headers")]
        public string HeaderQty { get => _headerQty; set => Set(ref _headerQty, value); }

        [DisplayName("Header Orientation")]
        public string HeaderOrientation { get => _headerOrientation; set => Set(ref _headerOrientation, value); }

        [DisplayName("Custom Opening")]
        public CustomOpeningType CustomOpeningType { get => _customOpeningType; set => Set(ref _customOpeningType, value); }

        /// <summary>
        /// Distance in mm from the first of <paramref name="grids"/> to the opening: the spacings of the grids
        /// before the span's first grid, plus the offset.
        /// </summary>
        public double GetOpeningLocationFromZero(IEnumerable<CB_Grid> grids)
        {
            // Takes the text between "(Grid " and the first hyphen, so "span 2 (Grid B-C)" gives
            // "B". Text without that form is used whole as the grid id.
            var span = Regex.Match(PerpendicularGrid1 ?? string.Empty, @"\(Grid\s+(?<first>[^-\s]+)-");
            string firstGridId = span.Success ? span.Groups["first"].Value : PerpendicularGrid1;
            var ordered = grids.ToList();
            // The id must match exactly, including case.
            int index = ordered.FindIndex(grid => grid.Id == firstGridId);
            // Sums the spacing of each grid before the span's first grid. For grids A and B at
            // 6000 each, span B-C and offset 500, the result is 6000 + 500 = 6500. An unknown grid
            // gives index -1, so the result is just the offset.
            return ordered.Take(Math.Max(index, 0)).Sum(grid => grid.Spacing) + Offset;
        }

        /// <summary>
        /// Uses the grid's Set rule: an equal value raises nothing.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null) =>
            CB_Grid.Set(this, PropertyChanged, ref field, value, name);
    }

    /// <summary>A door or window type made for one opening: a new type of <see cref="FamilyName"/>, sized in mm.</summary>
    public class CustomOpeningType
    {
        public CustomOpeningType(string name, double width, double height, string familyName)
        {
            Name = name;
            Width = width;
            Height = height;
            FamilyName = familyName;
        }

        public string Name { get; }
        public double Width { get; }
        public double Height { get; }
        public string FamilyName { get; }

        public override string ToString() => $"{Name} ({Width} x {Height})";
    }
}
