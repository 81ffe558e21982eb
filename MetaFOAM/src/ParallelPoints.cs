namespace MetaFOAM;

/// <summary>Runs per-point work over batches of a point range on all cores.</summary>
public static class ParallelPoints
{
    /// <summary>
    /// Calls <paramref name="batch"/> with each [from, to) of 0..count, batches in parallel, and
    /// returns the sum of what they return. Cancellation is observed between batches.
    /// </summary>
    public static long Run(int count, Func<int, int, long> batch, CancellationToken ct)
    {
        if (count <= 0) return 0;
        // A few batches per core balance uneven points without a call per point.
        int size = Math.Max(1, count / (Environment.ProcessorCount * 8));
        int batches = (count + size - 1) / size;
        long total = 0;
        var options = new ParallelOptions { CancellationToken = ct };
        Parallel.For(0, batches, options, b =>
        {
            int from = b * size;
            long done = batch(from, Math.Min(count, from + size));
            Interlocked.Add(ref total, done);
        });
        return total;
    }
}
