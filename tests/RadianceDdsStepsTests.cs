/*
 * Tests the shell command list that RadianceDdsSteps.Build returns. The list covers weather
 * conversion, a sky-matrix job started in the background, matrix tracing per sensor chunk, and a
 * final rmtxop combination into a total file. A helper fixes every argument except the ones a test
 * varies, so the assertions compare against literal command text. Order is checked by the position
 * of the first command that contains a given fragment.
 */
using Radiance;
using Xunit;

public class RadianceDdsStepsTests
{
    /// <summary>
    /// The fixed arguments include an overall sensor count of 100, which appears as -y 100 in the
    /// expected commands; per-chunk counts replace it when they are given.
    /// </summary>
    static IReadOnlyList<string> Build(int chunkCount = 1, MrtQualityParameters? quality = null,
        bool reuseSkyMatrices = false, IReadOnlyList<int>? sensorCounts = null, bool convertEpw = true)
        => RadianceDdsSteps.Build("weather/site.epw", "site", 100, 4, "reinsrc.cal", "reinhart.cal",
            convertEpw, quality, reuseSkyMatrices, chunkCount, sensorCounts);

    /// <summary>
    /// Only the first match counts, and a missing fragment gives -1, so an ordering assertion
    /// involving an absent command compares against -1.
    /// </summary>
    static int IndexOf(IReadOnlyList<string> cmds, string part)
        => cmds.ToList().FindIndex(c => c.Contains(part));

    [Fact]
    public void OneChunkBuildsTheSkyTheMatricesAndTheTotal()
    {
        var cmds = Build();

        Assert.Equal("mkdir -p Rad/output", cmds[0]);
        Assert.Equal("epw2wea \"weather/site.epw\" \"Rad/output/site.wea\"", cmds[1]);
        // The sky job runs in the background, so the very next command must capture its process id
        // for the later wait.
        Assert.Equal("EDDY3D_SKY_PID=$!", cmds[IndexOf(cmds, "gendaymtx") + 1]);
        // The sun matrix holds the direct sun alone, so the sky's diffuse part is not counted twice.
        Assert.Contains("gendaymtx -5 0.533 -d -m 4 -O1 \"Rad/output/site.wea\" > \"Rad/output/sunM4.smx\";", cmds[IndexOf(cmds, "gendaymtx")]);
        // The standard preset, the sensor count and the unsuffixed sensor file.
        string sky = cmds[IndexOf(cmds, "rfluxmtx")];
        Assert.Contains("-y 100 -lw 6e-5 -ab 5 -ad 16384 -n 4 ", sky);
        Assert.EndsWith("< \"Rad/sensors.pts\" > \"Rad/output/dc_r1.mtx\"", sky);
        // The wait must come after the matrix tracing, which can run alongside the sky job, and
        // before dctimestep, which reads the sky matrix.
        Assert.True(IndexOf(cmds, "wait $EDDY3D_SKY_PID") > IndexOf(cmds, "rcontrib"));
        Assert.True(IndexOf(cmds, "wait $EDDY3D_SKY_PID") < IndexOf(cmds, "dctimestep"));
        // rmtxop adds the first file, subtracts the second (scaled by -s -1) and adds the third;
        // it is second to last because a progress echo of 100 closes the list.
        Assert.Equal("rmtxop \"Rad/output/annualR_dc.ill\" + -s -1 \"Rad/output/annualR_dcd.ill\" + \"Rad/output/annual_dir.ill\" > \"Rad/output/annual_total.ill\"",
            cmds[^2]);
        Assert.Equal("echo \"EDDY3D_PROGRESS 100\"", cmds[^1]);
    }

