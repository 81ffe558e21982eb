/*
 * Runs an external process to its end, collecting standard output and standard error line by line
 * through asynchronous read events and passing each output line to the optional callback as it
 * arrives. A single linked token serves both the caller's cancellation and the timeout. When
 * either fires, the whole process tree is killed, and the exception type tells the caller which
 * one it was.
 */
using System.Diagnostics;
using System.Text;

namespace MetaFOAM;

/// <summary>Runs the command as a real process.</summary>
public sealed class ProcessCommandExecutor : ICommandExecutor
{
    public CommandResult Execute(ProcessStartInfo start, int timeoutMinutes, CancellationToken ct, Action<string>? onOutput)
    {
        // Redirecting the streams requires UseShellExecute to be off; these settings are written
        // into the caller's ProcessStartInfo itself.
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        start.RedirectStandardError = true;
        var stdOut = new StringBuilder();
        var stdErr = new StringBuilder();
        using var process = new Process { StartInfo = start };
        process.OutputDataReceived += (_, e) =>
        {
            // A null line marks the end of the stream and is not a line of output.
            if (e.Data is null) return;
            stdOut.AppendLine(e.Data);
            onOutput?.Invoke(e.Data);
        };
        process.ErrorDataReceived += (_, e) =>
        {
            if (e.Data is not null) stdErr.AppendLine(e.Data);
        };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // A timeout of 0 cancels at once, so the run is killed straight away and reported as timed
        // out.
        limit.CancelAfter(TimeSpan.FromMinutes(timeoutMinutes));
        try
        {
            process.WaitForExitAsync(limit.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException)
        {
            // A run that is left behind would keep writing into the case folder.
            process.Kill(entireProcessTree: true);
            // If the caller's token fired, its OperationCanceledException is thrown; otherwise
            // only the timer can have cancelled the linked token.
            ct.ThrowIfCancellationRequested();
            throw new TimeoutException($"{start.FileName} did not finish within {timeoutMinutes} minutes.");
        }
        // Waits for the last output lines as well.
        process.WaitForExit();
        return new CommandResult(process.ExitCode, stdOut.ToString(), stdErr.ToString());
    }
}
