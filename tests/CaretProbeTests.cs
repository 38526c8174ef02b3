/*
 * Runs the built probe under mono as a child process, with the desktop text in a temp file named
 * by STUB_DESKTOP and the commands on standard input, then checks the lines it prints. Each poll
 * is answered with one JSON caret or null. The argument is the process id whose own window or
 * element is answered with null.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>Starts build/CaretProbe.exe under mono as its reader does, on a desktop file for the stand-ins.</summary>
public class CaretProbeTests
{
    private const string GuiCaret = "{\"x\":165,\"y\":330,\"width\":2,\"height\":27}";

    /// <summary>
    /// Standard input is closed after the commands so the probe reaches end of input, and output is
    /// read to the end before waiting. Removing empty entries drops the piece after the last
    /// newline.
    /// </summary>
    private static string[] Run(string desktop, string argument, string input)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, desktop);
        var start = new ProcessStartInfo("mono", Path.Combine(AppContext.BaseDirectory, "../../../../build/CaretProbe.exe") + " " + argument)
            { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["STUB_DESKTOP"] = path;
        using var probe = Process.Start(start);
        probe.StandardInput.Write(input);
        probe.StandardInput.Close();
        string output = probe.StandardOutput.ReadToEnd();
        probe.WaitForExit();
        File.Delete(path);
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void PollAnswersTheGuiThreadCaretInPhysicalPixels() =>
        Assert.Equal(new[] { GuiCaret }, Run("window 7 4242 100 200 150 10 20 10 38", "", "poll\n"));

    [Fact]
    public void PollFallsBackToTheTextSelectionCollapsedToItsEnd() =>
        Assert.Equal(new[] { "{\"x\":340,\"y\":400,\"width\":8,\"height\":16}" },
            Run("window 7 4242 100 200 100\nfocus 4242 1 0 300 400 8 16 2 5", "", "poll\n"));

    [Fact]
    public void EachPollGetsOneLineUntilExitAndOtherLinesAreIgnored() =>
        Assert.Equal(new[] { GuiCaret, GuiCaret }, Run("window 7 4242 100 200 150 10 20 10 38", "unparsable", "poll\nhello\npoll\nexit\npoll\n"));

    [Theory]
    [InlineData("window 7 4242 100 200 150 10 20 10 38")] // the reader's own window
    [InlineData("window 7 1 100 200 100\nfocus 4242 1 0 300 400 8 16 2 5")] // the reader's own element
    [InlineData("window 7 1 100 200 100\nfocus 1 1 0 300 400 8 16 2 5 7 7")] // several selections
    [InlineData("window 7 1 100 200 100\nfocus 1 0 0 300 400 8 16 2 5")] // no keyboard focus
    [InlineData("window 7 1 100 200 100\nfocus 1 1 0")] // no text pattern
    [InlineData("window 7 1 100 200 100\nfocus 1 1 0 300 400 8 200 2 5")] // an implausible size
    [InlineData("window 7 1 100 200 100\nfocus 1 1 0 NaN 400 8 16 2 5")] // a non-finite position
    public void PollAnswersNullWithoutAUsableCaret(string desktop) =>
        Assert.Equal(new[] { "null" }, Run(desktop, "4242", "poll\n"));
}
