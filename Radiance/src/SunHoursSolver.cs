using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MetaFOAM;

namespace Radiance;

/// <summary>Per-point sun-hours from one solve.</summary>
public sealed class SunHoursResult
{
    /// <summary>One entry per input point, 0 wherever nothing is sunlit.</summary>
    public double[] SunlitHours { get; init; } = Array.Empty<double>();

    /// <summary>SunlitHours divided by the total weighted hours of all sun vectors.</summary>
    public double[] SunlitFraction { get; init; } = Array.Empty<double>();

    /// <summary>Number of distinct sun directions traced.</summary>
    public int DaylightHours { get; init; }

    /// <summary>Input vectors folded into an equal direction or skipped as zero.</summary>
    public int MergedDuplicateDirections { get; init; }

    /// <summary>Occlusion queries actually run.</summary>
    public long RaysTraced { get; init; }
}

/// <summary>Sun vectors from weather data, and hours of sun per sensor point.</summary>
public static class SunHoursSolver
{
    /// <summary>Converts hourly solar elevation and azimuth in degrees to unit vectors pointing at the sun,
    /// skipping hours with the sun at or below the horizon.</summary>
    public static List<SunVector> SunVectorsFromWeather(IReadOnlyList<double> solarElevationDeg,
                                                        IReadOnlyList<double> solarAzimuthDeg,
                                                        int startHour = 0, int endHour = 8760)
    {
        if (solarElevationDeg is null) throw new ArgumentNullException(nameof(solarElevationDeg));
        if (solarAzimuthDeg is null) throw new ArgumentNullException(nameof(solarAzimuthDeg));

        int first = Math.Max(0, startHour);
        // The range is clamped to the shorter series and to endHour; a reversed range yields an
        // empty list.
        int last = Math.Min(Math.Min(solarElevationDeg.Count, solarAzimuthDeg.Count), endHour);
        var vectors = new List<SunVector>(Math.Max(0, last - first));
        for (int h = first; h < last; h++)
        {
            double elevationDeg = solarElevationDeg[h];
            // Hours with the sun on or below the horizon are dropped, so they carry no weight in
            // later totals.
            if (elevationDeg <= 0) continue; // below the horizon: no sun
            double el = elevationDeg * Math.PI / 180.0;
            double az = solarAzimuthDeg[h] * Math.PI / 180.0;
            double cosEl = Math.Cos(el);
            // The x component is sin(azimuth) and y is cos(azimuth), so azimuth 0 points along +y
            // and 90 points along +x, with z up. For example, elevation 30 and azimuth 90 give
            // about (0.866, 0, 0.5).
            vectors.Add(new SunVector(cosEl * Math.Sin(az), cosEl * Math.Cos(az), Math.Sin(el)));
        }
        return vectors;
    }

