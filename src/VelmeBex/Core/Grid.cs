using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VelmeBex.Core
{
    /// <summary>
    /// One grid row of the form (used as CB_Grid): its id, the spacing to the next grid in mm,
    /// and what is added on it. Edited in a DataGrid, so every change is announced.
    /// </summary>
    public class Grid : INotifyPropertyChanged
    {
        private string _id;
        private double _spacing;
        private bool _addSkyLight;
        private bool _addWallBracing;
        private bool _addRoofBracing;

        /// <summary>
        /// Spacing starts at 0 and all add flags start false.
        /// </summary>
        public Grid(string id)
        {
            _id = id;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [DisplayName("Grid")]
        public string Id { get => _id; set => Set(ref _id, value); }

        /// <summary>Stable identity of the row across renames, used to track its generated grid.</summary>
        public string SourceId { get; set; } = Guid.NewGuid().ToString("N");

        [DisplayName("Spacing")]
        public double Spacing { get => _spacing; set => Set(ref _spacing, value); }

        [DisplayName("Add SkyLight")]
        public bool AddSkyLight { get => _addSkyLight; set => Set(ref _addSkyLight, value); }

        [DisplayName("Add Wall Bracing")]
        public bool AddWallBracing { get => _addWallBracing; set => Set(ref _addWallBracing, value); }

        [DisplayName("Add Roof Bracing")]
        public bool AddRoofBracing { get => _addRoofBracing; set => Set(ref _addRoofBracing, value); }

        /// <summary>
        /// Shared so other row classes follow the same rule. An equal value changes nothing and
        /// raises no event, so rebinding the same value does not signal a change. Equals(object,
        /// object) accepts nulls.
        /// </summary>
        internal static void Set<T>(object sender, PropertyChangedEventHandler handler, ref T field, T value, string name)
        {
            if (Equals(field, value))
                return;
            field = value;
            handler?.Invoke(sender, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the event names that property.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null) =>
            Set(this, PropertyChanged, ref field, value, name);
    }
}
