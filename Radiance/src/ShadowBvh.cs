using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.Intrinsics;
using System.Threading;
using System.Threading.Tasks;
using MetaFOAM;

namespace Radiance;

/// <summary>Binary SAH BVH over a triangle soup, collapsed into four-wide nodes for occlusion queries.</summary>
public sealed partial class ShadowBvh
{
    /// <summary>
    /// Leaves hold at most MinLeaf triangles unless SAH or a tight centroid spread keeps up to
    /// MaxLeaf; counts must stay under 32 to fit the leaf encoding's five bits.
    /// </summary>
    const int MinLeaf = 4, MaxLeaf = 16, Bins = 12;
    /// <summary>
    /// A stored triangle is v0 followed by edge1 = v1 - v0 and edge2 = v2 - v0, so each one takes
    /// nine doubles.
    /// </summary>
    const int TriStride = 9;
    /// <summary>
    /// Relative widening of each box's far distance, on top of _slopAdd.
    /// </summary>
    const float SlopMul = 1.0002f;

    readonly double[] _tri;       // v0, then two edges, nine per triangle
    readonly float[] _bounds;     // per node six runs of four: min x, max x, min y, max y, min z, max z
    readonly int[] _child;        // per node, four: >= 0 is a node, < 0 is Leaf(start, count)
    readonly double _cx, _cy, _cz; // model center; float bounds are stored relative to it
    readonly double _tMax;        // ray length past which no hit counts
    readonly float _tMaxF;        // _tMax in float, widened by SlopMul
    readonly float _slopAdd;      // absolute slack added to each box's far distance

    public int TriangleCount { get; }
    public Vec3 Min { get; }
    public Vec3 Max { get; }

    public ShadowBvh(IReadOnlyList<double> triangleVertices)
    {
        if (triangleVertices is null) throw new ArgumentNullException(nameof(triangleVertices));
        // The input is flat xyz triples, three vertices per triangle; any remainder means a
        // truncated triangle.
        if (triangleVertices.Count % 9 != 0)
            throw new ArgumentException("expected 9 doubles per triangle", nameof(triangleVertices));

        TriangleCount = triangleVertices.Count / 9;
        // An empty model gets no nodes at all, so IsOccluded must return early before it reads the
        // root.
        if (TriangleCount == 0) { _tri = Array.Empty<double>(); _bounds = Array.Empty<float>(); _child = Array.Empty<int>(); Min = Max = new Vec3(0, 0, 0); return; }

        int n = TriangleCount;
        // Per-triangle boxes and centroids are interleaved xyz, indexed t * 3 + axis.
        var bmin = new double[n * 3]; var bmax = new double[n * 3]; var cent = new double[n * 3];
        double minx = double.MaxValue, miny = double.MaxValue, minz = double.MaxValue;
        double maxx = double.MinValue, maxy = double.MinValue, maxz = double.MinValue;
        for (int t = 0; t < n; t++)
        {
            int src = t * 9;
            for (int a = 0; a < 3; a++)
            {
                double p0 = triangleVertices[src + a], p1 = triangleVertices[src + 3 + a], p2 = triangleVertices[src + 6 + a];
                double lo = Math.Min(p0, Math.Min(p1, p2)), hi = Math.Max(p0, Math.Max(p1, p2));
                bmin[t * 3 + a] = lo; bmax[t * 3 + a] = hi; cent[t * 3 + a] = (lo + hi) * 0.5;
            }
            if (bmin[t * 3] < minx) minx = bmin[t * 3]; if (bmin[t * 3 + 1] < miny) miny = bmin[t * 3 + 1];
            if (bmin[t * 3 + 2] < minz) minz = bmin[t * 3 + 2];
            if (bmax[t * 3] > maxx) maxx = bmax[t * 3]; if (bmax[t * 3 + 1] > maxy) maxy = bmax[t * 3 + 1];
            if (bmax[t * 3 + 2] > maxz) maxz = bmax[t * 3 + 2];
        }

        Min = new Vec3(minx, miny, minz);
        Max = new Vec3(maxx, maxy, maxz);
        // Twice the diagonal plus one unit exceeds any chord through the box. For example, a 30 x
        // 40 x 0 model has a diagonal of 50, which gives a ray length of 101.
        _tMax = (Max - Min).Length * 2 + 1; // longer than any path through the model's bounds
        // This is widened so that float rounding of the ray length cannot clip a box the double
        // test would reach.
        _tMaxF = (float)_tMax * SlopMul;
        // Absolute slack scales with model size. For a ray length of 101 it adds about 1e-4 +
        // 1e-4.
        _slopAdd = (float)(_tMax * 1e-6) + 1e-4f;
        // Float bounds are stored relative to the center, which keeps large world coordinates
        // within float precision.
        _cx = (minx + maxx) * 0.5; _cy = (miny + maxy) * 0.5; _cz = (minz + maxz) * 0.5;

        int[] idx = new int[n];
        for (int i = 0; i < n; i++) idx[i] = i;
        var builder = new BinaryBuilder(idx, bmin, bmax, cent);
        // The build permutes idx in place, and leaf ranges index into that permuted order.
        builder.Build(0, n);

        // Reorder the triangle data to build order once, so leaf iteration is sequential.
        _tri = new double[n * TriStride];
        for (int k = 0; k < n; k++)
        {
            // idx[k] maps a build position back to the original triangle, so leaf
            // start..start+count reads _tri directly.
            int src = idx[k] * 9, dst = k * TriStride;
            double ax = triangleVertices[src], ay = triangleVertices[src + 1], az = triangleVertices[src + 2];
            _tri[dst] = ax; _tri[dst + 1] = ay; _tri[dst + 2] = az;
            _tri[dst + 3] = triangleVertices[src + 3] - ax; _tri[dst + 4] = triangleVertices[src + 4] - ay; _tri[dst + 5] = triangleVertices[src + 5] - az;
            _tri[dst + 6] = triangleVertices[src + 6] - ax; _tri[dst + 7] = triangleVertices[src + 7] - ay; _tri[dst + 8] = triangleVertices[src + 8] - az;
        }

        // Collapse the binary tree into four-wide nodes; a leaf root gets a single node with one slot.
        var bounds = new List<float>(); var child = new List<int>();
        // A root that is itself a leaf has no children to lift, so it occupies lane 0 of a single
        // wide node.
        if (builder.IsLeaf(0)) { AppendNode(bounds, child); FillSlot(bounds, child, 0, 0, builder, 0, EncodeLeaf(builder, 0)); }
        else Collapse(builder, 0, bounds, child);
        _bounds = bounds.ToArray(); _child = child.ToArray();
    }