    [Fact]
    public void ChunksGetTheirOwnSensorsCountsAndOutputs()
    {
        // With two chunks of 60 and 40 sensors, each chunk reads its own indexed sensor file, uses
        // its own -y count and writes indexed outputs, while the sky job is still waited on only
        // once.
        var cmds = Build(2, sensorCounts: new[] { 60, 40 });

        Assert.Contains(cmds, c => c.StartsWith("rfluxmtx -I+ -y 60 ") && c.Contains("< \"Rad/sensors_0.pts\" > \"Rad/output/dc_r1_0.mtx\""));
        Assert.Contains(cmds, c => c.StartsWith("rcontrib -I+ -ab 1 -y 40 ") && c.Contains("< \"Rad/sensors_1.pts\" > \"Rad/output/cdsDDS_1.mtx\""));
        Assert.Single(cmds, c => c == "wait $EDDY3D_SKY_PID");
        Assert.Equal(6, cmds.Count(c => c.StartsWith("wait $EDDY3D_D")));
        // Progress is echoed between the chunks at 34 and 65 before the closing 100.
        Assert.Contains("echo \"EDDY3D_PROGRESS 34\"", cmds);
        Assert.Contains("echo \"EDDY3D_PROGRESS 65\"", cmds);
        Assert.Contains(cmds, c => c.EndsWith("> \"Rad/output/annual_total_1.ill\""));

        // A short count list falls back to the overall count; no chunks at all is one run.
        Assert.Contains(Build(2, sensorCounts: new[] { 60 }), c => c.StartsWith("rfluxmtx -I+ -y 100 ") && c.Contains("sensors_1.pts"));
        // The lists are compared element by element, so a chunk count of 0 must give the
        // unsuffixed names of the single run, not _0 names.
        Assert.Equal(Build(), Build(0));
    }

    [Fact]
    public void PresetAndReusedSkyMatrices()
    {
        // Reusing sky matrices drops epw2wea, gendaymtx and the background process id entirely,
        // and dctimestep then reads the existing site.smx.
        var cmds = Build(quality: MrtQualityPresets.For(MrtQuality.Draft), reuseSkyMatrices: true);

        Assert.DoesNotContain(cmds, c => c.Contains("epw2wea") || c.Contains("gendaymtx") || c.Contains("EDDY3D_SKY_PID"));
        // The draft preset uses -lw 1e-3, -ab 2 and -ad 1024 for rfluxmtx, against 6e-5, 5 and
        // 16384 in the standard preset.
        Assert.Contains(cmds, c => c.StartsWith("rfluxmtx -I+ -y 100 -lw 1e-3 -ab 2 -ad 1024 "));
        Assert.Contains(cmds, c => c.StartsWith("rcontrib -I+ -ab 1 -y 100 -n 4 -ad 256 -lw 4e-3 "));
        Assert.Contains(cmds, c => c.StartsWith("dctimestep \"Rad/output/dc_r1.mtx\" \"Rad/output/site.smx\""));

        // Turning conversion off removes only epw2wea, and gendaymtx still reads the site.wea
        // file.
        var noConversion = Build(convertEpw: false);
        Assert.DoesNotContain(noConversion, c => c.Contains("epw2wea"));
        Assert.Contains(noConversion, c => c.Contains("gendaymtx"));
    }

    [Fact]
    public void PresetsGrowFromDraftToReference()
    {
        // Enum order is taken as quality order: each preset must raise the ambient divisions,
        // bounces and sun divisions and lower the limit weight, which is a string parsed for the
        // comparison.
        var presets = Enum.GetValues<MrtQuality>().Select(MrtQualityPresets.For).ToList();
        for (int i = 1; i < presets.Count; i++)
        {
            Assert.True(presets[i].AmbientDivisions > presets[i - 1].AmbientDivisions);
            Assert.True(presets[i].AmbientBounces > presets[i - 1].AmbientBounces);
            Assert.True(presets[i].SunAmbientDivisions > presets[i - 1].SunAmbientDivisions);
            Assert.True(double.Parse(presets[i].LimitWeightFlag) < double.Parse(presets[i - 1].LimitWeightFlag));
        }
        // An undefined value such as 99 has no preset and must throw rather than fall back to one.
        Assert.Throws<ArgumentOutOfRangeException>(() => MrtQualityPresets.For((MrtQuality)99));
    }
}
