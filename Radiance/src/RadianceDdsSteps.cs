namespace Radiance;

using System.Collections.Generic;

/// <summary>
/// Command assembly for the DDS comfort methodology: the sky matrices, the
/// scene octrees and the solar sources, then per sensor chunk the daylight
/// coefficient matrices, their time-step multiplication and the combination
/// into annual total irradiance.
/// </summary>
public static class RadianceDdsSteps
{
    public const string AnnualTotalIll = "Rad/output/annual_total.ill";
    public const string AnnualDirIll = "Rad/output/annual_dir.ill";

    /// <summary>Marker a step script prints to report its progress while running.</summary>
    public const string ProgressPrefix = "EDDY3D_PROGRESS ";

    /// <summary>The per-chunk annual total result path. An unsplit run keeps the
    /// unsuffixed name.</summary>
    public static string AnnualTotalIllFor(int chunk, int chunkCount) =>
        chunkCount > 1 ? $"Rad/output/annual_total_{chunk}.ill" : AnnualTotalIll;

    public static string AnnualDirIllFor(int chunk, int chunkCount) =>
        chunkCount > 1 ? $"Rad/output/annual_dir_{chunk}.ill" : AnnualDirIll;

    /// <summary>
    /// Must agree with AnnualTotalIllFor and AnnualDirIllFor, which also leave unsplit runs without
    /// a suffix.
    /// </summary>
    static string Suffix(int chunk, int chunkCount) =>
        chunkCount > 1 ? $"_{chunk}" : "";

    /// <summary>A script step that reports an overall progress percentage (0-100).</summary>
    static string Progress(int percent) => $"echo \"{ProgressPrefix}{percent}\"";

    /// <summary>The percentage a unit that ends at <paramref name="index"/> of
    /// <paramref name="total"/> has completed, stretched across [from, to].</summary>
    static int Span(int index, int total, int from, int to) =>
        total > 0 ? from + (to - from) * (index + 1) / total : to;

