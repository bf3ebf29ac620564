/*
 * Drives a real MainForm through its internal methods; each test gets a fresh form and its own
 * temporary folder, and Dispose removes both. The tests cover the blank start, opening a saved
 * drawing, refusing a bad document without changing the window, repeated fills, saving overlays
 * and reading them back, the overlay limits, and the Help menu item.
 */
using Xunit;

namespace PJPaint;

public sealed class MainFormTests : IDisposable
{
    /// <summary>
    /// A GUID in the name keeps each test's folder apart from every other run.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(
        Path.Combine(Path.GetTempPath(), "pjpaint-" + Guid.NewGuid().ToString("N"))).FullName;
    private readonly MainForm form = new();

    public void Dispose()
    {
        form.Dispose();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void StartsWithABlankWhitePicture()
    {
        Assert.Equal(Color.White.ToArgb(), form.picture.GetPixel(0, 0).ToArgb());
        Assert.Equal(Color.White.ToArgb(), form.picture.GetPixel(form.picture.Width - 1, form.picture.Height - 1).ToArgb());
    }

    [Fact]
    public void OpenShowsASavedDrawingWithItsOverlays()
    {
        string jpg = Path.Combine(folder, "drawing.jpg");
        var stamp = new ImageClass { imageValue = PictureFiles.LoadStamp("Square.gif"), imageFilename = "Square.gif", imageX = 3, imageY = 4 };
        var text = new WritingClass(5, 6, "Hi", "Serif", 12, 1, 2, 3);
        using (var bitmap = new Bitmap(30, 20)) PictureFiles.Save(jpg, bitmap, new[] { stamp }, 1, new[] { text }, 1);

        form.OpenFile(jpg);

        Assert.Equal(new Size(30, 20), form.picture.Size);
        // The stamp was saved at X 3, so reading 3 back shows the overlays came from the .xml
        // beside the picture.
        Assert.Equal((1, 3, 1, "Hi"), (form.stampCount, form.stamps[0].imageX, form.textCount, form.writing[0].textValue));
        Assert.Equal("PJPaint - drawing.jpg", form.Text);
    }

    [Fact]
    public void ARefusedDocumentLeavesTheWindowAsItWas()
    {
        // The window holds one stamp at (1, 1) and a known bitmap before the refused open; both
        // are checked afterwards.
        form.AddStamp(new Point(1, 1), "Square.gif");
        Bitmap shown = form.picture;
        string jpg = Path.Combine(folder, "drawing.jpg");
        using (var bitmap = new Bitmap(30, 20)) bitmap.Save(jpg, System.Drawing.Imaging.ImageFormat.Jpeg);
        // The first stamp reads; the second is refused, so neither may replace what the window holds.
        File.WriteAllText(Path.ChangeExtension(jpg, ".xml"),
            "<PJPaint><ImageDetails><Stamp X='7' Y='7' Filename='Square.gif' /><Stamp X='7' Y='7' Filename='x.png' /></ImageDetails></PJPaint>");

        Assert.Throws<InvalidDataException>(() => form.OpenFile(jpg));

        // Compares references, so even the bitmap object must not have been swapped.
        Assert.Same(shown, form.picture);
        Assert.Equal((1, 1), (form.stampCount, form.stamps[0].imageX));
    }

    [Fact]
    public void FillColoursTheRegionUpToABorderEachTime()
    {
        // A vertical black line at x = 10 runs the full 600-pixel height and splits the white
        // picture in two.
        using (Graphics graphics = Graphics.FromImage(form.picture)) graphics.DrawLine(Pens.Black, 10, 0, 10, 599);
        form.currentColor = Color.Red;
        form.FillAt(new Point(2, 2));
        form.currentColor = Color.Blue;
        // The second fill starts on red pixels the first fill made. Blue at (5, 300) and white at
        // (20, 300) show that both fills covered the left region and neither crossed the line.
        form.FillAt(new Point(2, 2));

        Assert.Equal(Color.Blue.ToArgb(), form.picture.GetPixel(5, 300).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), form.picture.GetPixel(10, 300).ToArgb());
        Assert.Equal(Color.White.ToArgb(), form.picture.GetPixel(20, 300).ToArgb());
    }

    [Fact]
    public void StampAndTextAreSavedWhereTheyWerePlaced()
    {
        form.currentColor = Color.FromArgb(10, 20, 30);
        form.AddStamp(new Point(7, 8), "Square.gif");
        using var font = new Font(FontFamily.GenericSerif, 14);
        form.AddText(new Point(9, 10), "Hello", font);
        string jpg = Path.Combine(folder, "saved.jpg");

        form.SaveFile(jpg);

        var stamps = new List<ImageClass>();
        var writing = new List<WritingClass>();
        // Limits of one stamp and one text entry match what was saved.
        PictureFiles.ReadOverlays(Path.ChangeExtension(jpg, ".xml"), stamps, writing, 1, 1);
        Assert.Equal(("Square.gif", 7, 8), (stamps[0].imageFilename, stamps[0].imageX, stamps[0].imageY));
        WritingClass text = writing[0];
        // Compares with font.Name rather than a fixed family name, since the family behind the
        // generic serif font depends on the system.
        Assert.Equal((9, 10, "Hello", font.Name, 14f, 10, 20, 30),
            (text.textX, text.textY, text.textValue, text.textFont, text.textSize, text.red, text.green, text.blue));
    }

    [Fact]
    public void PlacingStopsAtTheOverlayLimits()
    {
        using var font = new Font(FontFamily.GenericSerif, 14);
        // Fills both arrays to their length, so the next add of each kind must throw and both
        // counts must stay at the length.
        for (int i = 0; i < form.stamps.Length; i++) form.AddStamp(Point.Empty, "Square.gif");
        for (int i = 0; i < form.writing.Length; i++) form.AddText(Point.Empty, "a", font);

        Assert.Throws<InvalidDataException>(() => form.AddStamp(Point.Empty, "Square.gif"));
        Assert.Throws<InvalidDataException>(() => form.AddText(Point.Empty, "a", font));
        Assert.Equal((form.stamps.Length, form.writing.Length), (form.stampCount, form.textCount));
    }

    [Fact]
    public void HelpOpensTheProgramsHelpPage()
    {
        // Mono tries the address itself as a program on PATH before handing it to a browser, so a
        // script named after the help page stands in for the browser and records the call.
        string page = Path.Combine(folder, "https:/www.paintsite.example/pjpaint/default.aspx?Action=Help");
        string record = Path.Combine(folder, "opened");
        Directory.CreateDirectory(Path.GetDirectoryName(page)!);
        File.WriteAllText(page, "#!/bin/sh\ntouch '" + record + "'\n");
        // The script must be executable to be run from PATH.
        System.Diagnostics.Process.Start("chmod", "+x '" + page + "'")!.WaitForExit();
        string? path = Environment.GetEnvironmentVariable("PATH");
        // The test folder goes first on PATH only around the click and is restored in finally, so
        // later tests see the usual PATH.
        Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
        try
        {
            // Items[1] is the Help item, added after File.
            form.MainMenuStrip!.Items[1].PerformClick();
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }

        // The page opens in another process, so the test polls for the record file up to 50 times
        // at 100 ms, about five seconds.
        for (int wait = 0; wait < 50 && !File.Exists(record); wait++) Thread.Sleep(100);
        Assert.True(File.Exists(record));
    }
}
