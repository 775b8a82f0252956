/*
 * Checks domain rules directly on small objects, with no program running: device setting limits
 * and their text forms, the blockade rate and its windows, the circular sample buffer, recording
 * detail validation and axis zoom steps. Each test builds a fresh object, drives it through its
 * public members and events, and asserts the results. Event handlers collect values into lists or
 * counters, so the last reported value can be compared with the current property. RecordingDetails
 * needs interfaces; Fake supplies them as a DispatchProxy that answers every member from a
 * dictionary keyed by member name.
 */
using System.Reflection;
using ControlSuiteApplication.ViewModels;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Entities.Users;
using ControlSuiteDomain.Services;
using ControlSuiteDomain.Services.Events;
using ControlSuiteDomain.Services.Users;
using ControlSuiteDomain.ValueObjects;
using RpsCommonDomain.TraceAnalysis.DataStructures;

namespace ControlSuite.Tests;

// Rules of the domain (001) that the device, plot and recording jobs rest on.
public class DomainTests
{
    /// <summary>
    /// The rows treat pressure at its ±2500 Pa edge and voltage at its ±2000 mV edge as valid, one
    /// past either edge as invalid, and 1 000 000 Hz as an unknown rate even with zero targets.
    /// </summary>
    [Theory]
    [InlineData(2500, -2000, 250000u, true)]
    [InlineData(-2500, 2000, 125000u, true)]
    [InlineData(2501, 0, 250000u, false)]
    [InlineData(0, -2001, 250000u, false)]
    [InlineData(0, 0, 1000000u, false)]
    public void DeviceSettings_AreValidOnlyWithinLimitsAndAtKnownRates(int pressure, int voltage, uint rate, bool valid)
    {
        var settings = new DeviceSettings { TargetPressure_Pa = pressure, TargetVoltage_mV = voltage, TargetSampleRate_Hz = rate };

        Assert.Equal(valid, settings.IsValid);
    }

    [Fact]
    public void StagedSettings_BecomeValidWhenEveryValueIsValid_AndReportEachChange()
    {
        var staged = new StagedDeviceSettings();
        var reported = new List<bool>();
        staged.ValidityChanged += (_, valid) => reported.Add(valid);

        // A fresh staged set starts invalid, but it becomes valid once pressure and voltage are
        // set, so the staged sample rate already holds an accepted default.
        Assert.False(staged.IsValid);
        staged.Pressure.Value = -1200;
        staged.Voltage.Value = 400;
        Assert.True(staged.IsValid);
        Assert.True(reported.Last());

        // 1 000 000 Hz has a text form (see SampleRateText_ConvertsBothWays) but is not an
        // accepted rate, so validity drops and the handler reports false.
        staged.SampleRate.Value = 1_000_000;
        Assert.False(staged.IsValid);
        Assert.False(reported.Last());
        staged.SampleRate.Value = 500_000;

        var device = staged.ToDeviceSettings();
        Assert.True(device.IsValid);
        // The current range high flag is never staged here, so true is the value ToDeviceSettings
        // gives it.
        Assert.Equal((-1200, 400, 500_000u, true), (device.TargetPressure_Pa, device.TargetVoltage_mV, device.TargetSampleRate_Hz, device.TargetCurrentRangeHigh));
    }

    [Theory]
    [InlineData(125_000, "125kS/s")]
    [InlineData(250_000, "250kS/s")]
    [InlineData(500_000, "500kS/s")]
    [InlineData(1_000_000, "1000kS/s")]
    public void SampleRateText_ConvertsBothWays(int rate, string text)
    {
        // Each rate maps to its value in thousands followed by "kS/s", and parsing that text gives
        // back the same integer.
        var sampleRate = new StagedDeviceSampleRate();

        Assert.True(sampleRate.IntToStringConverter(rate, out var asText));
        Assert.Equal(text, asText);
        Assert.True(sampleRate.StringToIntConverter(text, out var asRate));
        Assert.Equal(rate, asRate);
    }

