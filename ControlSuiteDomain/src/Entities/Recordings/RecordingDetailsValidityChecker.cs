namespace ControlSuiteDomain.Entities.Recordings;
using System;
using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// Validation checker that is used to validate the input into RecordingDetails.cs
/// </summary>
public class RecordingDetailsValidityChecker : IRecordingDetailsValidityChecker
{
    /// <summary>
    /// Validates a string with useful restrictions.
    /// <param name="pathAllowed">Whether path characters are allowed or not.</param>
    /// <param name="numeric">Whether the text can be numeric or not.</param>
    /// <param name="alphabetic">Whether the text can be alphabetic or not</param>
    /// <param name="text">The text to be validated.</param>
    /// </summary>
    public bool ValidateText(bool pathAllowed, bool numeric, bool alphabetic, string text)
    {
        // Leading or trailing whitespace fails, so " abc" and "abc " are rejected while "a b"
        // passes this step.
        if (string.IsNullOrWhiteSpace(text) || text.Trim() != text)
        {
            return false;
        }

        // The flags are checked in priority order, pathAllowed first, so only the first true flag
        // applies; all false always returns false.
        if (pathAllowed)
        {
            char[] invalidChars = Path.GetInvalidPathChars();
            // The invalid path characters are inserted unescaped into the character class.
            string fullPattern = @"^[^" + new string(invalidChars) + @"]+$";
            return Regex.IsMatch(text, fullPattern);
        }

        else if (numeric)
        {
            // Accepts unsigned decimals with optional exponent, e.g. "12", "1.5", "3e-4"; rejects
            // "-1", ".5" and "1.".
            string pattern = @"^[0-9]+(\.[0-9]+)?([eE][+-]?[0-9]+)?$";
            return Regex.IsMatch(text, pattern);
        }

        else if (alphabetic)
        {
            // Also bans slashes and dots, so an identifier like "run.1" or "a/b" is rejected.
            string pattern = Regex.Escape(new string(Path.GetInvalidFileNameChars()) + "/\\.");
            string fullPattern = @"^[^" + pattern + @"]+$";
            return Regex.IsMatch(text, fullPattern);
        }

        return false;
    }

    public bool ValidateOutputDirectory(string text) => ValidateText(true, false, false, text);

    public bool ValidateInvestigationName(string text) => ValidateText(false, false, true, text);

    public bool ValidateSampleId(string text) => ValidateText(false, false, true, text);

    public bool ValidateNanoporeId(string text) => ValidateText(false, false, true, text);

    /// <summary>
    /// Null, zero and negative values all fail.
    /// </summary>
    public bool ValidateDilution(int? dilution) => dilution is not null && dilution > 0;

    public bool ValidateConcentration(double? concentration) => concentration is not null && concentration > 0;

    /// <summary>
    /// Brackets and braces are rejected on top of the identifier rules, so "NaCl (1M)" fails.
    /// </summary>
    public bool ValidateElectrolyte(string text) => ValidateText(false, false, true, text) && 
                                                    text.IndexOfAny(new char[] { '(', ')', '{', '}', '[', ']' }) == -1;


    public bool ValidateSize(int? size) => size is not null && size > 0;
}
