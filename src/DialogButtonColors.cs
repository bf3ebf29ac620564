/*
 * Colours dialog buttons by role (confirm green, cancel red, secondary blue) with white text, all
 * through the shared Apply step.
 */
namespace PJPaint;

/// <summary>Gives dialog action buttons meaningful colours in every host theme.</summary>
internal static class DialogButtonColors
{
    public static void Confirm(Button button) => Apply(button, Color.FromArgb(22, 128, 63));
    public static void Cancel(Button button) => Apply(button, Color.FromArgb(190, 37, 54));
    public static void Secondary(Button button) => Apply(button, Color.FromArgb(24, 98, 177));

    public static void Apply(Button button, Color color)
    {
        // Visual styles must be off, otherwise the themed renderer ignores BackColor.
        button.UseVisualStyleBackColor = false;
        button.BackColor = color;
        button.ForeColor = Color.White;
    }
}
