namespace MetaFOAM;

/// <summary>The exit code and the collected output streams of a finished command.</summary>
public sealed record CommandResult(int ExitCode, string StdOut, string StdErr);