    [Fact]
    public void SettingText_RejectsWhatItCannotConvert()
    {
        var sampleRate = new StagedDeviceSampleRate();
        var pressure = new StagedDevicePressure();

        // Text with a space before the unit does not parse. A rate with no text form, such as 300
        // 000, yields false with an empty string. Failed conversions leave the out value at 0 or
        // empty.
        Assert.Equal((false, 0), (sampleRate.StringToIntConverter("250 kS/s", out var rate), rate));
        Assert.Equal((false, ""), (sampleRate.IntToStringConverter(300_000, out var rateText), rateText));
        Assert.Equal((false, 0), (pressure.StringToIntConverter("12a", out var badPressure), badPressure));
        // Pressure and voltage use plain signed integers: "12a" fails, and a leading minus is kept
        // in both directions.
        Assert.Equal((true, -2500), (pressure.StringToIntConverter("-2500", out var goodPressure), goodPressure));
        Assert.Equal((true, "-40"), (new StagedDeviceVoltage().IntToStringConverter(-40, out var voltageText), voltageText));
    }

    // Blockades at the given seconds (sample rate 1 Hz), then optionally a trace update at `now`.
    [Theory]
    [InlineData(new double[] { 1 }, 0, 6)]                             // long window, divisor held at 10 s
    [InlineData(new double[] { 1, 2, 3, 4, 5 }, 0, 30)]                // 5 in 10 s: short window rate
    [InlineData(new double[] { 25, 26, 27, 28 }, 30, 8)]               // 4 in 30 s
    [InlineData(new double[] { 70, 71, 72 }, 80, 3)]                   // divisor held at 60 s
    [InlineData(new double[] { 1, 2, 3, 4, 15 }, 0, 12)]               // capped at the short rate of one more
    [InlineData(new double[] { 1, 2, 3, 4, 5 }, 100, 0)]               // all older than 60 s
    public void BlockadeRate_FollowsShortAndLongWindows(double[] blockadeSeconds, double now, int expectedRate)
    {
        // The second argument to AddBlockade is the sample rate, 1 Hz here, so sample indices
        // count seconds.
        var state = new TraceAnalysisState();
        foreach (var seconds in blockadeSeconds)
            state.AddBlockade(BlockadeAt((ulong)seconds - 1), 1f);
        // Rows with now = 0 check the rate straight after the adds, with no trace update.
        if (now > 0)
            state.UpdateTraceState(new TraceState { SampleTime_s = now });

        // Worked rows: one blockade over the held 10 s divisor gives 1 × 60 / 10 = 6 per minute,
        // four in 30 s give 4 × 60 / 30 = 8, and three with the divisor held at 60 s give 3.
        Assert.Equal(expectedRate, state.BlockadeRate);
        // Every added blockade stays in the list, even in the last row where all are older than 60
        // s and the rate is 0.
        Assert.Equal(blockadeSeconds.Length, state.Blockades.Count);
    }

    [Fact]
    public void BlockadeRate_IsNullWhenImplausiblyHigh_AndBlockadesThenAreNotKept()
    {
        var state = new TraceAnalysisState();
        var rates = new List<int?>();
        state.BlockadeRateChanged += (_, rate) => rates.Add(rate);

        // 2084 blockades within 10 s make 12504 per minute, at or above the 12500 limit.
        for (ulong i = 0; i < 2090; i++)
            state.AddBlockade(BlockadeAt(i * 1000), 1_000_000f);

        // At 1 000 000 Hz with a new blockade every 1000 samples, blockades are 1 ms apart. The
        // rate turns null at the 2084th, which is not kept, and neither are the six after it,
        // leaving 2083.
        Assert.Null(state.BlockadeRate);
        Assert.Null(rates.Last());
        Assert.Equal(2083, state.Blockades.Count);

        // Moving the trace time on to 20 s makes the rate a number again.
        state.UpdateTraceState(new TraceState { SampleTime_s = 20 });
        Assert.Equal(6, state.BlockadeRate);

        // Reset sets the rate to 0 rather than null and empties the kept blockades.
        state.Reset();
        Assert.Equal(0, state.BlockadeRate);
        Assert.Empty(state.Blockades);
    }

    /// <summary>
    /// Each blockade spans 10 samples from its start index; its other arguments are the same in
    /// every test that uses it.
    /// </summary>
    private static Blockade BlockadeAt(ulong startIndex) => new(1, 0.1, 0.5, startIndex, startIndex + 10, []);

