/*
 * Declares plain enumerations with no explicit values, so each member's underlying int is its
 * position in its list, starting at zero.
 */
namespace Radiance;

public enum EpBoundaryCondition
{
    Outdoors,
    Surface,
    Ground,
    Adiabatic,
}

public enum EpFenSurfaceType
{
    Window,
    Door,
    GlassDoor,
}

public enum EpRoughness
{
    VerySmooth,
    Smooth,
    MediumSmooth,
    MediumRough,
    Rough,
    VeryRough,
}

public enum EpSunExposure
{
    SunExposed,
    NoSun,
}

public enum EpSurfaceType
{
    Wall,
    Floor,
    Roof,
    Ceiling,
}

public enum EpWindExposure
{
    WindExposed,
    NoWind,
}

public enum EsoType
{
    Zone,
    Face,
    Facility,
    Environment,
}

public enum MrtQuality
{
    Draft,
    Fast,
    Standard,
    Accurate,
    High,
    Reference,
}

public enum RadiationSurfaceType
{
    Building,
    Ground,
    Vegetation,
    Tree,
    Sky,
}

public enum SimulationType
{
    Simulated,
    Ambient,
    TemperatureInput,
    Ignore,
}
