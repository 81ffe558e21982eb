namespace Radiance;

using MetaFOAM;

/// <summary>Container layout for the Radiance and EnergyPlus tools.</summary>
public sealed class RadEpInstallProfile
{
    public required string Name { get; init; }

    // A Radiance build with EnergyPlus bundled under /usr/local/EnergyPlus-<version>.
    public required string DockerImageName { get; init; }

    /// <summary>Image for the DDS container.</summary>
    public string? DdsDockerImageName { get; init; }

    /// <summary>Platform to request when pulling <see cref="DdsDockerImageName"/>.</summary>
    public string? DdsDockerPlatform { get; init; }

    /// <summary>
    /// Decided from the host's native platform; arm64 hosts get the arm64 image and platform, all
    /// others the amd64 ones.
    /// </summary>
    static bool IsArm64Host => OpenFoamInstallProfile.NativeDockerPlatform == "linux/arm64";

    public string DockerPlatform { get; init; } = "linux/amd64";

    public string DockerRadianceBin { get; init; } = "/opt/radiance/bin";

    public string DockerRadianceLib { get; init; } = "/opt/radiance/lib";

    /// <summary>
    /// Built from the version in ToolPaths, so the directory follows that version rather than the
    /// image tag.
    /// </summary>
    public string DockerEnergyPlusDir { get; init; } = "/usr/local/EnergyPlus-" + ToolPaths.EnergyPlusVersionDashed;

    /// <summary>
    /// Built once on first access; the host check is therefore fixed for the life of the process,
    /// and Name is the same on both architectures.
    /// </summary>
    public static RadEpInstallProfile Default { get; } = new()
    {
        Name = "Radiance-rad6R0P2_EnergyPlus-26.1.0",
        DockerImageName = IsArm64Host
            ? "docker.io/exampleuser/radiance-energyplus:rad6R0P2-ep2610-arm64"
            : "docker.io/exampleuser/radiance-energyplus:rad6R0P2-ep2610",
        DockerPlatform = IsArm64Host ? "linux/arm64" : "linux/amd64",
    };
}
