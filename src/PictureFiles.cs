/*
 * Loads stamp images and reads or writes a drawing as a JPG plus a same-named XML file listing
 * stamp and text overlays. ReadOverlays appends parsed entries to caller-owned lists, loading each
 * stamp's GIF through LoadStamp. Save stages both files under one random suffix, commits the JPG
 * and then the XML, and undoes the JPG if the XML step fails. Malformed input surfaces as
 * exceptions rather than partial defaults.
 */
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace PJPaint;

/// <summary>Transactional JPG and overlay-document storage.</summary>
internal static class PictureFiles
{
    public static Bitmap LoadBitmap(string path)
    {
        using Image original = Image.FromFile(path);
        // Copying into a new Bitmap lets the using block dispose the source image, which releases
        // the file that Image.FromFile keeps open.
        return new Bitmap(original);
    }

    public static Bitmap LoadStamp(string name)
    {
        // The name must be a bare file name with a .gif extension in any letter case, so only
        // files in the Stamps folder can load; for example "..\x.gif" fails because GetFileName
        // gives "x.gif".
        if (string.IsNullOrWhiteSpace(name) ||
            name != Path.GetFileName(name) ||
            name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
            !Path.GetExtension(name).Equals(".gif", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException("The drawing contains an invalid stamp filename.");
        }

        string path = Path.Combine(AppContext.BaseDirectory, "Stamps", name);
        Bitmap stamp = LoadBitmap(path);
        // White pixels become transparent, so a stamp draws without its white background.
        stamp.MakeTransparent(Color.White);
        return stamp;
    }

    public static void ReadOverlays(string path, List<ImageClass> stamps, List<WritingClass> writing,
        int stampLimit, int textLimit)
    {
        // Rejects DTDs, resolves no external resources and stops reading past one million
        // characters.
        var settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            MaxCharactersInDocument = 1_000_000
        };
        using XmlReader reader = XmlReader.Create(path, settings);
        XElement? root = XDocument.Load(reader).Root;
        XElement? document = root?.Element("ImageDetails");
        // The root must be named PJPaint and hold an ImageDetails child.
        if (root?.Name != "PJPaint" || document == null)
        {
            throw new InvalidDataException("This file does not contain a PJPaint drawing.");
        }

        // Only Version "2" files are trusted to store Size in invariant format; any other or
        // missing version goes through separator normalisation.
        bool invariant = (string?)root.Attribute("Version") == "2";
        // Elements other than Stamp and Writing are skipped; entries are appended, so on an
        // exception the lists keep whatever was added before it.
        foreach (XElement entry in document.Elements())
        {
            if (entry.Name == "Stamp")
            {
                // The limit is checked before adding and counts entries already in the list, so
                // with stampLimit 3 and three stamps present, the first Stamp throws.
                if (stamps.Count >= stampLimit)
                    throw new InvalidDataException("This drawing contains too many stamps.");
                string file = Required(entry, "Filename");
                int x = Integer(entry, "X");
                int y = Integer(entry, "Y");
                stamps.Add(new ImageClass { imageValue = LoadStamp(file), imageFilename = file, imageX = x, imageY = y });
            }
            else if (entry.Name == "Writing")
            {
                if (writing.Count >= textLimit)
                    throw new InvalidDataException("This drawing contains too many text entries.");
                float fontSize = ReadFontSize(Required(entry, "Size"), invariant);
                int red = Integer(entry, "Red");
                int green = Integer(entry, "Green");
                int blue = Integer(entry, "Blue");
                // Color.FromArgb throws ArgumentException for any channel outside 0 to 255, so
                // this line only validates the three values.
                _ = Color.FromArgb(red, green, blue);
                writing.Add(new WritingClass(Integer(entry, "X"), Integer(entry, "Y"), Required(entry, "Value"),
                    Required(entry, "Font"), fontSize, red, green, blue));
            }
        }
    }

    private static string Required(XElement entry, string name) =>
        (string?)entry.Attribute(name) ?? throw new InvalidDataException("Missing drawing attribute: " + name + ".");

    /// <summary>
    /// Bad digits throw FormatException or OverflowException, not InvalidDataException.
    /// </summary>
    private static int Integer(XElement entry, string name) =>
        int.Parse(Required(entry, name), NumberStyles.Integer, CultureInfo.InvariantCulture);

    private static float ReadFontSize(string value, bool invariant)
    {
        // Both the current culture's decimal separator and a comma become '.', so "12,5" parses as
        // 12.5.
        if (!invariant)
        {
            value = value
                .Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".")
                .Replace(',', '.');
        }