    // Decode as ~v >> 5 and ~v & 31. Signed >> keeps start exact.
    static int EncodeLeaf(BinaryBuilder b, int node) => ~((b.Start(node) << 5) | b.Count(node));

    static void AppendNode(List<float> bounds, List<int> child)
    {
        // Empty slots: bounds far outside the model so no ray enters them, and -1 decodes to an empty leaf.
        for (int i = 0; i < 4 * 6; i++) bounds.Add(1e30f);
        for (int i = 0; i < 4; i++) child.Add(-1);
    }

    /// <summary>
    /// Writes one lane's float box and child code; the layout is min x, max x, min y, max y, min z,
    /// max z, with four lanes per run.
    /// </summary>
    void FillSlot(List<float> bounds, List<int> child, int wide, int slot, BinaryBuilder b, int binaryNode, int encoded)
    {
        var box = b.BoundsOf(binaryNode);
        int o = wide * 4 * 6;
        // Down/Up, so the float box contains the double one and no real hit is lost.
        bounds[o + slot] = Down(box[0] - _cx); bounds[o + 4 + slot] = Up(box[3] - _cx);
        bounds[o + 2 * 4 + slot] = Down(box[1] - _cy); bounds[o + 3 * 4 + slot] = Up(box[4] - _cy);
        bounds[o + 4 * 4 + slot] = Down(box[2] - _cz); bounds[o + 5 * 4 + slot] = Up(box[5] - _cz);
        child[wide * 4 + slot] = encoded;
    }

    /// <summary>Writes a wide node for <paramref name="node"/> and recurses into its inner lanes; returns the wide node's index.</summary>
    int Collapse(BinaryBuilder b, int node, List<float> bounds, List<int> child)
    {
        // Wide nodes are appended depth-first, and this index is taken before the children recurse
        // and append their own.
        int wide = child.Count / 4;
        AppendNode(bounds, child);

        // Lift grandchildren into the four lanes; a leaf child takes one lane itself.
        Span<int> slot = stackalloc int[4]; int lanes = 0;
        // An inner binary node has two children, and each contributes either itself or its two
        // children, so at most four lanes are filled. Unfilled lanes keep AppendNode's far boxes.
        Span<int> pending = stackalloc int[2] { b.Left(node), b.Right(node) };
        foreach (int candidate in pending)
        {
            if (b.IsLeaf(candidate)) slot[lanes++] = candidate;
            else { slot[lanes++] = b.Left(candidate); slot[lanes++] = b.Right(candidate); }
        }

        for (int l = 0; l < lanes; l++)
        {
            int c = slot[l];
            // The child is collapsed before its own slot is filled, because the encoded value is
            // the child's wide index.
            int encoded = b.IsLeaf(c) ? EncodeLeaf(b, c) : Collapse(b, c, bounds, child);
            FillSlot(bounds, child, wide, l, b, c, encoded);
        }
        return wide;
    }