    [Fact]
    public void TimeSeriesBuffer_WrapsAroundAndCarriesTimeAcrossPasses()
    {
        // 100 Hz for 10 s is 1000 samples, rounded up to whole 508-sample packets: 1016.
        var buffer = new CircularTimeSeriesBuffer(100);
        var wraps = 0;
        buffer.WrappedAround += (_, _) => wraps++;
        Assert.Equal(1016, buffer.DataBuffer.Length);
        // Slot 0 of TimeBuffer is one sample period, 1/100 s.
        Assert.Equal(0.01f, buffer.TimeBuffer[0]);

        // The appends total 600 + 600 = 1200 samples. The second packet fills slots 600 to 1015,
        // wraps once, and writes its last 184 samples to slots 0 to 183, so CurrentIndex is 1200 −
        // 1016 = 184.
        buffer.AppendSamples(Packet(600, 1));
        buffer.AppendSamples(Packet(600, 2));

        Assert.Equal(1, wraps);
        Assert.Equal(184, buffer.CurrentIndex);
        // WrittenSampleCount stops at the buffer length, while TimeOffset advances by one full
        // pass, 1016 / 100 = 10.16 s, so times keep rising after the wrap.
        Assert.Equal(1016, buffer.WrittenSampleCount);
        Assert.Equal(10.16, buffer.TimeOffset, 3);
        Assert.Equal(2, buffer.DataBuffer[0]);
        Assert.Equal(2, buffer.DataBuffer[183]);
        // Slot 184 still holds the first packet's value, so it is the oldest sample left in the
        // buffer.
        Assert.Equal(1, buffer.DataBuffer[184]);
        Assert.Equal(2, buffer.DataBuffer[1015]);
    }

    [Fact]
    public void TimeSeriesBuffer_ResizeRoundsToPacketsAndKeepsTimeRising()
    {
        var buffer = new CircularTimeSeriesBuffer(100);
        var resized = 0;
        buffer.BuffersResized += (_, _) => resized++;
        // The 500 samples at 100 Hz are 5 s of data written before the rate changes.
        buffer.AppendSamples(Packet(500, 1));

        buffer.SampleRateChange(200, 2.0);

        // After the change the buffer restarts at index 0 with nothing written and slot 0 at 1/200
        // s. TimeOffset keeps the 5 s already recorded, so new times continue from there.
        Assert.Equal(1, resized);
        Assert.Equal(500, buffer.DataBuffer.Length);
        Assert.Equal(0.005f, buffer.TimeBuffer[0]);
        Assert.Equal((0, 0), (buffer.CurrentIndex, buffer.WrittenSampleCount));
        Assert.Equal(5.0, buffer.TimeOffset, 1);

        // StartFromZero clears the carried offset back to 0.
        buffer.StartFromZero();
        Assert.Equal(0, buffer.TimeOffset);
    }

    /// <summary>
    /// Each block is filled with one value, so the assertions can tell which append wrote each
    /// slot.
    /// </summary>
    private static float[] Packet(int length, float value) => Enumerable.Repeat(value, length).ToArray();

    /// <summary>
    /// The three flags choose the rule (path, numeric or alphabetic), and with none set every text
    /// is rejected. Alphabetic text may hold digits and inner spaces but not a leading space, a dot
    /// or a slash, and it may not be empty. Numeric text takes decimals and exponents but no sign
    /// and no bare leading or trailing dot. A path takes slashes, spaces and dots but not a NUL
    /// character.
    /// </summary>
    [Theory]
    [InlineData(false, false, true, "Run 1", true)]
    [InlineData(false, false, true, " Run", false)]
    [InlineData(false, false, true, "run.1", false)]
    [InlineData(false, false, true, "a/b", false)]
    [InlineData(false, false, true, "", false)]
    [InlineData(false, true, false, "1.5", true)]
    [InlineData(false, true, false, "3e-4", true)]
    [InlineData(false, true, false, "-1", false)]
    [InlineData(false, true, false, ".5", false)]
    [InlineData(false, true, false, "1.", false)]
    [InlineData(true, false, false, "/data/Run 1.d", true)]
    [InlineData(true, false, false, "a\0b", false)]
    [InlineData(false, false, false, "abc", false)]
    public void RecordingDetailText_FollowsItsKindRules(bool path, bool numeric, bool alphabetic, string text, bool valid)
    {
        Assert.Equal(valid, new RecordingDetailsValidityChecker().ValidateText(path, numeric, alphabetic, text));
    }

