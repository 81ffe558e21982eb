/*
 * Checks ShadowBvh, an occlusion query over a flat array of nine doubles per triangle, against a
 * brute-force Moller-Trumbore test of every triangle. A seeded soup of 9000 triangles and 3000
 * rays, some of them along an axis, must agree query by query. Small and empty inputs cover the
 * single-triangle root, the empty tree and an array length that is not a multiple of nine.
 */
using MetaFOAM;
using Radiance;
using Xunit;

public class ShadowBvhTests
{
    [Fact]
    public void LargeSoupAnswersAsBruteForce()
    {
        // The fixed seed 7 makes the soup and the rays repeatable, so a mismatch reproduces on
        // every run.
        var random = new Random(7);
        var soup = new double[9000 * 9];
        for (int t = 0; t < 9000; t++)
        {
            // Small triangles scattered through a 100-unit cube, far from the origin.
            double cx = 1000 + random.NextDouble() * 100, cy = 2000 + random.NextDouble() * 100, cz = random.NextDouble() * 100;
            for (int v = 0; v < 3; v++)
            {
                // Each vertex lies within 2 units of the centre on each axis, so no triangle spans
                // more than 4 units per axis.
                soup[t * 9 + v * 3] = cx + random.NextDouble() * 4 - 2;
                soup[t * 9 + v * 3 + 1] = cy + random.NextDouble() * 4 - 2;
                soup[t * 9 + v * 3 + 2] = cz + random.NextDouble() * 4 - 2;
            }
        }
        var bvh = new ShadowBvh(soup);
        Assert.Equal(9000, bvh.TriangleCount);

        int hits = 0;
        for (int q = 0; q < 3000; q++)
        {
            // Origins lie in the same cube as the triangles, so many rays start among the
            // geometry.
            var origin = new Vec3(1000 + random.NextDouble() * 100, 2000 + random.NextDouble() * 100, random.NextDouble() * 100);
            // Every tenth ray runs along an axis, where the slab test meets infinite reciprocals.
            var direction = q % 10 == 0
                ? new Vec3(q % 20 == 0 ? 1 : 0, 0, q % 20 == 0 ? 0 : -1)
                : new Vec3(random.NextDouble() - 0.5, random.NextDouble() - 0.5, random.NextDouble() - 0.5).Unitized();
            bool expected = BruteForce(soup, origin, direction);
            Assert.Equal(expected, bvh.IsOccluded(origin, direction));
            if (expected) hits++;
        }
        // The hit count must fall between 10% and 90% of the 3000 rays, so the test cannot pass on
        // rays that all miss or all hit.
        Assert.InRange(hits, 300, 2700);
    }

    [Fact]
    public void SmallModelsAndEmptyModels()
    {
        // One triangle is a leaf root; a ray through it hits, one beside it and one away from it do not.
        var one = new ShadowBvh(new double[] { 0, 0, 5, 10, 0, 5, 0, 10, 5 });
        // The triangle lies in z = 5 with legs of 10; (1, 1) is inside it, (9, 9) has u + v > 1
        // and falls outside, and the downward ray points away from it.
        Assert.True(one.IsOccluded(new Vec3(1, 1, 0), new Vec3(0, 0, 1)));
        Assert.False(one.IsOccluded(new Vec3(9, 9, 0), new Vec3(0, 0, 1)));
        Assert.False(one.IsOccluded(new Vec3(1, 1, 0), new Vec3(0, 0, -1)));

        Assert.False(new ShadowBvh(Array.Empty<double>()).IsOccluded(new Vec3(0, 0, 0), new Vec3(0, 0, 1)));
        // Ten doubles do not make a whole number of nine-value triangles.
        Assert.Throws<ArgumentException>(() => new ShadowBvh(new double[10]));
    }

    // Moller-Trumbore against every triangle, with the same step off the origin.
    static bool BruteForce(double[] soup, Vec3 origin, Vec3 d)
    {
        // Stepping 1e-4 along the ray first keeps a triangle that passes through the origin itself
        // from counting as a blocker.
        double ox = origin.X + d.X * 1e-4, oy = origin.Y + d.Y * 1e-4, oz = origin.Z + d.Z * 1e-4;
        for (int t = 0; t < soup.Length; t += 9)
        {
            double e1x = soup[t + 3] - soup[t], e1y = soup[t + 4] - soup[t + 1], e1z = soup[t + 5] - soup[t + 2];
            double e2x = soup[t + 6] - soup[t], e2y = soup[t + 7] - soup[t + 1], e2z = soup[t + 8] - soup[t + 2];
            double px = d.Y * e2z - d.Z * e2y, py = d.Z * e2x - d.X * e2z, pz = d.X * e2y - d.Y * e2x;
            double det = e1x * px + e1y * py + e1z * pz;
            // A near-zero determinant means the ray is parallel to the triangle's plane, which is
            // treated as a miss.
            if (Math.Abs(det) < 1e-12) continue;
            double tx = ox - soup[t], ty = oy - soup[t + 1], tz = oz - soup[t + 2];
            double u = (tx * px + ty * py + tz * pz) / det;
            if (u < 0 || u > 1) continue;
            double qx = ty * e1z - tz * e1y, qy = tz * e1x - tx * e1z, qz = tx * e1y - ty * e1x;
            double v = (d.X * qx + d.Y * qy + d.Z * qz) / det;
            if (v < 0 || u + v > 1) continue;
            // The last quotient is the distance along the ray; any hit strictly ahead counts, with
            // no upper limit, so the first blocker found ends the search.
            if ((e2x * qx + e2y * qy + e2z * qz) / det > 0) return true;
        }
        return false;
    }
}
