namespace MetaFOAM;

/// <summary>A vector pointing from the ground at the sun, for one time step.</summary>
public readonly struct SunVector
{
    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public SunVector(double x, double y, double z)
    {
        X = x; Y = y; Z = z;
    }

    /// <summary>True when the vector has no direction.</summary>
    public bool IsZero => X == 0 && Y == 0 && Z == 0;
}
