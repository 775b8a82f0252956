namespace ControlSuiteDomain.Entities.Recordings;

using System;
using System.Collections.Generic;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Services;

/// <summary>
/// Summary of the recording details class.
/// </summary>
public interface IRecordingDetails
{
    /// <summary>
    /// Check for all validity conditions.
    /// </summary>
    bool IsValid { get; }

    /// <summary>
    /// Name of the investigation.
    /// </summary>
    string InvestigationName { get; set; }

    /// <summary>
    /// Identifier of the sample.
    /// </summary>
    string SampleId { get; set; }

    /// <summary>
    /// Identifier of the nanopore.
    /// </summary>
    string NanoporeId { get; set; }

    /// <summary>
    /// Dilution of the sample.
    /// </summary>
    int? Dilution { get; set; }

    /// <summary>
    /// Particle diameter, required when no sample is selected.
    /// </summary>
    int? ParticleDiameter { get; set; }

    /// <summary>
    /// Raw concentration, required when no sample is selected.
    /// </summary>
    double? RawConcentration { get; set; }

    /// <summary>
    /// The default type of electrolyte used in recordings.
    /// </summary>
    string DefaultElectrolyteType { get; set; }

    /// <summary>
    /// This string represents the selected electrolyte type that is to be recorded. It should be a member of ElectrolyteTypes.
    /// </summary>
    string SelectedElectrolyteType { get; set; }

    /// <summary>
    /// A list of possible electrolytes types.
    /// </summary>
    IEnumerable<string> ElectrolyteTypes { get; set; }

    /// <summary>
    /// Directory the recording is written to.
    /// </summary>
    string OutputDirectoryPath { get; set; }

    /// <summary>
    /// True when a sample is selected rather than a calibration.
    /// </summary>
    bool IsSampleSelected { get; set; }

    /// <summary>
    /// The current state of the recording workflow.
    /// </summary>
    RecordingState CurrentRecordingState { get; set; }

    /// <summary>
    /// Timer for the current trace analysis session.
    /// </summary>
    ITraceAnalysisSessionTimer CurrentSessionTimer { get; }

    /// <summary>
    /// Event published when the recording state changes.
    /// </summary>
    event EventHandler RecordingStateChanged;

    /// <summary>
    /// Event published when the slider button value changes.
    /// </summary>
    event EventHandler<bool> SliderButtonChanged;

    /// <summary>
    /// Event published when the list of electrolyte types changes
    /// </summary>
    event EventHandler<IEnumerable<string>> ElectrolyteTypesChanged;

    /// <summary>
    /// Event published when the selected electrolyte type changes
    /// </summary>
    event EventHandler<string> SelectedElectrolyteTypeChanged;
}
