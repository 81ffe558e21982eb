namespace Radiance;

/// <summary>The ambient settings of each <see cref="MrtQuality"/>.</summary>
public static class MrtQualityPresets
{
    /// <summary>
    /// Each step up doubles or quadruples the divisions and adds a bounce; -lw stays near
    /// 1 / -ad so that the extra rays are not cut off by the weight limit.
    /// </summary>
    public static MrtQualityParameters For(MrtQuality quality) => quality switch
    {
        MrtQuality.Draft => Preset(2, 1024, "1e-3", 256, "4e-3"),
        MrtQuality.Fast => Preset(3, 4096, "2.5e-4", 512, "2e-3"),
        MrtQuality.Standard => Preset(5, 16384, "6e-5", 1024, "1e-3"),
        MrtQuality.Accurate => Preset(6, 32768, "3e-5", 2048, "5e-4"),
        MrtQuality.High => Preset(7, 65536, "1.5e-5", 4096, "2.5e-4"),
        MrtQuality.Reference => Preset(8, 131072, "7.5e-6", 8192, "1.25e-4"),
        _ => throw new ArgumentOutOfRangeException(nameof(quality), quality, "no preset for this quality"),
    };

    static MrtQualityParameters Preset(int bounces, int divisions, string limitWeight, int sunDivisions, string sunLimitWeight) => new()
    {
        AmbientBounces = bounces,
        AmbientDivisions = divisions,
        LimitWeightFlag = limitWeight,
        SunAmbientDivisions = sunDivisions,
        SunLimitWeightFlag = sunLimitWeight,
    };
}
