namespace MetaFOAM;

/// <summary>A point or direction in model space.</summary>
public readonly struct Vec3
{
    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public Vec3(double x, double y, double z)
    {
        X = x; Y = y; Z = z;
    }

    public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

    /// <summary>This vector scaled to length one; a zero vector stays zero.</summary>
    public Vec3 Unitized()
    {
        double length = Length;
        return length > 0 ? new Vec3(X / length, Y / length, Z / length) : this;
    }

    public static Vec3 operator -(Vec3 a, Vec3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    public static double Dot(Vec3 a, Vec3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
}