    // Round a min down and a max up, so the float box always contains the double box.
    static float Down(double v) { var f = (float)v; return f <= v ? f : MathF.BitDecrement(f); }
    static float Up(double v) { var f = (float)v; return f >= v ? f : MathF.BitIncrement(f); }

    /// <summary>Two-sided occlusion along <paramref name="sunDirection"/> from <paramref name="origin"/>.</summary>
    /// <param name="epsilon">Step along the ray before testing.</param>
    public bool IsOccluded(Vec3 origin, Vec3 sunDirection, double epsilon = 1e-4)
    {
        var ray = new SunRay(sunDirection);
        return IsOccluded(origin, in ray, epsilon);
    }

    /// <summary>Occlusion test with the ray's reciprocals already prepared.</summary>
    public bool IsOccluded(Vec3 origin, in SunRay ray, double epsilon = 1e-4)
    {
        // No nodes exist for an empty model.
        if (TriangleCount == 0) return false;

        // Step off the surface before testing, or every start point reports its own face.
        double ox = origin.X + ray.Dx * epsilon;
        double oy = origin.Y + ray.Dy * epsilon;
        double oz = origin.Z + ray.Dz * epsilon;

        // The origin is made relative to the model center in double before narrowing, matching how
        // the bounds were stored.
        var ox4 = Vector128.Create((float)(ox - _cx));
        var oy4 = Vector128.Create((float)(oy - _cy));
        var oz4 = Vector128.Create((float)(oz - _cz));
        // Multiplying by a reciprocal replaces a division per slab. Capped infinities keep an
        // axis-parallel ray's slab test finite.
        var ix4 = Vector128.Create(ray.InvX);       // hoisted: these are reciprocals
        var iy4 = Vector128.Create(ray.InvY);
        var iz4 = Vector128.Create(ray.InvZ);
        var zero = Vector128<float>.Zero;
        var tFar = Vector128.Create(_tMaxF);
        var slop = Vector128.Create(SlopMul);
        var floor = Vector128.Create(_slopAdd);

        // Explicit stack of wide nodes still to visit.
        Span<int> stack = stackalloc int[128]; int sp = 0;
        int node = 0; // root is always wide node 0
        while (true)
        {
            int o = node * 4 * 6;
            // A lane's box is entered only where the per-axis distances overlap. Because empty
            // lanes sit at 1e30 and are skipped on the +x side, they never overlap.
            var tx1 = (Vector128.Create(_bounds, o) - ox4) * ix4;
            var tx2 = (Vector128.Create(_bounds, o + 4) - ox4) * ix4;
            var ty1 = (Vector128.Create(_bounds, o + 2 * 4) - oy4) * iy4;
            var ty2 = (Vector128.Create(_bounds, o + 3 * 4) - oy4) * iy4;
            var tz1 = (Vector128.Create(_bounds, o + 4 * 4) - oz4) * iz4;
            var tz2 = (Vector128.Create(_bounds, o + 5 * 4) - oz4) * iz4;

            // Min/max per axis handles negative reciprocals; near is clamped at zero.
            var near = Vector128.Max(Vector128.Max(Vector128.Min(tx1, tx2), Vector128.Min(ty1, ty2)),
                                     Vector128.Max(Vector128.Min(tz1, tz2), zero));
            // far is clamped to the ray length.
            var far = Vector128.Min(Vector128.Min(Vector128.Max(tx1, tx2), Vector128.Max(ty1, ty2)),
                                    Vector128.Min(Vector128.Max(tz1, tz2), tFar));

            // far is widened by SlopMul and _slopAdd so float rounding never drops a box.
            var hit = Vector128.LessThanOrEqual(near, far * slop + floor);
            // Only the low four lanes are meaningful.
            uint crossed = hit.ExtractMostSignificantBits() & 0b1111;

            while (crossed != 0)
            {
                // Lanes are taken lowest first, and each set bit is cleared after it is read.
                int lane = System.Numerics.BitOperations.TrailingZeroCount(crossed);
                crossed &= crossed - 1;
                int encoded = _child[(node * 4) + lane];
                // Inner lanes are deferred, while leaves are tested at once so the first hit
                // returns early.
                if (encoded >= 0) { stack[sp++] = encoded; continue; }
                // Leaf(start, count) -> triangles start..start+count-1
                int v = ~encoded, count = v & 31, start = v >> 5;
                for (int t = start, end = start + count; t < end; t++)
                    if (HitTriangle(t, ox, oy, oz, ray.Dx, ray.Dy, ray.Dz, _tMax)) return true;
            }

            if (sp == 0) return false;
            node = stack[--sp];
        }
    }

