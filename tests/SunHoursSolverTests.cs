using MetaFOAM;
using Radiance;
using Xunit;

public class SunHoursSolverTests
{
    // A wall in the plane y = 5, 100 wide and 10 high, as two triangles.
    static readonly ShadowBvh Wall = new(SunHoursSolver.TrianglesFrom(new STLMesh
    {
        Vertices = { new double[] { -50, 5, 0 }, new double[] { 50, 5, 0 }, new double[] { 50, 5, 10 }, new double[] { -50, 5, 10 } },
        Faces = { new[] { 0, 1, 2 }, new[] { 0, 2, 3, 99 } },
    }));

    [Fact]
    public void PointBehindTheWallGetsFewerHours()
    {
        // Three hours with the sun behind the wall (azimuth 0 points along +y), one from the east,
        // and two at night.
        var suns = SunHoursSolver.SunVectorsFromWeather(
            new double[] { -5, 10, 30, 50, 30, 0 }, new double[] { 0, 0, 0, 0, 90, 0 });
        Assert.Equal(4, suns.Count);

        var result = SunHoursSolver.Solve(Wall, new[] { new Vec3(0, 0, 0), new Vec3(0, 20, 0) }, suns);

        Assert.Equal(new double[] { 1, 4 }, result.SunlitHours);
        Assert.Equal(new double[] { 0.25, 1 }, result.SunlitFraction);
        Assert.Equal(4, result.DaylightHours);
        Assert.Equal(8, result.RaysTraced);
    }

    [Fact]
    public void SunVectorsPointAtTheSunWithinTheHourRange()
    {
        var elevation = new double[] { 30, 30, 30, 30 };
        var azimuth = new double[] { 90, 0, 180 };
        var east = Assert.Single(SunHoursSolver.SunVectorsFromWeather(elevation, azimuth, 0, 1));
        Assert.Equal(Math.Sqrt(3) / 2, east.X, 9);
        Assert.Equal(0, east.Y, 9);
        Assert.Equal(0.5, east.Z, 9);

        // The range ends with the shorter series; a reversed range is empty.
        var rest = SunHoursSolver.SunVectorsFromWeather(elevation, azimuth, 1);
        Assert.Equal(2, rest.Count);
        Assert.Equal(-Math.Sqrt(3) / 2, rest[1].Y, 9);
        Assert.Empty(SunHoursSolver.SunVectorsFromWeather(elevation, azimuth, 3, 1));
    }

    [Fact]
    public void NormalsSkipSunsBehindTheSurfaceAndOffsetTheOrigin()
    {
        var south = new[] { new SunVector(0, -Math.Sqrt(3), 1), new SunVector(0, Math.Sqrt(3), 1) };
        // North of the wall, facing it: the northern sun is behind the surface and is not traced,
        // and the southern one is blocked by the wall unless the offset steps through it.
        var point = new[] { new Vec3(0, 5.5, 1) };
        var normal = new[] { new Vec3(0, -2, 0) };

        var near = SunHoursSolver.Solve(Wall, point, south, normal);
        Assert.Equal(0, near.SunlitHours[0]);
        Assert.Equal(1, near.RaysTraced);

        var far = SunHoursSolver.Solve(Wall, point, south, normal, offset: 1);
        Assert.Equal(1, far.SunlitHours[0]);
        Assert.Equal(0.5, far.SunlitFraction[0]);

        Assert.Throws<ArgumentException>(() => SunHoursSolver.Solve(Wall, point, south, Array.Empty<Vec3>()));
    }

    [Fact]
    public void EqualDirectionsMergeAndZeroVectorsAreSkipped()
    {
        var suns = new[] { new SunVector(0, 0, 1), new SunVector(0, 0, 3), new SunVector(0, 0, 0), new SunVector(1, 0, 1) };

        var result = SunHoursSolver.Solve(Wall, new[] { new Vec3(0, 0, 0) }, suns, hoursPerStep: 0.5);

        Assert.Equal(2, result.DaylightHours);
        Assert.Equal(2, result.MergedDuplicateDirections);
        Assert.Equal(1.5, result.SunlitHours[0]);
        Assert.Equal(2, result.RaysTraced);

        var none = SunHoursSolver.Solve(Wall, new[] { new Vec3(0, 0, 0) }, new[] { new SunVector(0, 0, 0) });
        Assert.Equal(new double[] { 0 }, none.SunlitHours);
        Assert.Equal(0, none.DaylightHours);
    }

    [Fact]
    public void CancelledSolveThrows()
    {
        var points = Enumerable.Range(0, 1000).Select(i => new Vec3(i, 0, 0)).ToArray();
        Assert.ThrowsAny<OperationCanceledException>(() =>
            SunHoursSolver.Solve(Wall, points, new[] { new SunVector(0, 0, 1) }, ct: new CancellationToken(true)));
    }
}
