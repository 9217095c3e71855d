namespace VelmeBex.DocumentImport.Core
{
    /// <summary>How an alias pattern is matched.</summary>
    public enum RuleKind
    {
        /// <summary>
        /// A Region kind must be paired with Region mode, otherwise validation reports it.
        /// </summary>
        Literal,
        Regex,
        Region
    }

    /// <summary>Whether an alias reads plain text or a layout region.</summary>
    public enum ExtractionMode
    {
        Text,
        Region
    }

    /// <summary>Where an alias reads from.</summary>
    public enum RuleSource
    {
        Layout
    }

    /// <summary>One alias (a way to find a field's value) of an extraction field.</summary>
    public sealed class AliasRule
    {
        public string Pattern { get; set; } = string.Empty;
        public RuleKind Kind { get; set; }
        public ExtractionMode Mode { get; set; }
        public RuleSource Source { get; set; }
        /// <summary>
        /// Used to name the alias in validation messages.
        /// </summary>
        public int Order { get; set; }
        /// <summary>
        /// Applied when the pattern is compiled as a regular expression.
        /// </summary>
        public bool IgnoreCase { get; set; }
    }
}