    /// <summary>
    /// The full DDS command list.
    ///
    /// <para><paramref name="reuseSkyMatrices"/> omits the sky-matrix generation
    /// altogether: the caller has staged the <c>.smx</c> files into the case.</para>
    ///
    /// <para><paramref name="sensorCounts"/> gives the sensor count of each chunk of a
    /// split run; where it is missing, <paramref name="sensorCount"/> is used.</para>
    /// </summary>
    public static IReadOnlyList<string> Build(string epwPath, string weaName, int sensorCount, int procCount,
        string reinsrcCal, string reinhartCal, bool convertEpw = true, MrtQualityParameters? quality = null,
        bool reuseSkyMatrices = false, int chunkCount = 1, IReadOnlyList<int>? sensorCounts = null)
    {
        // Zero or negative chunk counts are treated as one unsplit run.
        chunkCount = Math.Max(1, chunkCount);
        // Without given quality parameters the Standard preset is used.
        MrtQualityParameters q = quality ?? MrtQualityPresets.For(MrtQuality.Standard);

        string wea = $"Rad/output/{weaName}.wea";
        string smx = $"Rad/output/{weaName}.smx";                 // sky model
        string smxD = $"Rad/output/{weaName}d.smx";               // sky model, direct-only

        var cmds = new List<string>
        {
            "mkdir -p Rad/output",
        };

        bool skyGen = false;
        if (!reuseSkyMatrices)
        {
            if (convertEpw)
                cmds.Add($"epw2wea {Q(epwPath)} {Q(wea)}");
            // The three gendaymtx invocations are independent (each reads the same
            // wea and writes its own output), so they run as a single backgrounded
            // job beside the oconv builds below.
            cmds.Add("{ " +
                     $"gendaymtx -m 1 -O1 {Q(wea)} > {Q(smx)}; " +
                     $"gendaymtx -5 0.533 -d -m 4 -O1 {Q(wea)} > {Q("Rad/output/sunM4.smx")}; " +
                     $"gendaymtx -m 1 -O1 -d {Q(wea)} > {Q(smxD)}; " +
                     "} &");
            // $! holds the backgrounded group's PID only if read straight after the line that
            // launched it.
            cmds.Add("EDDY3D_SKY_PID=$!");
            skyGen = true;
        }

        // These scene builds run while the sky matrices are still being generated. suns.rad is
        // first truncated by the echo and then appended to, so the order matters.
        cmds.AddRange(new[]
        {
            $"oconv {Q("Rad/scene.rad")} > {Q("Rad/output/scene.oct")}",
            $"oconv {Q("Rad/sceneBlack.rad")} > {Q("Rad/output/sceneBlack.oct")}",
            $"echo \"void light solar 0 0 3 1e6 1e6 1e6\" > {Q("Rad/output/suns.rad")}",
            $"cnt 2305 | rcalc -e MF:4 -f {Q(reinsrcCal)} -e Rbin=recno -o 'solar source sun 0 0 4 ${{Dx}} ${{Dy}} ${{Dz}} 0.533' >> {Q("Rad/output/suns.rad")}",
            $"oconv {Q("Rad/sceneBlack.rad")} {Q("Rad/output/suns.rad")} > {Q("Rad/output/sceneBlackSuns.oct")}",
        });

        var waitedTags = new List<string>();
        // With no sky generation there is no PID to wait on, so the wait is treated as already
        // done.
        bool skyWaited = !skyGen;
        for (int chunk = 0; chunk < chunkCount; chunk++)
        {
            string suffix = Suffix(chunk, chunkCount);
            string sensors = RadianceSensorChunks.SensorsFile(chunk, chunkCount);
            // A missing or too-short sensorCounts list falls back to the overall sensorCount; -y
            // must equal the line count of the chunk's sensor file.
            int chunkSensorCount = chunkCount <= 1 || sensorCounts is null || chunk >= sensorCounts.Count
                ? sensorCount : sensorCounts[chunk];

            cmds.Add($"rfluxmtx -I+ -y {chunkSensorCount} -lw {q.LimitWeightFlag} -ab {q.AmbientBounces} -ad {q.AmbientDivisions} " +
                     $"-n {procCount} - {Q("Rad/skyglowr1.rad")} -i {Q("Rad/output/scene.oct")} < {Q(sensors)} " +
                     $"> {Q("Rad/output/dc_r1" + suffix + ".mtx")}");
            cmds.Add($"rfluxmtx -I+ -y {chunkSensorCount} -lw {q.LimitWeightFlag} -ab 1 -ad {q.AmbientDivisions} " +
                     $"-n {procCount} - {Q("Rad/skyglowr1.rad")} -i {Q("Rad/output/sceneBlack.oct")} < {Q(sensors)} " +
                     $"> {Q("Rad/output/dcd_r1" + suffix + ".mtx")}");
            cmds.Add($"rcontrib -I+ -ab 1 -y {chunkSensorCount} -n {procCount} -ad {q.SunAmbientDivisions} -lw {q.SunLimitWeightFlag} " +
                     $"-dc 1 -dt 0 -dj 0 " +
                     $"-faf -e MF:4 -f {Q(reinhartCal)} -b rbin -bn Nrbins -m solar " +
                     $"{Q("Rad/output/sceneBlackSuns.oct")} < {Q(sensors)} " +
                     $"> {Q("Rad/output/cdsDDS" + suffix + ".mtx")}");

            // The wait comes after the first chunk's matrix builds so these overlap with sky
            // generation; dctimestep below is the first step that reads the sky matrices.
            if (!skyWaited)
            {
                // The first chunk waits for the sky matrices; the later chunks find
                // them already written.
                cmds.Add("wait $EDDY3D_SKY_PID");
                skyWaited = true;
            }

            // Each chunk starts three backgrounded multiplications whose PIDs are collected, so
            // later chunks run while earlier ones finish.
            var jobs = new[]
            {
                ("EDDY3D_DC" + suffix, $"Rad/output/dc_r1{suffix}.mtx", smx, $"Rad/output/annualR_dc{suffix}.ill"),
                ("EDDY3D_DCD" + suffix, $"Rad/output/dcd_r1{suffix}.mtx", smxD, $"Rad/output/annualR_dcd{suffix}.ill"),
                ("EDDY3D_DIR" + suffix, $"Rad/output/cdsDDS{suffix}.mtx", "Rad/output/sunM4.smx",
                    AnnualDirIllFor(chunk, chunkCount)),
            };
            foreach (var (tag, mtx, sky, output) in jobs)
            {
                // rmtxop transposes the result and collapses its three channels with the given
                // weights into one value per sensor and time step.
                cmds.Add($"dctimestep {Q(mtx)} {Q(sky)} " +
                         $"| rmtxop -fa -t -c 0.265 0.670 0.065 - " +
                         $"> {Q(output)} &");
                cmds.Add(tag + "_PID=$!");
                waitedTags.Add(tag + "_PID");
            }
            // Integer progress: chunk 0 of 4 reports 8+52×1/4=21, and the last chunk reports 60.
            cmds.Add(Progress(Span(chunk, chunkCount, 8, 60)));
        }

        // Waits run in launch order; with 2 chunks there are 6 jobs, so the first wait reports
        // 60+35×1/6=65 and the last 95.
        for (int j = 0; j < waitedTags.Count; j++)
        {
            cmds.Add("wait $" + waitedTags[j]);
            cmds.Add(Progress(Span(j, waitedTags.Count, 60, 95)));
        }

        // Runs only after every wait above. The total is sky minus the direct-only sky (scaled by
        // −1) plus the sun-source direct part.
        for (int chunk = 0; chunk < chunkCount; chunk++)
        {
            string suffix = Suffix(chunk, chunkCount);
            cmds.Add($"rmtxop {Q("Rad/output/annualR_dc" + suffix + ".ill")} + -s -1 " +
                     $"{Q("Rad/output/annualR_dcd" + suffix + ".ill")} + {Q(AnnualDirIllFor(chunk, chunkCount))} " +
                     $"> {Q(AnnualTotalIllFor(chunk, chunkCount))}");
        }
        cmds.Add(Progress(100));
        return cmds;
    }

    /// <summary>
    /// Double quotes keep paths with spaces as single shell words.
    /// </summary>
    static string Q(string s) => '"' + s + '"';
}
