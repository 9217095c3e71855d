/*
 * Carries one tooltip's editable fields; each starts empty rather than null, so a new instance is
 * a blank entry.
 */
using System.Collections.Generic;

namespace VelmeBex.Help
{
    public sealed class TooltipContent
    {
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public string Media { get; set; } = string.Empty;
        public List<string> AlsoApplyTo { get; set; } = new List<string>();
    }
}
