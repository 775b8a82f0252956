namespace ControlSuiteDomain.Entities.Recordings;

/// <summary>
/// Validation checker that is used to validate the input into RecordingDetails.cs
/// </summary>
public interface IRecordingDetailsValidityChecker
{
    /// <summary>
    /// Validation check for output directory
    /// </summary>
    public bool ValidateOutputDirectory(string text);

    /// <summary>
    /// Validation check for investigation name.
    /// </summary>
    public bool ValidateInvestigationName(string text);

    /// <summary>
    /// Validation check for sample id.
    /// </summary>
    public bool ValidateSampleId(string text);

    /// <summary>
    /// Validation check for nanopore id.
    /// </summary>
    public bool ValidateNanoporeId(string text);

    /// <summary>
    /// Validation check for dilution.
    /// </summary>
    public bool ValidateDilution(int? dilution);

    /// <summary>
    /// Validation check for concentration.
    /// </summary>
    public bool ValidateConcentration(double? concentration);

    /// <summary>
    /// Validation check for electrolyte types.
    /// </summary>
    public bool ValidateElectrolyte(string text);

    /// <summary>
    /// Validation check for size.
    /// </summary>
    public bool ValidateSize(int? size);

    /// <summary>
    /// Validates a string with the given restrictions.
    /// </summary>
    public bool ValidateText(bool pathAllowed, bool numeric, bool alphabetic, string text);
}
