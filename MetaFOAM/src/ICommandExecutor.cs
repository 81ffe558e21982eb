using System.Diagnostics;

namespace MetaFOAM;

/// <summary>Runs an external command to its end.</summary>
public interface ICommandExecutor
{
    /// <summary>
    /// Runs <paramref name="start"/>, handing each output line to <paramref name="onOutput"/>;
    /// throws when <paramref name="timeoutMinutes"/> pass or <paramref name="ct"/> is cancelled.
    /// </summary>
    CommandResult Execute(ProcessStartInfo start, int timeoutMinutes, CancellationToken ct, Action<string>? onOutput);
}
