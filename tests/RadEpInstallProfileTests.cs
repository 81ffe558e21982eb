/*
 * Checks that the default install profile picks the container platform and image suffix that match
 * the host's OS architecture, and that its name and install directory are fixed.
 */
using System.Runtime.InteropServices;
using Radiance;
using Xunit;

public class RadEpInstallProfileTests
{
    [Fact]
    public void DefaultProfileFitsThisHost()
    {
        var profile = RadEpInstallProfile.Default;
        bool arm64 = RuntimeInformation.OSArchitecture == Architecture.Arm64;

        Assert.Equal("Radiance-rad6R0P2_EnergyPlus-26.1.0", profile.Name);
        Assert.Equal(arm64 ? "linux/arm64" : "linux/amd64", profile.DockerPlatform);
        Assert.Equal(arm64, profile.DockerImageName.EndsWith("-arm64"));
        Assert.Equal("/usr/local/EnergyPlus-26-1-0", profile.DockerEnergyPlusDir);
    }
}