    // Moller-Trumbore over the stored vertex and edges.
    bool HitTriangle(int t, double ox, double oy, double oz, double dx, double dy, double dz, double tMax)
    {
        var tri = new ReadOnlySpan<double>(_tri, t * TriStride, TriStride);
        double e1x = tri[3], e1y = tri[4], e1z = tri[5], e2x = tri[6], e2y = tri[7], e2z = tri[8];
        double px = dy * e2z - dz * e2y, py = dz * e2x - dx * e2z, pz = dx * e2y - dy * e2x;
        double det = e1x * px + e1y * py + e1z * pz;
        // Ray parallel to the triangle's plane.
        if (det > -1e-12 && det < 1e-12) return false;
        double inv = 1.0 / det;
        double tx = ox - tri[0], ty = oy - tri[1], tz = oz - tri[2];
        double u = (tx * px + ty * py + tz * pz) * inv;
        if (u < 0 || u > 1) return false;
        double qx = ty * e1z - tz * e1y, qy = tz * e1x - tx * e1z, qz = tx * e1y - ty * e1x;
        double v = (dx * qx + dy * qy + dz * qz) * inv;
        if (v < 0 || u + v > 1) return false;
        double hit = (e2x * qx + e2y * qy + e2z * qz) * inv;
        // Hits at or behind the stepped-off origin are ignored.
        return hit > 0 && hit <= tMax;
    }

    /// <summary>A ray direction with its float reciprocals prepared for the slab test; infinite reciprocals are capped at 1e30.</summary>
    public readonly struct SunRay
    {
        public readonly double Dx, Dy, Dz;
        public readonly float InvX, InvY, InvZ;

        public SunRay(Vec3 direction)
        {
            Dx = direction.X; Dy = direction.Y; Dz = direction.Z;
            // A zero direction component divides to infinity, which is capped so that 0 * inf
            // cannot produce NaN in the slab test.
            InvX = Definite(1.0 / Dx); InvY = Definite(1.0 / Dy); InvZ = Definite(1.0 / Dz);
        }

        static float Definite(double inv)
            => double.IsInfinity(inv) ? (float)Math.CopySign(1e30, inv) : (float)inv;
    }

    /// <summary>Binary SAH tree builder over per-triangle bounds and centroids.</summary>
    private sealed partial class BinaryBuilder
    {
        readonly int[] _idx;          // triangle order, child index ranges map here
        readonly double[] _bmin, _bmax, _cent; // per-triangle, interleaved xyz
        readonly double[] _nb;        // node bounds, six per node: min xyz, max xyz
        readonly int[] _start, _count, _left, _right; // left < 0 -> leaf over start:start + count
        int _nodeCount;
        public int NodeCount => Volatile.Read(in _nodeCount);

        /// <summary>Subtrees are built in parallel only near the root and over enough triangles.</summary>
        const int ParallelDepth = 4;
        const int ParallelMinCount = 8192;

        public BinaryBuilder(int[] idx, double[] bmin, double[] bmax, double[] cent)
        {
            _idx = idx; _bmin = bmin; _bmax = bmax; _cent = cent;
            // For n >= 1 a binary tree has at most 2n - 1 nodes; the Max covers n = 0.
            int cap = Math.Max(1, 2 * idx.Length); // binary tree: at most 2n - 1 nodes
            _nb = new double[cap * 6];
            _start = new int[cap]; _count = new int[cap]; _left = new int[cap]; _right = new int[cap];
        }

        public bool IsLeaf(int node) => _left[node] < 0;
        public int Start(int node) => _start[node];
        public int Count(int node) => _count[node];
        public int Left(int node) => _left[node];
        public int Right(int node) => _right[node];
        /// <summary>Min xyz then max xyz of a node.</summary>
        public ReadOnlySpan<double> BoundsOf(int node) => new(_nb, node * 2 * 3, 6);

