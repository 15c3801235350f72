/*
 * Three DataAnnotations property attributes that validate text: required, free of characters
 * invalid in file names, and free of a given substring. Each passes a fixed error message to its
 * base constructor. The forbidden-text attribute may be repeated on one property, one text each.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace BRAVEBEX.Definitions.Attributes
{
    /// <summary>The text must not be empty or blank.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FieldRequiredAttribute : ValidationAttribute
    {
        public FieldRequiredAttribute() : base("This field is required.") { }

        /// <summary>
        /// A non-string value passes unless it is null; a string fails when it is null, empty or
        /// whitespace only, e.g. "  " is invalid.
        /// </summary>
        public override bool IsValid(object? value) => value is not string text ? value is not null : !string.IsNullOrWhiteSpace(text);
    }

    /// <summary>The text contains no character that is invalid in a file name.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ValidFileNameCharsAttribute : ValidationAttribute
    {
        /// <summary>
        /// Fetched once per type from the platform; which characters are listed depends on the
        /// operating system.
        /// </summary>
        static readonly char[] InvalidChars = Path.GetInvalidFileNameChars();

        public ValidFileNameCharsAttribute() : base("The name contains characters that are not allowed in file names.") { }

        /// <summary>
        /// Null and non-string values pass; only a string containing one of the listed characters
        /// fails.
        /// </summary>
        public override bool IsValid(object? value) => value is not string text || text.IndexOfAny(InvalidChars) < 0;
    }

    /// <summary>The text does not contain the given text (case-insensitive).</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ForbiddenTextAttribute : ValidationAttribute
    {
        public ForbiddenTextAttribute(string forbiddenText) : base($"The name must not contain \"{forbiddenText}\".")
        {
            ForbiddenText = forbiddenText;
        }

        public string ForbiddenText { get; }

        /// <summary>
        /// Null and non-strings pass; e.g. with forbidden text "tmp", "MyTMPfile" fails because the
        /// comparison ignores case.
        /// </summary>
        public override bool IsValid(object? value) =>
            value is not string text || !text.Contains(ForbiddenText, StringComparison.OrdinalIgnoreCase);
    }
}
