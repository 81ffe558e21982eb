using System.Diagnostics;
using MetaFOAM;
using Radiance;
using Xunit;

// One class, so the tests that point ToolPaths.EnergyPlusExe run one after another.
public class EnergyPlusEngineTests : IDisposable
{
    /// <summary>
    /// Walks up from the test output folder until a parent folder holds
    /// stubs/energyplus/energyplus; if none does, dir becomes null past the root and the loop
    /// throws.
    /// </summary>
    static readonly string StandIn = FindStandIn();
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets a fresh folder.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("ep").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    static string FindStandIn()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "energyplus", "energyplus"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, "stubs", "energyplus", "energyplus");
    }

    string Write(string name, string text)
    {
        string path = Path.Combine(_dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void RunWritesTheEsoBesideTheInput()
    {
        ToolPaths.EnergyPlusExe = StandIn;
        var engine = new EnergyPlusEngine();
        Assert.True(engine.IsAvailable(out string reason));
        Assert.Equal("", reason);

        string idf = Write("in.idf", "Version,26.1;\nBuilding,Case;\n");
        var lines = new List<string>();
        // The result file is named from the prefix plus "out.eso" in the run folder, "Case" giving
        // Caseout.eso, and every output line of the run is collected in lines.
        string eso = engine.RunNative(_dir, idf, Write("site.epw", "LOCATION"), "Case", onOutput: lines.Add);

        Assert.Equal(Path.Combine(_dir, "Caseout.eso"), eso);
        Assert.Contains("Program Version,EnergyPlus stand-in,in.idf,site.epw", File.ReadAllText(eso));
        Assert.Contains("EnergyPlus Completed Successfully.", lines);
    }

    [Fact]
    public void FailingRunThrowsWithBothStreams()
    {
        ToolPaths.EnergyPlusExe = StandIn;
        var error = Assert.Throws<InvalidOperationException>(() =>
            new EnergyPlusEngine().RunNative(_dir, Write("empty.idf", ""), Write("site.epw", "")));
        Assert.StartsWith("EnergyPlus failed (exit 1).", error.Message);
        Assert.Contains("Fatal Error Detected", error.Message);
        Assert.Contains("No input objects", error.Message);

        // A missing weather file fails with FileNotFoundException rather than as a failed run.
        Assert.Throws<FileNotFoundException>(() => new EnergyPlusEngine().RunNative(_dir, Write("a.idf", "A;"), "missing.epw"));
    }

    [Fact]
    public void MissingToolIsReportedBeforeTheInputs()
    {
        ToolPaths.EnergyPlusExe = Path.Combine(_dir, "nowhere", "energyplus");
        Assert.False(new EnergyPlusEngine().IsAvailable(out string reason));
        Assert.Contains(ToolPaths.EnergyPlusExe, reason);
        // The IDF and weather file are missing too, yet the error names the executable, so the
        // tool is checked first.
        var error = Assert.Throws<FileNotFoundException>(() => new EnergyPlusEngine().RunNative(_dir, "missing.idf", "missing.epw"));
        Assert.Contains(ToolPaths.EnergyPlusExe, error.Message);
    }

    [Fact]
    public void TimeOutAndCancellationEndTheProcess()
    {
        var executor = new ProcessCommandExecutor();
        var watch = Stopwatch.StartNew();
        // The timeout of 0 minutes takes the timeout path; the already-cancelled token below takes
        // the cancellation path.
        Assert.Throws<TimeoutException>(() => executor.Execute(new ProcessStartInfo("sleep", "30"), 0, default, null));
        Assert.ThrowsAny<OperationCanceledException>(() => executor.Execute(new ProcessStartInfo("sleep", "30"), 30, new CancellationToken(true), null));
        // Both calls must return well before sleep's 30 seconds, so neither waited for the process
        // to end.
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20));
    }
}