        public int Build(int start, int count) => Build(start, count, 0);

        int Build(int start, int count, int depth)
        {
            // Claim a node index atomically: subtrees may be built in parallel.
            int node = Interlocked.Increment(ref _nodeCount) - 1;
            _start[node] = start; _count[node] = count;
            _left[node] = _right[node] = -1;

            double minx = double.MaxValue, miny = double.MaxValue, minz = double.MaxValue;
            double maxx = double.MinValue, maxy = double.MinValue, maxz = double.MinValue;
            double cminx = double.MaxValue, cminy = double.MaxValue, cminz = double.MaxValue;
            double cmaxx = double.MinValue, cmaxy = double.MinValue, cmaxz = double.MinValue;

            // Node bounds and centroid bounds over the node's triangles.
            for (int k = start; k < start + count; k++)
            {
                int t = _idx[k];
                minx = Math.Min(minx, _bmin[t * 3]);     maxx = Math.Max(maxx, _bmax[t * 3]);
                miny = Math.Min(miny, _bmin[t * 3 + 1]); maxy = Math.Max(maxy, _bmax[t * 3 + 1]);
                minz = Math.Min(minz, _bmin[t * 3 + 2]); maxz = Math.Max(maxz, _bmax[t * 3 + 2]);
                cminx = Math.Min(cminx, _cent[t * 3]);     cmaxx = Math.Max(cmaxx, _cent[t * 3]);
                cminy = Math.Min(cminy, _cent[t * 3 + 1]); cmaxy = Math.Max(cmaxy, _cent[t * 3 + 1]);
                cminz = Math.Min(cminz, _cent[t * 3 + 2]); cmaxz = Math.Max(cmaxz, _cent[t * 3 + 2]);
            }
            int b = node * 6;
            _nb[b] = minx; _nb[b + 1] = miny; _nb[b + 2] = minz; _nb[b + 3] = maxx; _nb[b + 4] = maxy; _nb[b + 5] = maxz;
            // Small ranges stop as leaves before any split is tried.
            if (count <= MinLeaf) return node;

            // Split along the axis with the widest centroid spread.
            double ex = cmaxx - cminx, ey = cmaxy - cminy, ez = cmaxz - cminz;
            // Ties favor the later axis; for example, equal x and y spreads fall through to the y
            // or z comparison.
            int axis = ex > ey ? (ex > ez ? 0 : 2) : (ey > ez ? 1 : 2);
            double splitPos = axis == 0 ? cminx : (axis == 1 ? cminy : cminz);
            double extent = axis == 0 ? ex : (axis == 1 ? ey : ez);
            int mid = -1;
            // Centroids spread along the axis are binned. The last argument lets SAH keep a small
            // node as a leaf when splitting costs more.
            if (extent > 1e-12)
            {
                mid = BinnedSahSplit(start, count, axis, splitPos, extent, HalfArea(maxx - minx, maxy - miny, maxz - minz), count <= MaxLeaf);
            }
            else if (count > MaxLeaf)
            {
                // Identical centroids give no usable bins; halving guarantees progress for large
                // ranges, while small ranges stay leaves.
                mid = start + count / 2; // centroids coincide: split the range in half
            }
            if (mid < 0) return node;

            int leftCount = mid - start, rightCount = start + count - mid;
            // Only shallow, large subtrees are forked, which bounds the task count to about
            // 2^ParallelDepth.
            if (depth < ParallelDepth && count >= ParallelMinCount)
            {
                int lIx = 0, rIx = 0;
                Parallel.Invoke(
                    () => lIx = Build(start, leftCount, depth + 1),
                    () => rIx = Build(mid, rightCount, depth + 1));
                // Children are assigned after both tasks finish, because their indices are unknown
                // until then.
                _left[node] = lIx; _right[node] = rIx;
                return node;
            }
            // Left child gets indices [start, mid); right child gets [mid, start + count):
            // contiguity is what lets the traversal store a child as a {start, count} pair.
            _left[node] = Build(start, leftCount, depth + 1);
            _right[node] = Build(mid, rightCount, depth + 1);
            return node;
        }

        /// <summary>
        /// This is half the surface area of a box with these extents, the SAH cost weight.
        /// </summary>
        static double HalfArea(double x, double y, double z) => x * y + y * z + z * x;
    }
}
