/*
 * Holds the tooltip data: content per element name, a string-to-string Icons map, default content,
 * and two delay settings whose getters keep them in range. Each dictionary created by its
 * initializer compares keys case-insensitively, so "SaveButton" and "savebutton" name one entry.
 */
using System.Collections.Generic;

namespace VelmeBex.Help
{
    public sealed class TooltipCatalog
    {
        public const int DefaultHoverDelayMs = 500;
        public const int MinHoverDelayMs = 0;
        public const int MaxHoverDelayMs = 2000;
        public const int DefaultMediaRevealDelayMs = 2500;
        public const int MinMediaRevealDelayMs = 0;
        public const int MaxMediaRevealDelayMs = 10000;
        public int SchemaVersion { get; set; } = 3;
        /// <summary>Delay before tooltips appear after the pointer hovers a control (milliseconds).</summary>
        public int HoverDelayMs { get; set; } = DefaultHoverDelayMs;
        public int MediaRevealDelayMs { get; set; } = DefaultMediaRevealDelayMs;
        public Dictionary<string, string> Icons { get; set; } = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, TooltipContent> Entries { get; set; } = new Dictionary<string, TooltipContent>(System.StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, TooltipContent> Defaults { get; set; } = new Dictionary<string, TooltipContent>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The low side falls back to the default rather than the bound: -100 gives 500, 3000 gives
        /// the maximum 2000, and 750 is returned as is.
        /// </summary>
        public int GetClampedHoverDelayMs()
        {
            if (HoverDelayMs < MinHoverDelayMs) return DefaultHoverDelayMs;
            if (HoverDelayMs > MaxHoverDelayMs) return MaxHoverDelayMs;
            return HoverDelayMs;
        }

        /// <summary>
        /// Same rule over 0 to 10000: -1 gives 2500 and 12000 gives 10000.
        /// </summary>
        public int GetClampedMediaRevealDelayMs()
        {
            if (MediaRevealDelayMs < MinMediaRevealDelayMs) return DefaultMediaRevealDelayMs;
            if (MediaRevealDelayMs > MaxMediaRevealDelayMs) return MaxMediaRevealDelayMs;
            return MediaRevealDelayMs;
        }
    }
}