        float fontSize = float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        // Accepts 0 < size <= 1638, so "0", "NaN" and "2000" are all rejected.
        if (float.IsNaN(fontSize) || float.IsInfinity(fontSize) || fontSize <= 0 || fontSize > 1638.0f)
        {
            throw new InvalidDataException("The drawing contains an invalid font size.");
        }

        return fontSize;
    }

    /// <summary>
    /// Replaces a JPG and its XML overlay document. If the JPG has
    /// already been replaced but the XML replacement fails, the original JPG is
    /// restored best effort and the original exception remains in the result.
    /// </summary>
    public static void Save(string jpg, Bitmap bitmap, ImageClass[] stamps, int stampCount, WritingClass[] writing, int textCount)
    {
        // For "pic.jpg" the overlay file is "pic.xml" in the same folder.
        string xml = Path.ChangeExtension(jpg, ".xml")!;
        // A 32-hex-digit GUID suffix makes the staging and backup names unique for this save, e.g.
        // "pic.jpg.<suffix>.tmp".
        string transaction = "." + Guid.NewGuid().ToString("N");
        string stagedJpg = jpg + transaction + ".tmp";
        string stagedXml = xml + transaction + ".tmp";
        string backupJpg = jpg + transaction + ".bak";
        string backupXml = xml + transaction + ".bak";
        bool jpgCommitted = false;
        // Captured before any file is written, because the rollback below needs to know whether to
        // restore a backup or delete the new JPG.
        bool jpgExisted = File.Exists(jpg);

        try
        {
            bitmap.Save(stagedJpg, System.Drawing.Imaging.ImageFormat.Jpeg);

            var document = new XElement("ImageDetails", new XAttribute("ImageFile", jpg));
            // Only the first stampCount and textCount entries are written, so the arrays may be
            // longer than the counts.
            for (int i = 0; i < stampCount; i++)
            {
                var stamp = stamps[i];
                document.Add(new XElement("Stamp",
                    new XAttribute("X", stamp.imageX), new XAttribute("Y", stamp.imageY),
                    new XAttribute("Filename", stamp.imageFilename)));
            }

            for (int i = 0; i < textCount; i++)
            {
                var text = writing[i];
                document.Add(new XElement("Writing",
                    new XAttribute("X", text.textX), new XAttribute("Y", text.textY),
                    new XAttribute("Font", text.textFont), new XAttribute("Size", text.textSize),
                    new XAttribute("Red", text.red), new XAttribute("Green", text.green),
                    new XAttribute("Blue", text.blue), new XAttribute("Value", text.textValue)));
            }

            // Version 2 tells ReadOverlays that Size needs no separator normalisation, since
            // XAttribute formats the float invariantly.
            new XDocument(new XElement("PJPaint", new XAttribute("Version", 2), document)).Save(stagedXml);
            // The JPG is committed first; if this throws, jpgCommitted stays false and nothing is
            // rolled back.
            Commit(stagedJpg, jpg, backupJpg, jpgExisted);
            jpgCommitted = true;
            Commit(stagedXml, xml, backupXml, File.Exists(xml));
        }
        catch (Exception original)
        {
            if (jpgCommitted)
            {
                try
                {
                    // Moving the backup over the target puts back the previous JPG; a JPG that did
                    // not exist before is simply deleted.
                    if (jpgExisted)
                        File.Move(backupJpg, jpg, overwrite: true);
                    else
                        File.Delete(jpg);
                }
                catch (Exception recovery) when (recovery is IOException or UnauthorizedAccessException)
                {
                    // When rollback fails, the backup is left in place and its path is reported,
                    // with both exceptions kept together.
                    throw new IOException(
                        "The previous JPG could not be restored automatically. Recovery file, if present: " + backupJpg,
                        new AggregateException(original, recovery));
                }
            }
            // Rethrowing here skips the backup cleanup after the try block.
            throw;
        }
        finally
        {
            // Staging files already moved by a commit are gone, and File.Delete does nothing for a
            // missing path.
            DeleteTemporaryFile(stagedJpg);
            DeleteTemporaryFile(stagedXml);
        }

        // Backups are removed only after both commits succeed.
        DeleteTemporaryFile(backupJpg);
        DeleteTemporaryFile(backupXml);
    }

    private static void Commit(string staging, string target, string backup, bool exists)
    {
        // File.Replace needs an existing target, so a first save uses File.Move instead; Replace
        // leaves the old file at the backup path.
        if (exists) File.Replace(staging, target, backup);
        else File.Move(staging, target);
    }

    private static void DeleteTemporaryFile(string path)
    {
        try { File.Delete(path); }
        catch (Exception cleanupError) when (cleanupError is IOException or UnauthorizedAccessException)
        {
            // Cleanup failures are only traced, so they never hide the save result.
            Trace.WriteLine(cleanupError.Message);
        }
    }
}
