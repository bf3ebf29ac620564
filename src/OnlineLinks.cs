/*
 * Opens one page of the program's website in the default browser, naming the page by an Action
 * query value appended to a fixed base address, and reports launch failures in a message box.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace PJPaint;

/// <summary>Opens PJPaint's online pages.</summary>
internal static class OnlineLinks
{
    private const string BaseAddress = "https://www.paintsite.example/pjpaint/";

    public static void Open(string action)
    {
        try
        {
            // UseShellExecute hands the address to the shell, which picks the browser.
            using var process = Process.Start(new ProcessStartInfo(BaseAddress + "default.aspx?Action=" + action)
            {
                UseShellExecute = true
            });
        }
        catch (Exception error) when (error is Win32Exception or InvalidOperationException)
        {
            // Only these two launch errors are shown here; any other exception reaches the caller.
            MessageBox.Show("The PJPaint website could not be opened. " + error.Message,
                "PJPaint", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
