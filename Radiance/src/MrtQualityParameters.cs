namespace Radiance;

/// <summary>Radiance ambient settings for the MRT daylight-coefficient runs.</summary>
public sealed class MrtQualityParameters
{
    /// <summary>-ad of the sky runs.</summary>
    public int AmbientDivisions { get; init; }

    /// <summary>-ab of the sky run over the full scene.</summary>
    public int AmbientBounces { get; init; }

    /// <summary>-lw of the sky runs, as flag text.</summary>
    public string LimitWeightFlag { get; init; } = "";

    /// <summary>-ad of the sun-source run.</summary>
    public int SunAmbientDivisions { get; init; }

    /// <summary>-lw of the sun-source run, as flag text.</summary>
    public string SunLimitWeightFlag { get; init; } = "";
}
