using System.Collections.Generic;

namespace VelmeBex.DocumentImport.Core
{
    /// <summary>A field to extract and the aliases that find it.</summary>
    public sealed class FieldRule
    {
        /// <summary>
        /// Compared to required field ids ignoring case.
        /// </summary>
        public string FieldId { get; set; } = string.Empty;
        public List<AliasRule> Aliases { get; set; } = new List<AliasRule>();
    }

    public sealed class ExtractionConfig
    {
        public List<FieldRule> Fields { get; set; } = new List<FieldRule>();
    }
}
