/*
 * Flood-fills a 32-bit pixel buffer in place from a seed point. Fill resets the visited map,
 * paints the seed's horizontal run and pushes it; each popped run is scanned on the rows above and
 * below, and every matching stretch found there is painted and pushed in turn. Matching compares
 * the three low bytes of each pixel with the seed's, each within its own tolerance, and ignores
 * the high byte, so tolerance needs at least three entries.
 */
using System.Collections;

namespace PJPaint;

/// <summary>
/// Flood fill over adjacent scanlines. Every pixel is compared with the seed
/// colour within a per-channel tolerance, and a visited map keeps each pixel
/// from being tested again once it has been filled.
/// </summary>
internal sealed class ScanlineFill
{
    private readonly Stack<Run> pending = new();
    /// <summary>
    /// One bit per pixel, indexed y * width + x; reused between fills of the same size.
    /// </summary>
    private BitArray visited = new(0);

    public unsafe void Fill(byte* pixels, Size size, int stride, Point seed, int replacement,
        ReadOnlySpan<byte> tolerance)
    {
        int count = checked(size.Width * size.Height);
        if (visited.Length != count) visited = new BitArray(count);
        else visited.SetAll(false);
        pending.Clear();
        // The seed colour is read before painting; each pixel is 4 bytes, so the address is Y *
        // stride + X * 4, and the seed must lie inside the buffer.
        int original = *(int*)(pixels + seed.Y * stride + seed.X * 4);
        PaintRun(pixels, size.Width, stride, seed.X, seed.Y, original, replacement, tolerance);

        while (pending.TryPop(out Run run))
        {
            if (run.Y > 0) ScanNeighbor(pixels, size.Width, stride, run, run.Y - 1, original, replacement, tolerance);
            if (run.Y + 1 < size.Height)
                ScanNeighbor(pixels, size.Width, stride, run, run.Y + 1, original, replacement, tolerance);
        }
    }

    private unsafe void ScanNeighbor(byte* pixels, int width, int stride, Run parent, int y, int original,
        int replacement, ReadOnlySpan<byte> tolerance)
    {
        int* row = (int*)(pixels + y * stride);
        int rowOffset = y * width;
        for (int x = parent.Left; x <= parent.Right; x++)
        {
            if (CanFill(row, rowOffset, x, original, tolerance))
                x = PaintRun(pixels, width, stride, x, y, original, replacement, tolerance);
        }
    }

    /// <summary>Expands, writes and queues one matching horizontal run.</summary>
    private unsafe int PaintRun(byte* pixels, int width, int stride, int x, int y, int original,
        int replacement, ReadOnlySpan<byte> tolerance)
    {
        int* row = (int*)(pixels + y * stride);
        int rowOffset = y * width;
        int left = x;
        while (left > 0 && CanFill(row, rowOffset, left - 1, original, tolerance)) left--;
        int right = x;
        while (right + 1 < width && CanFill(row, rowOffset, right + 1, original, tolerance)) right++;
        for (int i = left; i <= right; i++)
        {
            row[i] = replacement;
            visited[rowOffset + i] = true;
        }

        pending.Push(new Run(left, right, y));
        return right;
    }

    private unsafe bool CanFill(int* row, int rowOffset, int x, int original, ReadOnlySpan<byte> tolerance)
    {
        // Checking visited first stops the fill from looping forever when the replacement colour
        // itself falls within tolerance of the original.
        if (visited[rowOffset + x]) return false;
        int pixel = row[x];
        // With an original low byte of 100 and tolerance[0] of 10, values 90 to 110 match.
        return Math.Abs((pixel & 0xff) - (original & 0xff)) <= tolerance[0] &&
               Math.Abs((pixel >> 8 & 0xff) - (original >> 8 & 0xff)) <= tolerance[1] &&
               Math.Abs((pixel >> 16 & 0xff) - (original >> 16 & 0xff)) <= tolerance[2];
    }

    private readonly record struct Run(int Left, int Right, int Y);
}
