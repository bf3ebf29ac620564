/*
 * Keeps one bitmap and two fixed-size overlay arrays, stamps and text entries, each with a count
 * of used slots, and edits them from the toolbar, the menu and canvas clicks. A canvas click goes
 * through ClickCanvas to the checked tool. FillAt writes into the bitmap's pixels, while AddStamp
 * and AddText only append an overlay entry and invalidate the canvas, whose Paint handler draws
 * the overlays over the bitmap. OpenFile loads a picture and the .xml of the same name through
 * PictureFiles, and SaveFile hands the bitmap, both arrays and their counts to PictureFiles.Save.
 */
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Xml;

namespace PJPaint;

/// <summary>The paint window: the picture at full size, with its stamps and then its text drawn over it.</summary>
internal sealed class MainForm : Form
{
    /// <summary>
    /// AutoSize makes the control take the bitmap's size, so the scrolling panel around it can
    /// scroll over pictures larger than the window.
    /// </summary>
    private readonly PictureBox canvas = new() { SizeMode = PictureBoxSizeMode.AutoSize };
    // Radio buttons in one panel, so one tool is active at a time.
    private readonly RadioButton fillTool = Tool("Fill"), stampTool = Tool("Stamp"), textTool = Tool("Text");
    private readonly NumericUpDown tolerance = new() { Maximum = 255, Width = 50 };
    private readonly ComboBox stampNames = new() { DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly ScanlineFill fill = new();
    // The overlays as PictureFiles.Save takes them; the arrays' lengths are the limits.
    internal ImageClass[] stamps = new ImageClass[100];
    /// <summary>
    /// Counts of used slots in stamps and writing; DrawOverlays never reads entries at or past
    /// these counts.
    /// </summary>
    internal int stampCount;
    internal WritingClass[] writing = new WritingClass[100];
    internal int textCount;
    internal Bitmap picture = new(800, 600);
    internal Color currentColor = Color.Black;

    public MainForm()
    {
        Text = "PJPaint";
        ClientSize = new Size(900, 650);
        // Cleared to white because a new Bitmap starts out transparent.
        using (Graphics graphics = Graphics.FromImage(picture)) graphics.Clear(Color.White);
        canvas.Image = picture;
        canvas.Paint += DrawOverlays;
        canvas.MouseClick += (_, e) => ClickCanvas(e.Location);
        var scroller = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        scroller.Controls.Add(canvas);

        var file = new ToolStripMenuItem("&File");
        file.DropDownItems.Add("&Open…", null, (_, _) =>
        {
            using var dialog = new OpenFileDialog { Filter = "JPG pictures|*.jpg;*.jpeg" };
            if (dialog.ShowDialog(this) == DialogResult.OK) Report(() => OpenFile(dialog.FileName));
        });
        file.DropDownItems.Add("&Save…", null, (_, _) =>
        {
            using var dialog = new SaveFileDialog { Filter = "JPG pictures|*.jpg", DefaultExt = "jpg" };
            if (dialog.ShowDialog(this) == DialogResult.OK) Report(() => SaveFile(dialog.FileName));
        });
        var menu = new MenuStrip();
        menu.Items.Add(file);
        menu.Items.Add("&Help", null, (_, _) => OnlineLinks.Open("Help"));

        fillTool.Checked = true;
        var colour = new Button { Text = "Colour…", AutoSize = true };
        colour.Click += (_, _) =>
        {
            using var dialog = new ColorDialog { Color = currentColor };
            if (dialog.ShowDialog(this) == DialogResult.OK) currentColor = dialog.Color;
        };
        string folder = Path.Combine(AppContext.BaseDirectory, "Stamps");
        // Lists the .gif file names, without their folder, from the Stamps folder beside the
        // program. Selecting the first one makes stampNames.Text name a stamp whenever any exist.
        stampNames.Items.AddRange(Directory.GetFiles(folder, "*.gif").Select(Path.GetFileName).ToArray());
        if (stampNames.Items.Count > 0) stampNames.SelectedIndex = 0;
        var toolbar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        toolbar.Controls.AddRange(new Control[]
        {
            fillTool, stampTool, textTool, colour, new Label { Text = "Tolerance", AutoSize = true }, tolerance,
            new Label { Text = "Stamp", AutoSize = true }, stampNames
        });

        // Added in reverse of docking order: the menu on top, the toolbar below it, the canvas filling the rest.
        Controls.Add(scroller);
        Controls.Add(toolbar);
        Controls.Add(menu);
        MainMenuStrip = menu;
    }

    private static RadioButton Tool(string text) => new() { Text = text, Appearance = Appearance.Button, AutoSize = true };

    internal void OpenFile(string path)
    {
        // Loaded before any field is touched, so a picture that fails to load leaves the window as
        // it was.
        Bitmap loaded = PictureFiles.LoadBitmap(path);
        var newStamps = new List<ImageClass>();
        var newWriting = new List<WritingClass>();
        string xml = Path.ChangeExtension(path, ".xml");
        try
        {
            // The array lengths go in as limits, so the lists can never outgrow the arrays they
            // are copied into below.
            if (File.Exists(xml)) PictureFiles.ReadOverlays(xml, newStamps, newWriting, stamps.Length, writing.Length);
        }
        catch
        {
            // The new bitmap is still owned only here, so it is disposed before the error
            // propagates.
            loaded.Dispose();
            throw;
        }

        // Only a wholly read document replaces what the window holds.
        newStamps.CopyTo(stamps);
        stampCount = newStamps.Count;
        newWriting.CopyTo(writing);
        textCount = newWriting.Count;
        Bitmap old = picture;
        // The canvas gets the new bitmap before the old one is disposed, so it never holds a
        // disposed image.
        canvas.Image = picture = loaded;
        old.Dispose();
        Text = "PJPaint - " + Path.GetFileName(path);
    }

    internal void SaveFile(string path)
    {
        PictureFiles.Save(path, picture, stamps, stampCount, writing, textCount);
        Text = "PJPaint - " + Path.GetFileName(path);
    }

    private void ClickCanvas(Point point) => Report(() =>
    {
        if (stampTool.Checked) AddStamp(point, stampNames.Text);
        else if (textTool.Checked)
        {
            using var dialog = new TextDialog();
            if (dialog.ShowDialog(this) == DialogResult.OK) AddText(point, dialog.Value, dialog.ChosenFont);
        }
        else FillAt(point);
    });

    internal unsafe void FillAt(Point point)
    {
        // Locks the whole bitmap as 32-bit ARGB so the fill can read and write pixels through a
        // raw pointer, with Stride giving the byte length of each row.
        BitmapData bits = picture.LockBits(new Rectangle(Point.Empty, picture.Size), ImageLockMode.ReadWrite,
            PixelFormat.Format32bppArgb);
        try
        {
            // The one tolerance value is passed as the same byte for each of three channels; for
            // example, 30 gives {30, 30, 30}.
            byte channel = (byte)tolerance.Value;
            fill.Fill((byte*)bits.Scan0, picture.Size, bits.Stride, point, currentColor.ToArgb(),
                stackalloc byte[] { channel, channel, channel });
        }
        finally
        {
            // Unlocking in finally returns the bitmap even when the fill throws.
            picture.UnlockBits(bits);
        }

        canvas.Invalidate();
    }

    internal void AddStamp(Point point, string name)
    {
        // Checked before the slot is written, so at the limit (100 with these arrays) nothing
        // changes and Report shows the message.
        if (stampCount == stamps.Length) throw new InvalidDataException("This drawing holds as many stamps as it can.");
        stamps[stampCount++] = new ImageClass
        {
            imageValue = PictureFiles.LoadStamp(name), imageFilename = name, imageX = point.X, imageY = point.Y
        };
        canvas.Invalidate();
    }

    internal void AddText(Point point, string value, Font font)
    {
        if (textCount == writing.Length) throw new InvalidDataException("This drawing holds as many text entries as it can.");
        // Stores the font only by name and size, and the colour as the RGB parts of the current
        // colour at the moment of placing; alpha is dropped.
        writing[textCount++] = new WritingClass(point.X, point.Y, value, font.Name, font.Size,
            currentColor.R, currentColor.G, currentColor.B);
        canvas.Invalidate();
    }

    private void DrawOverlays(object? sender, PaintEventArgs e)
    {
        // Runs after the PictureBox has drawn the bitmap, so stamps lie over the picture and text
        // over the stamps, each in the order it was placed.
        for (int i = 0; i < stampCount; i++)
            e.Graphics.DrawImage(stamps[i].imageValue, stamps[i].imageX, stamps[i].imageY);
        for (int i = 0; i < textCount; i++)
        {
            WritingClass text = writing[i];
            // A font and a brush are built for each entry on every repaint and disposed at once.
            using var font = new Font(text.textFont, text.textSize);
            using var brush = new SolidBrush(Color.FromArgb(text.red, text.green, text.blue));
            e.Graphics.DrawString(text.textValue, font, brush, text.textX, text.textY);
        }
    }

    /// <summary>Shows a refused or failed file, stamp or limit in a message box; the window keeps what it held.</summary>
    private void Report(Action action)
    {
        try
        {
            action();
        }
        catch (Exception error) when (error is InvalidDataException or IOException or UnauthorizedAccessException
                                          or XmlException or FormatException or OverflowException or ArgumentException
                                          or ExternalException or OutOfMemoryException)
        {
            // Only the listed exception types are caught; any other still propagates out of the
            // handler.
            MessageBox.Show(this, error.Message, "PJPaint", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
