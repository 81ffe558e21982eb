namespace Radiance;

public sealed partial class ShadowBvh
{
    private sealed partial class BinaryBuilder
    {
        /// <summary>
        /// Bins the centroids of _idx[start..start+count) along <paramref name="axis"/> into Bins
        /// bins from <paramref name="splitPos"/> over <paramref name="extent"/>, partitions the
        /// range at the bin boundary of least SAH cost and returns the first index of the right
        /// side. Returns -1 only when <paramref name="allowLeaf"/> is set and a leaf costs no more.
        /// </summary>
        int BinnedSahSplit(int start, int count, int axis, double splitPos, double extent, double parentHalfArea, bool allowLeaf)
        {
            Span<int> binCount = stackalloc int[Bins];
            // Six per bin: min xyz, max xyz of the triangle boxes that fall in it.
            Span<double> binBox = stackalloc double[Bins * 6];
            for (int bin = 0; bin < Bins; bin++) EmptyBox(binBox.Slice(bin * 6, 6));

            for (int k = start; k < start + count; k++)
            {
                int t = _idx[k];
                int bin = BinOf(t, axis, splitPos, extent);
                binCount[bin]++;
                var box = binBox.Slice(bin * 6, 6);
                for (int a = 0; a < 3; a++)
                {
                    box[a] = Math.Min(box[a], _bmin[t * 3 + a]);
                    box[3 + a] = Math.Max(box[3 + a], _bmax[t * 3 + a]);
                }
            }

            // Sweep from the right: cost of bins [split, Bins) for each split.
            Span<double> rightCost = stackalloc double[Bins];
            Span<double> sweep = stackalloc double[6];
            EmptyBox(sweep);
            int rightCount = 0;
            for (int split = Bins - 1; split > 0; split--)
            {
                rightCount += binCount[split];
                Grow(sweep, binBox.Slice(split * 6, 6));
                // An empty right side is skipped below, so its cost is never read.
                rightCost[split] = BoxHalfArea(sweep) * rightCount;
            }

            // Sweep from the left, pairing each left side with its right side.
            EmptyBox(sweep);
            int leftCount = 0, bestSplit = -1;
            double bestCost = double.MaxValue;
            for (int split = 1; split < Bins; split++)
            {
                leftCount += binCount[split - 1];
                Grow(sweep, binBox.Slice((split - 1) * 6, 6));
                // Both sides must hold triangles, or the split makes no progress.
                if (leftCount == 0 || leftCount == count) continue;
                double cost = BoxHalfArea(sweep) * leftCount + rightCost[split];
                if (cost < bestCost) { bestCost = cost; bestSplit = split; }
            }
            // The lowest and highest centroids land in the first and last bin, so a split exists.
            if (bestSplit < 0) return -1;

            // A leaf tests every triangle; a split costs one traversal step plus each side's
            // triangles weighted by the chance of entering it (its area over the parent's).
            if (allowLeaf && (count - 1) * parentHalfArea <= bestCost) return -1;

            int left = start, right = start + count - 1;
            while (left <= right)
            {
                if (BinOf(_idx[left], axis, splitPos, extent) < bestSplit) left++;
                else { (_idx[left], _idx[right]) = (_idx[right], _idx[left]); right--; }
            }
            return left;
        }

        int BinOf(int t, int axis, double splitPos, double extent)
            => Math.Min(Bins - 1, (int)((_cent[t * 3 + axis] - splitPos) / extent * Bins));

        static void EmptyBox(Span<double> box)
        {
            box[..3].Fill(double.MaxValue);
            box[3..].Fill(double.MinValue);
        }

        static void Grow(Span<double> box, ReadOnlySpan<double> other)
        {
            for (int a = 0; a < 3; a++)
            {
                box[a] = Math.Min(box[a], other[a]);
                box[3 + a] = Math.Max(box[3 + a], other[3 + a]);
            }
        }

        static double BoxHalfArea(ReadOnlySpan<double> box)
            => HalfArea(box[3] - box[0], box[4] - box[1], box[5] - box[2]);
    }
}
