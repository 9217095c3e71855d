/*
 * Checks an extraction configuration and collects every problem as a message, rather than stopping
 * at the first one. Validate first reports required field ids that no field has, then checks each
 * alias of each field, and wraps the list in a RuleValidationResult that is valid only when the
 * list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VelmeBex.DocumentImport.Core
{
    public sealed class RuleValidationResult
    {
        public RuleValidationResult(IReadOnlyList<string> errors)
        {
            Errors = errors;
        }

        public bool IsValid => Errors.Count == 0;
        public IReadOnlyList<string> Errors { get; }
    }

    public sealed class ExtractionRuleEngine
    {
        /// <summary>Checks that the required fields exist and that each alias can be used.</summary>
        public RuleValidationResult Validate(ExtractionConfig config, IEnumerable<string> requiredFieldIds)
        {
            var errors = new List<string>();
            // Field ids are compared ignoring case, so a required "Date" is satisfied by a field
            // named "DATE".
            foreach (string fieldId in requiredFieldIds)
            {
                if (!config.Fields.Any(field => string.Equals(field.FieldId, fieldId, StringComparison.OrdinalIgnoreCase)))
                    errors.Add($"Required field '{fieldId}' is missing.");
            }

            foreach (FieldRule field in config.Fields)
            {
                foreach (AliasRule alias in field.Aliases)
                {
                    // Messages name an alias by its Order, so two aliases with the same order read
                    // the same in the list.
                    string name = $"Field '{field.FieldId}', alias {alias.Order}";
                    if (string.IsNullOrWhiteSpace(alias.Pattern))
                    {
                        errors.Add($"{name}: the pattern is empty.");
                        // An empty pattern skips the regex and region checks for that alias.
                        continue;
                    }

                    if (alias.Kind == RuleKind.Regex)
                    {
                        try
                        {
                            // The regex is built only to see whether it parses, using the same
                            // case option the alias asks for.
                            _ = new Regex(alias.Pattern, alias.IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
                        }
                        catch (ArgumentException ex)
                        {
                            errors.Add($"{name}: the regular expression is invalid ({ex.Message}).");
                        }
                    }

                    // The rule runs one way: a Region alias needs Region mode, while a Literal or
                    // Regex alias in Region mode passes.
                    if (alias.Kind == RuleKind.Region && alias.Mode != ExtractionMode.Region)
                        errors.Add($"{name}: a Region alias must use the Region mode.");
                }
            }

            return new RuleValidationResult(errors);
        }
    }
}
