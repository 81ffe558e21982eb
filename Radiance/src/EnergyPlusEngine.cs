/*
 * Runs the EnergyPlus executable on one input file with an EPW weather file and returns the path
 * of the ESO file it writes. IsAvailable turns the ToolPaths check into a bool and a message.
 * RunNative repeats that check, confirms both files exist, builds the arguments and hands the
 * process to an ICommandExecutor, which is a ProcessCommandExecutor when none is injected.
 */
namespace Radiance;

using MetaFOAM;
using System.Diagnostics;

public sealed class EnergyPlusEngine
{
    private readonly ICommandExecutor _executor;

    public EnergyPlusEngine(ICommandExecutor? executor = null)
    {
        _executor = executor ?? new ProcessCommandExecutor();
    }

    public string Name => "EnergyPlus (native)";

    public bool IsAvailable(out string reason)
    {
        try
        {
            ToolPaths.CheckEnergyPlus();
            reason = "";
            return true;
        }
        catch (Exception ex)
        {
            reason = ex.Message;
            return false;
        }
    }

    public string RunNative(string caseDir, string inputFile, string epwPath,
                            string projectName = "EddySim", int timeoutMinutes = 30,
                            CancellationToken ct = default, Action<string>? onOutput = null)
    {
        ToolPaths.CheckEnergyPlus();
        if (!File.Exists(inputFile)) throw new FileNotFoundException($"EnergyPlus input not found: {inputFile}");
        if (!File.Exists(epwPath)) throw new FileNotFoundException($"EPW not found: {epwPath}");

        // The process runs in the input file's folder, and the ESO is looked for in that same
        // folder.
        string spaceDir = Path.GetDirectoryName(Path.GetFullPath(inputFile))!;
        var start = new ProcessStartInfo(ToolPaths.EnergyPlusExe) { WorkingDirectory = spaceDir };
        start.ArgumentList.Add("-r");
        start.ArgumentList.Add("-w"); start.ArgumentList.Add(Path.GetFullPath(epwPath));
        start.ArgumentList.Add("-p"); start.ArgumentList.Add(projectName);
        start.ArgumentList.Add(Path.GetFullPath(inputFile));

        CommandResult res = _executor.Execute(start, timeoutMinutes, ct, onOutput);
        // A nonzero exit throws with both stderr and stdout in the message, so a failed run never
        // returns a path.
        if (res.ExitCode != 0)
            throw new InvalidOperationException($"EnergyPlus failed (exit {res.ExitCode}).\n{res.StdErr}\n{res.StdOut}");

        // The ESO name is the -p prefix followed by "out.eso"; with the default prefix this is
        // EddySimout.eso.
        string eso = Path.Combine(spaceDir, projectName + "out.eso");
        if (!File.Exists(eso)) throw new FileNotFoundException($"EnergyPlus produced no ESO at {eso}.");
        return eso;
    }
}
