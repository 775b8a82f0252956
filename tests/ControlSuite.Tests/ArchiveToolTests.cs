/*
 * Runs the built IdfsArchiveManager.dll through dotnet as a separate process and checks only its
 * exit code and printed output. Each test gets its own temporary folder, deleted in Dispose, for
 * the archive, the input files and the extract targets. One test creates an archive, adds a file
 * by path and another by an inherited file descriptor, then extracts everything and a single file
 * and compares bytes; the others expect exit code 1 for failed copies and "Usage:" for a missing
 * or unknown command.
 */
using System.Diagnostics;

namespace ControlSuite.Tests;

// Runs the built archive tool (002) as a program, the way a caller would.
public class ArchiveToolTests : IDisposable
{
    private static readonly string ToolDll = Path.Combine(AppContext.BaseDirectory, "IdfsArchiveManager.dll");
    private readonly string _dir = Directory.CreateTempSubdirectory("archive-tool-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Standard output is read asynchronously while standard error is read to the end, so neither
    /// pipe can fill and stall the child; the result is standard output followed by standard error.
    /// </summary>
    private static (int ExitCode, string Output) Run(string fileName, params string[] args)
    {
        var start = new ProcessStartInfo(fileName) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args)
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output.Result + error);
    }

    /// <summary>
    /// The tool is started as "dotnet IdfsArchiveManager.dll" followed by the given arguments.
    /// </summary>
    private static (int ExitCode, string Output) Tool(params string[] args) => Run("dotnet", [ToolDll, .. args]);

    private string WriteFile(string name, byte[] contents)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllBytes(path, contents);
        return path;
    }

    [Fact]
    public void CreateAddAndExtract_ReturnWhatWasAdded()
    {
        var archive = Path.Combine(_dir, "a.idf2");
        // 70,000 bytes of a repeating pattern, i times 7 cut to a byte.
        var vcax = WriteFile("rec1.vcax", Enumerable.Range(0, 70_000).Select(i => (byte)(i * 7)).ToArray());
        var details = WriteFile("rec1_details.xml", "<details name=\"rec1\"/>"u8.ToArray());
        var all = Directory.CreateDirectory(Path.Combine(_dir, "all")).FullName;
        var one = Directory.CreateDirectory(Path.Combine(_dir, "one")).FullName;
        var sep = Path.DirectorySeparatorChar;

        Assert.Equal(0, Tool("create", archive).ExitCode);
        Assert.Equal(0, Tool("add", archive, $"RawData{sep}rec1.vcax", vcax).ExitCode);
        // The --handle form reads a file the caller left open: here fd 3, opened by the shell.
        var byHandle = Run("/bin/sh", "-c", "exec dotnet \"$0\" add --handle \"$1\" \"$2\" 3 3<\"$3\"",
            ToolDll, archive, $"RawData{sep}rec1_details.xml", details);
        Assert.Equal(0, byHandle.ExitCode);

        var extractAll = Tool("extract", archive, all);
        var extractOne = Tool("extract", archive, one, $"RawData{sep}rec1.vcax");

        // Success must print nothing on either stream.
        Assert.Equal((0, ""), extractAll);
        Assert.Equal((0, ""), extractOne);
        Assert.Equal(File.ReadAllBytes(vcax), File.ReadAllBytes(Path.Combine(all, "rec1.vcax")));
        Assert.Equal(File.ReadAllBytes(details), File.ReadAllBytes(Path.Combine(all, "rec1_details.xml")));
        // Extracting one entry writes only that file, under its own name without the RawData
        // folder.
        Assert.Equal(["rec1.vcax"], Directory.GetFiles(one).Select(Path.GetFileName));
        Assert.Equal(File.ReadAllBytes(vcax), File.ReadAllBytes(Path.Combine(one, "rec1.vcax")));
    }

    [Fact]
    public void FailedCopy_ExitsWithError()
    {
        var archive = Path.Combine(_dir, "a.idf2");
        var vcax = WriteFile("rec1.vcax", [1, 2, 3]);
        var sep = Path.DirectorySeparatorChar;
        Assert.Equal(0, Tool("create", archive).ExitCode);

        // The archive has no "Missing" folder to copy into, and no RawData/none.vcax to extract.
        var add = Tool("add", archive, $"Missing{sep}rec1.vcax", vcax);
        var byHandle = Run("/bin/sh", "-c", "exec dotnet \"$0\" add --handle \"$1\" \"$2\" 3 3<\"$3\"",
            ToolDll, archive, $"Missing{sep}rec1.vcax", vcax);
        var extractOne = Tool("extract", archive, _dir, $"RawData{sep}none.vcax");

        // All three must fail with exit code 1.
        Assert.Equal([1, 1, 1], new[] { add.ExitCode, byHandle.ExitCode, extractOne.ExitCode });
    }

    [Theory]
    [InlineData("")]
    [InlineData("add")]
    [InlineData("unknown")]
    public void BadInput_PrintsUsageAndFails(string command)
    {
        // An empty command means the tool gets no arguments at all.
        var (exitCode, output) = command == "" ? Tool() : Tool(command);

        Assert.Equal(1, exitCode);
        Assert.Contains("Usage:", output);
    }
}
