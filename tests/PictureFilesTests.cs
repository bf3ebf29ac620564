/*
 * Exercises PictureFiles directly, in a fresh temporary folder for each test: saving twice under
 * the same name, refusing malformed documents, and reading a font size written with a comma.
 */
using Xunit;

// Windows Forms under Mono expects one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PJPaint;

public sealed class PictureFilesTests : IDisposable
{
    private readonly string folder = Directory.CreateDirectory(
        Path.Combine(Path.GetTempPath(), "pjpaint-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void SaveOverAnEarlierDrawingReadsBackAndLeavesNoStagedFiles()
    {
        string jpg = Path.Combine(folder, "drawing.jpg");
        var stamp = new ImageClass { imageValue = PictureFiles.LoadStamp("Square.gif"), imageFilename = "Square.gif", imageX = 3, imageY = 4 };
        var text = new WritingClass(5, 6, "Hi", "Serif", 12.5f, 1, 2, 3);
        using (var first = new Bitmap(8, 8)) PictureFiles.Save(jpg, first, new[] { stamp }, 1, new[] { text }, 1);
        // The second save, at a different size, goes over the first, so reloading 20 × 10 shows
        // the later picture replaced the earlier one.
        using (var second = new Bitmap(20, 10)) PictureFiles.Save(jpg, second, new[] { stamp }, 1, new[] { text }, 1);

        using (Bitmap loaded = PictureFiles.LoadBitmap(jpg)) Assert.Equal(new Size(20, 10), loaded.Size);
        var stamps = new List<ImageClass>();
        var writing = new List<WritingClass>();
        PictureFiles.ReadOverlays(Path.Combine(folder, "drawing.xml"), stamps, writing, 1, 1);
        ImageClass readStamp = Assert.Single(stamps);
        Assert.Equal(("Square.gif", 3, 4), (readStamp.imageFilename, readStamp.imageX, readStamp.imageY));
        WritingClass read = Assert.Single(writing);
        Assert.Equal((5, 6, "Hi", "Serif", 12.5f, 1, 2, 3),
            (read.textX, read.textY, read.textValue, read.textFont, read.textSize, read.red, read.green, read.blue));
        // Only the picture and its .xml may remain in the folder after both saves; any other file
        // left behind by saving fails this check.
        Assert.Equal(new[] { "drawing.jpg", "drawing.xml" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
    }

    /// <summary>
    /// Each document must be refused: a root other than PJPaint, a stamp without Y, a stamp
    /// filename with a folder part, a font size of 1639, and two stamps where the limit is one.
    /// </summary>
    [Theory]
    [InlineData("<Other><ImageDetails /></Other>")]
    [InlineData("<PJPaint><ImageDetails><Stamp X='1' Filename='Square.gif' /></ImageDetails></PJPaint>")]
    [InlineData("<PJPaint><ImageDetails><Stamp X='1' Y='1' Filename='../Stamps/Square.gif' /></ImageDetails></PJPaint>")]
    [InlineData("<PJPaint><ImageDetails><Writing X='1' Y='1' Font='Serif' Size='1639' Red='0' Green='0' Blue='0' Value='a' /></ImageDetails></PJPaint>")]
    [InlineData("<PJPaint><ImageDetails><Stamp X='1' Y='1' Filename='Square.gif' /><Stamp X='2' Y='2' Filename='Square.gif' /></ImageDetails></PJPaint>")]
    public void ReadOverlaysRefusesWhatIsNotAValidDrawing(string document)
    {
        string xml = Path.Combine(folder, "drawing.xml");
        File.WriteAllText(xml, document);
        // Limits of one stamp and one text entry make the last case exceed the stamp limit.
        Assert.Throws<InvalidDataException>(() => PictureFiles.ReadOverlays(xml, new(), new(), 1, 1));
    }

    [Fact]
    public void OlderDocumentsReadACommaFontSize()
    {
        string xml = Path.Combine(folder, "drawing.xml");
        // Size '12,5' uses a comma as the decimal separator and must read back as 12.5.
        File.WriteAllText(xml, "<PJPaint><ImageDetails><Writing X='1' Y='2' Font='Serif' Size='12,5' Red='0' Green='0' Blue='0' Value='a' /></ImageDetails></PJPaint>");
        var writing = new List<WritingClass>();
        PictureFiles.ReadOverlays(xml, new(), writing, 1, 1);
        Assert.Equal(12.5f, Assert.Single(writing).textSize);
    }
}
