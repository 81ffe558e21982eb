namespace Radiance;

/// <summary>Sensor files of a run split into chunks.</summary>
public static class RadianceSensorChunks
{
    /// <summary>A chunk's sensor file; an unsplit run keeps the unsuffixed name, as
    /// <see cref="RadianceDdsSteps.AnnualTotalIllFor"/> does.</summary>
    public static string SensorsFile(int chunk, int chunkCount) =>
        chunkCount > 1 ? $"Rad/sensors_{chunk}.pts" : "Rad/sensors.pts";
}