    /// <summary>Sunlit hours at each point, tracing every distinct sun direction against the BVH.</summary>
    /// <param name="offset">Step along a point's own normal before tracing.</param>
    /// <param name="hoursPerStep">Weight of each sun vector.</param>
    /// <param name="ct">Observed between batches of points.</param>
    /// <remarks>With normals given, a sun at or behind a point's surface is not traced and counts as no sun.</remarks>
    public static SunHoursResult Solve(ShadowBvh bvh,
                                       IReadOnlyList<Vec3> points,
                                       IReadOnlyList<SunVector> sunVectors,
                                       IReadOnlyList<Vec3>? normals = null,
                                       double offset = 0.01,
                                       double hoursPerStep = 1.0,
                                       CancellationToken ct = default)
    {
        if (bvh is null) throw new ArgumentNullException(nameof(bvh));
        if (points is null) throw new ArgumentNullException(nameof(points));
        if (sunVectors is null) throw new ArgumentNullException(nameof(sunVectors));
        // Normals are all-or-nothing and are matched to points by index.
        if (normals is not null && normals.Count != points.Count)
            throw new ArgumentException("one normal per point, or none", nameof(normals));

        // Merge sun vectors that point the same way, summing their weights.
        var uniqueIndex = new Dictionary<(long X, long Y, long Z), int>();
        var dirs = new List<Vec3>();
        var weights = new List<double>();
        foreach (var s in sunVectors)
        {
            // A zero vector has no direction; it is counted only in MergedDuplicateDirections.
            if (s.IsZero) continue;
            var d = new Vec3(s.X, s.Y, s.Z).Unitized();
            // Directions are quantized after unitizing, so vectors of different length but the
            // same direction share a key.
            var key = (Quantize(d.X), Quantize(d.Y), Quantize(d.Z));
            if (uniqueIndex.TryGetValue(key, out int i)) weights[i] += hoursPerStep;
            else { uniqueIndex[key] = dirs.Count; dirs.Add(d); weights.Add(hoursPerStep); }
        }

        var hours = new double[points.Count];
        var fraction = new double[points.Count];
        // This total includes directions later skipped per point by the normal test, so the
        // fraction is relative to all sun hours.
        double totalHours = weights.Sum();
        long rays = 0;
        // With no directions or no points, zero-filled arrays of the points' length are returned.
        if (dirs.Count == 0 || points.Count == 0)
            return new SunHoursResult { SunlitHours = hours, SunlitFraction = fraction,
                                        DaylightHours = 0, MergedDuplicateDirections = sunVectors.Count - dirs.Count, RaysTraced = 0 };

        // Ray reciprocals are prepared once per direction, not once per point.
        var dirArray = new Vec3[dirs.Count];
        var weightArray = new double[dirs.Count];
        var sunRays = new ShadowBvh.SunRay[dirs.Count];
        for (int k = 0; k < dirs.Count; k++)
        {
            dirArray[k] = dirs[k];
            weightArray[k] = weights[k];
            sunRays[k] = new ShadowBvh.SunRay(dirs[k]);
        }

        bool hasNormals = normals is not null;
        // Each batch writes only its own point indices in hours and fraction, so no locking is
        // needed. The returned counts are summed into rays.
        rays += ParallelPoints.Run(points.Count, (from, to) =>
        {
            long mine = 0;
            for (int p = from; p < to; p++)
            {
                var pt = points[p];
                // The unit normal serves both for the offset and for the facing test; without
                // normals the point is traced as given.
                var unitNormal = hasNormals ? normals![p].Unitized() : default;
                double sunlit = 0;

                // Step off the surface along the normal so a point does not shade itself.
                var origin = hasNormals
                    ? new Vec3(pt.X + unitNormal.X * offset, pt.Y + unitNormal.Y * offset, pt.Z + unitNormal.Z * offset)
                    : pt;
                for (int k = 0; k < dirArray.Length; k++)
                {
                    // A sun at or behind the surface cannot light it.
                    if (hasNormals && Vec3.Dot(unitNormal, dirArray[k]) <= 0) continue;
                    mine++;
                    // A second, smaller step along the ray follows the normal offset, because
                    // IsOccluded steps again by 1e-4.
                    if (!bvh.IsOccluded(origin, in sunRays[k], 1e-4)) sunlit += weightArray[k];
                }

                hours[p] = sunlit;
                fraction[p] = totalHours > 0 ? sunlit / totalHours : 0;
            }
            return mine;
        }, ct);

        return new SunHoursResult
        {
            SunlitHours = hours,
            SunlitFraction = fraction,
            DaylightHours = dirs.Count,
            MergedDuplicateDirections = sunVectors.Count - dirs.Count,
            RaysTraced = rays,
        };
    }

    // Directions that agree to six decimals are merged.
    static long Quantize(double v) => (long)Math.Round(v * 1e6);

    /// <summary>Flattens a mesh into nine doubles per triangle, the layout <see cref="ShadowBvh"/> takes.</summary>
    public static double[] TrianglesFrom(STLMesh mesh)
    {
        if (mesh is null) throw new ArgumentNullException(nameof(mesh));

        var result = new double[mesh.Faces.Count * 9];
        for (int f = 0; f < mesh.Faces.Count; f++)
        {
            int[] face = mesh.Faces[f];
            // Only the first three indices of each face are read, so faces are taken as triangles.
            for (int c = 0; c < 3; c++)
            {
                double[] vertex = mesh.Vertices[face[c]];
                result[f * 9 + c * 3] = vertex[0];
                result[f * 9 + c * 3 + 1] = vertex[1];
                result[f * 9 + c * 3 + 2] = vertex[2];
            }
        }
        return result;
    }
}
