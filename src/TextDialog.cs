/*
 * A fixed-size modal dialog whose OK and Cancel buttons close it with their DialogResult. The Font
 * button opens a FontDialog seeded with the current choice and keeps the new font only on OK.
 */
namespace PJPaint;

/// <summary>Asks for the text to place and the font to write it in.</summary>
internal sealed class TextDialog : Form
{
    private readonly TextBox textBox = new() { Location = new Point(10, 10), Width = 300 };

    public TextDialog()
    {
        Text = "Text";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MinimizeBox = MaximizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(320, 75);
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(70, 42) };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(150, 42) };
        var font = new Button { Text = "Font…", Location = new Point(235, 42) };
        DialogButtonColors.Confirm(ok);
        DialogButtonColors.Cancel(cancel);
        DialogButtonColors.Secondary(font);
        font.Click += (_, _) =>
        {
            using var dialog = new FontDialog { Font = ChosenFont };
            if (dialog.ShowDialog(this) == DialogResult.OK) ChosenFont = dialog.Font;
        };
        // Enter presses OK and Escape presses Cancel.
        AcceptButton = ok;
        CancelButton = cancel;
        Controls.AddRange(new Control[] { textBox, ok, cancel, font });
    }

    public string Value => textBox.Text;

    /// <summary>
    /// Starts as a 16-point generic sans-serif font, so a caller that reads it after OK without
    /// using the Font button gets this default.
    /// </summary>
    public Font ChosenFont { get; private set; } = new(FontFamily.GenericSansSerif, 16);
}