    [Fact]
    public void RecordingDetailNumbersAndElectrolyte_MustBePositiveAndBracketFree()
    {
        var checker = new RecordingDetailsValidityChecker();

        // Dilution, size and concentration reject null and zero, and dilution also rejects a
        // negative value; the first positive value passes.
        Assert.Equal([false, false, false, true], new int?[] { null, 0, -1, 1 }.Select(checker.ValidateDilution));
        Assert.Equal([false, false, true], new int?[] { null, 0, 50 }.Select(checker.ValidateSize));
        Assert.Equal([false, false, true], new double?[] { null, 0, 0.1 }.Select(checker.ValidateConcentration));
        // Electrolyte text is rejected once it contains round brackets.
        Assert.True(checker.ValidateElectrolyte("NaCl 1M"));
        Assert.False(checker.ValidateElectrolyte("NaCl (1M)"));
    }

    [Fact]
    public void RecordingDetails_AreValidWhenFilledAndConnected_SizeAndConcentrationOnlyForNonSamples()
    {
        // The device fake has no Returns entries yet, so its connection state is the enum's
        // default value, and IsValid accepts it.
        var device = Fake<IDevice>.Create();
        // GetUserSettingsAsync is answered with a finished task, and OutputDirectoryPath then
        // reports that settings' directory.
        var settings = Fake<IUserSettingsRepository>.Create(("GetUserSettingsAsync", Task.FromResult(new UserSettings("/data/out"))));
        var details = new RecordingDetails(device, settings, Fake<IDomainEventPublisher>.Create(),
            Fake<ITraceAnalysisSessionTimer>.Create(), new RecordingDetailsValidityChecker())
        {
            InvestigationName = "Study", SampleId = "S1", NanoporeId = "N1", Dilution = 10, ParticleDiameter = 0, RawConcentration = 0,
        };

        Assert.Equal("/data/out", details.OutputDirectoryPath);
        // With a sample selected, a zero diameter and a zero concentration still leave the details
        // valid.
        Assert.True(details.IsValid);

        // Without a sample, the particle diameter and raw concentration must be positive, so the
        // zero values fail until both are set.
        details.IsSampleSelected = false;
        Assert.False(details.IsValid);
        details.ParticleDiameter = 100;
        details.RawConcentration = 1.5;
        Assert.True(details.IsValid);

        details.Dilution = 0;
        Assert.False(details.IsValid);
        details.Dilution = 10;

        ((Fake<IDevice>)(object)device).Returns["get_ConnectionState"] = ConnectionStatusType.Disconnected;
        // Setting get_ConnectionState on the same proxy changes what the device reports. A
        // disconnected device makes the details invalid even while every field is valid.
        Assert.False(details.IsValid);
    }

    [Fact]
    public void AxisZoom_StaysWithinItsLimits()
    {
        // The arguments are the start level, lowest level and highest level, and the default step
        // halves or doubles. Going in takes 8 → 4, going out takes 4 → 8 → 16, and a step past a
        // limit returns false and leaves the level unchanged.
        var zoom = new AxisZoomState(8, 4, 16);

        Assert.True(zoom.ZoomIn());
        Assert.False(zoom.ZoomIn());
        Assert.Equal(4, zoom.Level);
        Assert.True(zoom.ZoomOut());
        Assert.True(zoom.ZoomOut());
        Assert.False(zoom.ZoomOut());
        Assert.Equal(16, zoom.Level);

        // The fourth argument sets the step factor, so one step in gives 9 / 3 = 3.
        var finer = new AxisZoomState(9, 1, 81, 3);
        Assert.True(finer.ZoomIn());
        Assert.Equal(3, finer.Level);
    }

    // An interface whose members return what Returns holds for their name, else a default.
    public class Fake<T> : DispatchProxy where T : class
    {
        /// <summary>
        /// Keys are member names. Property getters appear as get_ followed by the property name,
        /// and overloads share one entry.
        /// </summary>
        public Dictionary<string, object?> Returns { get; } = [];

        /// <summary>
        /// The object DispatchProxy.Create returns is itself a Fake&lt;T&gt;, so the cast through
        /// object reaches its Returns dictionary.
        /// </summary>
        public static T Create(params (string Member, object? Value)[] returns)
        {
            var fake = DispatchProxy.Create<T, Fake<T>>();
            foreach (var (member, value) in returns)
                ((Fake<T>)(object)fake).Returns[member] = value;
            return fake;
        }

        /// <summary>
        /// Members with no entry return a default instance for value types, and null for void and
        /// for reference types, Task included.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            Returns.TryGetValue(method!.Name, out var value) ? value
            : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
