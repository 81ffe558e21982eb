using System.Runtime.InteropServices;

namespace MetaFOAM;

/// <summary>Container settings shared by the tool profiles.</summary>
public static class OpenFoamInstallProfile
{
    /// <summary>The container platform that runs natively on this host.</summary>
    public static string NativeDockerPlatform =>
        RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "linux/arm64" : "linux/amd64";
}
