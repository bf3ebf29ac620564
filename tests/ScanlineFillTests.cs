/*
 * Seeds a fill at the top-left of a 4-by-3 pixel grid and checks which pixels turn red.
 */
using Xunit;

namespace PJPaint;

public sealed class ScanlineFillTests
{
    private const int White = unchecked((int)0xFFFFFFFF), Black = unchecked((int)0xFF000000), Red = unchecked((int)0xFFFF0000);

    [Fact]
    public unsafe void FillStopsAtABorderAndBeyondTheTolerance()
    {
        // Column 2 is a border; (1, 1) is 10 away from the white seed in one channel and (1, 2) is 11 away.
        int[] pixels =
        {
            White, White, Black, White,
            White, White - 10, Black, White,
            White, White - 11, Black, White
        };
        // Pinning keeps the array in place while the fill writes through the pointer; 16 is the
        // row stride, four 4-byte pixels.
        fixed (int* start = pixels)
            new ScanlineFill().Fill((byte*)start, new Size(4, 3), 16, Point.Empty, Red, new byte[] { 10, 10, 10 });

        // A per-channel tolerance of 10 admits (1, 1) but not (1, 2).
        Assert.Equal(new[]
        {
            Red, Red, Black, White,
            Red, Red, Black, White,
            Red, White - 11, Black, White
        }, pixels);
    }
}
